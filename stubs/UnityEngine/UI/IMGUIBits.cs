// Stand-in for the IMGUI types DebugMovementOverlay draws with (GUI, GUILayout, GUIStyle, GUIContent) and the
// RectOffset/TextAnchor/FontStyle values uGUI shares with IMGUI. Drawn text goes to ScreenText.GuiLines.
// The editor branch declares a fuller IMGUI in EditorSupport.cs: when both meet, keep one copy of each type
// (BeginArea/EndArea and GUIContent.none below are the members DebugMovementOverlay needs beyond it).
using System.Collections.Generic;

namespace UnityEngine
{
    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class GUIContent
    {
        public string text;
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        public static GUIContent none => new GUIContent();
    }

    public sealed class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public int fontSize;
        public FontStyle fontStyle;
        public GUIStyleState normal = new GUIStyleState();
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            fontSize = other.fontSize; fontStyle = other.fontStyle; normal = new GUIStyleState { textColor = other.normal.textColor };
        }
    }

    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle label = new GUIStyle(), box = new GUIStyle();
    }

    public static class GUI
    {
        public static GUISkin skin { get; set; } = ScriptableObject.CreateInstance<GUISkin>();
        public static void Box(Rect position, GUIContent content) => UI.ScreenText.WriteGui(content?.text);
        public static void Box(Rect position, string text) => UI.ScreenText.WriteGui(text);
        public static void Label(Rect position, string text) => UI.ScreenText.WriteGui(text);
    }

    public sealed class GUILayoutOption { }

    public static class GUILayout
    {
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void Label(string text, params GUILayoutOption[] options) => UI.ScreenText.WriteGui(text);
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => UI.ScreenText.WriteGui(text);
        public static void Space(float pixels) { }
    }
}
