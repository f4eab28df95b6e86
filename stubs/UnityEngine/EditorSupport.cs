// Stand-in for the parts of the Unity engine API that the editor extensions call beyond the engine core:
// immediate-mode GUI (GUI, GUILayout, GUIContent, GUIStyle, GUISkin, Event...) drawing to a text screen (and to the
// player's screen dump while it captures a game's OnGUI),
// JSON, lazy asset references, entity ids and a few engine namespaces the editor files name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// The text screen IMGUI draws to. Every control writes a line; a control returns the value it was
    /// given unless the host queued an input for it (by its label; "Label#n" for the n-th unlabelled control
    /// after that label; "Label@n" for the n-th control of that label in one draw), and then GUI.changed is set.
    /// </summary>
    public static class GUIScreen
    {
        public static readonly List<string> Lines = new List<string>();
        static readonly Dictionary<string, object> s_Inputs = new Dictionary<string, object>();
        static readonly Dictionary<string, int> s_Seen = new Dictionary<string, int>();
        static string s_Label = "";
        static int s_Index;
        static bool s_Prefix;

        public static int Indent;

        public static string Check(bool v) => v ? "[x]" : "[ ]";
        public static void QueueInput(string control, object value) => s_Inputs[control] = value;
        public static void Clear() { Lines.Clear(); s_Seen.Clear(); s_Label = ""; s_Index = 0; s_Prefix = false; }
        public static string Text => string.Join("\n", Lines);

        public static void WriteLine(string text)
        {
            UI.ScreenText.WriteGui(text); // the player's screen dump shows what a game's OnGUI draws
            Lines.Add(new string(' ', Indent * 2) + text + (GUI.enabled ? "" : " (read-only)"));
            s_Prefix = false;
        }

        /// <summary>A label that names the controls drawn after it.</summary>
        public static void Prefix(string label)
        {
            s_Label = label ?? ""; s_Index = 0; Seen();
            if (!string.IsNullOrEmpty(label)) { WriteLine(label + ":"); s_Prefix = true; }
        }

        static void Seen() => s_Seen[s_Label] = s_Seen.GetValueOrDefault(s_Label) + 1;

        public static T Control<T>(string label, T value, Func<T, string> show)
        {
            string key;
            if (!string.IsNullOrEmpty(label)) { s_Label = label; s_Index = 0; Seen(); }
            key = s_Index == 0 ? s_Label : s_Label + "#" + s_Index;
            string nth = s_Label + "@" + s_Seen.GetValueOrDefault(s_Label);
            if (s_Index == 0 && s_Inputs.ContainsKey(nth)) key = nth;
            s_Index++;
            T result = value;
            if (key != null && s_Inputs.TryGetValue(key, out object input))
            {
                s_Inputs.Remove(key);
                result = Convert<T>(input, value);
                GUI.changed = true;
            }
            string text = show(result);
            if (!string.IsNullOrEmpty(label)) WriteLine(label + ": " + text);
            else if (s_Prefix || (Lines.Count > 0 && s_Index > 1 && !string.IsNullOrEmpty(s_Label))) { Lines[Lines.Count - 1] += " " + text; }
            else WriteLine(text);
            if (!string.IsNullOrEmpty(label) || Lines.Count > 0) s_Prefix = true;
            return result;
        }

        static T Convert<T>(object input, T current)
        {
            if (input is T t) return t;
            var target = current?.GetType() ?? typeof(T);
            if (target.IsEnum) return (T)(input is string name ? Enum.Parse(target, name) : Enum.ToObject(target, input));
            return (T)System.Convert.ChangeType(input, target, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>A button: true when the host queued a click for its caption.</summary>
        public static bool Button(string caption)
        {
            WriteLine("[" + caption + "]");
            if (caption != null && s_Inputs.Remove(caption)) { GUI.changed = true; return true; }
            return false;
        }
    }

    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent("");
        public string text;
        public Texture image;
        public string tooltip;
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
        public GUIContent(Texture image) { this.image = image; }
        public GUIContent(Texture image, string tooltip) { this.image = image; this.tooltip = tooltip; }
        public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
        public GUIContent(string text, Texture image, string tooltip) { this.text = text; this.image = image; this.tooltip = tooltip; }
        public GUIContent(GUIContent src) { text = src?.text; image = src?.image; tooltip = src?.tooltip; }
        public override string ToString() => text;
    }

    public sealed class GUIStyleState
    {
        public Texture2D background;
        public Color textColor;
    }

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
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
    public enum FocusType { Passive = 2, Keyboard = 1 }
    public enum ImagePosition { ImageLeft, ImageAbove, ImageOnly, TextOnly }

    public class GUIStyle
    {
        public string name = "";
        public TextAnchor alignment;
        public int fontSize;
        public FontStyle fontStyle;
        public RectOffset padding = new RectOffset();
        public RectOffset margin = new RectOffset();
        public RectOffset border = new RectOffset();
        public RectOffset overflow = new RectOffset();
        public float fixedHeight, fixedWidth;
        public bool wordWrap, richText, stretchWidth, stretchHeight;
        public ImagePosition imagePosition;
        public Vector2 contentOffset;
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState(), focused = new GUIStyleState();
        public GUIStyleState onNormal = new GUIStyleState(), onHover = new GUIStyleState(), onActive = new GUIStyleState(), onFocused = new GUIStyleState();
        public GUIStyle() { }
        public GUIStyle(string name) { this.name = name; }
        /// <summary>
        /// Only some members are copied. Border, overflow, the on-states, the stretch flags and
        /// contentOffset stay at their defaults. Padding, margin and the four state objects are
        /// shared with other, so changing one changes both. Unity's copy constructor gives an
        /// independent, complete copy.
        /// </summary>
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            name = other.name; alignment = other.alignment; fontSize = other.fontSize; fontStyle = other.fontStyle;
            padding = other.padding; margin = other.margin; fixedHeight = other.fixedHeight; fixedWidth = other.fixedWidth;
            wordWrap = other.wordWrap; richText = other.richText; normal = other.normal; hover = other.hover;
            active = other.active; focused = other.focused; imagePosition = other.imagePosition;
        }
        public static GUIStyle none => new GUIStyle();
        /// <summary>
        /// The size is a fixed estimate rather than a measurement with the style's font as in
        /// Unity: 7 per character plus horizontal padding, and always 18 high. For example, "abc"
        /// with no padding gives 21 by 18.
        /// </summary>
        public Vector2 CalcSize(GUIContent content) => new Vector2(7f * (content?.text?.Length ?? 0) + padding.horizontal, 18f);
        public float CalcHeight(GUIContent content, float width) => 18f;
        public void Draw(Rect position, GUIContent content, bool isHover, bool isActive, bool on, bool hasKeyboardFocus)
        {
            if (!string.IsNullOrEmpty(content?.text)) GUIScreen.WriteLine(content.text);
        }
        public void Draw(Rect position, bool isHover, bool isActive, bool on, bool hasKeyboardFocus) { }
        /// <summary>
        /// A string becomes a fresh style that carries only the name, whereas Unity's conversion
        /// looks the name up in the current GUI.skin.
        /// </summary>
        public static implicit operator GUIStyle(string name) => new GUIStyle(name);
    }

    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle label = new GUIStyle("label"), button = new GUIStyle("button"), box = new GUIStyle("box"),
            window = new GUIStyle("window"), textField = new GUIStyle("textfield"), textArea = new GUIStyle("textarea"),
            toggle = new GUIStyle("toggle"), horizontalSlider = new GUIStyle("horizontalslider"), horizontalSliderThumb = new GUIStyle("thumb"),
            scrollView = new GUIStyle("scrollview");
        readonly Dictionary<string, GUIStyle> m_Custom = new Dictionary<string, GUIStyle>();
        public GUIStyle GetStyle(string styleName)
        {
            if (!m_Custom.TryGetValue(styleName, out var s)) m_Custom[styleName] = s = new GUIStyle(styleName);
            return s;
        }
    }

    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, DragUpdated = 9, DragPerform = 10, DragExited = 15, Ignore = 11, Used = 12, ValidateCommand = 13, ExecuteCommand = 14, ContextClick = 16, MouseEnterWindow = 20, MouseLeaveWindow = 21 }
    public enum MouseCursor { Arrow = 0, Text = 1, ResizeVertical = 2, ResizeHorizontal = 3, Link = 4, SlideArrow = 5, ResizeUpRight = 6, ResizeUpLeft = 7, MoveArrow = 8, RotateArrow = 9, ScaleArrow = 10, ArrowPlus = 11, ArrowMinus = 12, Pan = 13, Orbit = 14, Zoom = 15, FPS = 16, CustomCursor = 17, SplitResizeUpDown = 18, SplitResizeLeftRight = 19 }

    public sealed class Event
    {
        /// <summary>
        /// This is one settable event that starts as Repaint and is not null unless set so. In
        /// Unity the engine sets a new current event for each GUI pass.
        /// </summary>
        public static Event current { get; set; } = new Event();
        public EventType type = EventType.Repaint;
        public int button;
        public Vector2 mousePosition;
        public Vector2 delta;
        public bool shift, control, alt;
        public void Use() { type = EventType.Used; }
    }

    public sealed class ExitGUIException : Exception { }

    public static class GUIUtility
    {
        static int s_NextId;
        public static int hotControl, keyboardControl;
        /// <summary>
        /// Each call returns a new, ever-rising id and ignores hint, focus and position. Unity
        /// gives the same control the same id across the events of one frame.
        /// </summary>
        public static int GetControlID(FocusType focus) => ++s_NextId;
        public static int GetControlID(int hint, FocusType focus) => ++s_NextId;
        public static int GetControlID(int hint, FocusType focus, Rect position) => ++s_NextId;
        public static void ExitGUI() => throw new ExitGUIException();
    }

    public static class GUI
    {
        public static bool enabled { get; set; } = true;
        public static bool changed { get; set; }
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static GUISkin skin { get; set; } = new GUISkin();

        public static void Label(Rect position, string text) => Label(position, new GUIContent(text));
        public static void Label(Rect position, string text, GUIStyle style) => Label(position, new GUIContent(text));
        public static void Label(Rect position, GUIContent content) { if (!string.IsNullOrEmpty(content?.text)) GUIScreen.WriteLine(content.text); }
        public static void Label(Rect position, GUIContent content, GUIStyle style) => Label(position, content);
        public static void Box(Rect position, string text) => Label(position, text);
        public static void Box(Rect position, GUIContent content) => Label(position, content);
        public static void Box(Rect position, string text, GUIStyle style) => Label(position, text);
        public static void Box(Rect position, GUIContent content, GUIStyle style) => Label(position, content);
        /// <summary>
        /// The button returns true only when the host queued a click for its caption, with no mouse
        /// handling as in Unity; a null text falls back to the tooltip.
        /// </summary>
        public static bool Button(Rect position, string text) => GUIScreen.Button(text);
        public static bool Button(Rect position, string text, GUIStyle style) => GUIScreen.Button(text);
        public static bool Button(Rect position, GUIContent content) => GUIScreen.Button(content?.text ?? content?.tooltip);
        public static bool Button(Rect position, GUIContent content, GUIStyle style) => GUIScreen.Button(content?.text ?? content?.tooltip);
        public static bool Button(Rect position, Texture image, GUIStyle style) => GUIScreen.Button(image ? image.name : "");
        public static void Label(Rect position, Texture image, GUIStyle style) { }
        /// <summary>
        /// The toggle changes only through a value the host queued for its label. It takes that
        /// value even while GUI.enabled is false, where a disabled Unity control ignores input.
        /// </summary>
        public static bool Toggle(Rect position, bool value, string text) => GUIScreen.Control(text, value, GUIScreen.Check);
        public static bool Toggle(Rect position, bool value, GUIContent content) => GUIScreen.Control(content?.text, value, GUIScreen.Check);
        public static bool Toggle(Rect position, bool value, string text, GUIStyle style) => GUIScreen.Control(text, value, GUIScreen.Check);
        public static bool Toggle(Rect position, bool value, GUIContent content, GUIStyle style) => GUIScreen.Control(content?.text, value, GUIScreen.Check);
        /// <summary>
        /// xCount is ignored, so every choice is written on one line with the selected one in
        /// parentheses, not laid out in rows as Unity does.
        /// </summary>
        public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount) =>
            GUIScreen.Control(null, selected, i => string.Join(" ", texts.Select((t, j) => j == i ? "(" + t + ")" : t)));
        public static int SelectionGrid(Rect position, int selected, GUIContent[] contents, int xCount) =>
            SelectionGrid(position, selected, contents.Select(c => c.text).ToArray(), xCount);
        public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount, GUIStyle style) => SelectionGrid(position, selected, texts, xCount);
        public static int SelectionGrid(Rect position, int selected, GUIContent[] contents, int xCount, GUIStyle style) => SelectionGrid(position, selected, contents, xCount);
        /// <summary>
        /// The value is not clamped to leftValue..rightValue as Unity's slider clamps it, so a
        /// queued input outside the range is returned as is.
        /// </summary>
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) =>
            GUIScreen.Control(null, value, v => "<" + v + ">");
        /// <summary>
        /// Textures are never drawn in this stub.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }
        public static string TextField(Rect position, string text) => GUIScreen.Control(null, text, v => "[" + v + "]");

        
    }

    public sealed class GUILayoutOption { }

    public static class GUILayout
    {
        /// <summary>
        /// Layout options carry no value, and no layout is ever computed; the Begin and End calls
        /// below do nothing, so controls are simply listed in call order.
        /// </summary>
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption Height(float height) => new GUILayoutOption();
        public static GUILayoutOption MinWidth(float width) => new GUILayoutOption();
        public static GUILayoutOption MaxWidth(float width) => new GUILayoutOption();
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption();

        public static void Label(string text, params GUILayoutOption[] options) => GUI.Label(default, text);
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.Label(default, text);
        public static void Label(GUIContent content, params GUILayoutOption[] options) => GUI.Label(default, content);
        public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options) => GUI.Label(default, content);
        public static void Label(Texture image, params GUILayoutOption[] options) { if (image) GUIScreen.WriteLine("<" + image.name + ">"); }
        public static void Label(Texture image, GUIStyle style, params GUILayoutOption[] options) => Label(image, options);
        public static bool Button(string text, params GUILayoutOption[] options) => GUIScreen.Button(text);
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => GUIScreen.Button(text);
        public static bool Button(GUIContent content, params GUILayoutOption[] options) => GUIScreen.Button(content?.text ?? content?.tooltip);
        public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options) => GUIScreen.Button(content?.text ?? content?.tooltip);
        public static bool Button(Texture image, GUIStyle style, params GUILayoutOption[] options) => GUIScreen.Button("");
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void Space(float pixels) { }
    }

    /// <summary>Plain objects to and from JSON, by their fields.</summary>
    public static class JsonUtility
    {
        /// <summary>
        /// System.Text.Json reads and writes only public fields here, including ones marked
        /// [NonSerialized]. Unity's JsonUtility skips [NonSerialized] fields and also includes
        /// private fields marked [SerializeField].
        /// </summary>
        static readonly System.Text.Json.JsonSerializerOptions s_Options = new System.Text.Json.JsonSerializerOptions
        {
            IncludeFields = true,
            // fields only, as Unity serializes them (a Vector2's normalized property would recurse)
            TypeInfoResolver = new System.Text.Json.Serialization.Metadata.DefaultJsonTypeInfoResolver
            {
                Modifiers = { info => { for (int i = info.Properties.Count - 1; i >= 0; i--) if (info.Properties[i].AttributeProvider is System.Reflection.PropertyInfo) info.Properties.RemoveAt(i); } }
            },
        };
        public static string ToJson(object obj) => System.Text.Json.JsonSerializer.Serialize(obj, obj.GetType(), s_Options);
        public static T FromJson<T>(string json) => System.Text.Json.JsonSerializer.Deserialize<T>(json, s_Options);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeReference : Attribute { }

    public enum RuntimeInitializeLoadType { AfterSceneLoad = 0, BeforeSceneLoad = 1, AfterAssembliesLoaded = 2, BeforeSplashScreen = 3, SubsystemRegistration = 4 }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute() { }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { }
    }

    /// <summary>A reference to an asset by instance id.</summary>
    [Serializable]
    public struct LazyLoadReference<T> where T : Object
    {
        [SerializeField] T m_Asset;
        int m_InstanceID;
        public LazyLoadReference(T asset) { m_Asset = asset; m_InstanceID = asset ? asset.GetInstanceID() : 0; }
        public LazyLoadReference(int instanceID) { m_Asset = null; m_InstanceID = instanceID; }
        public bool isSet => m_Asset || m_InstanceID != 0;
        public int instanceID => m_Asset ? m_Asset.GetInstanceID() : m_InstanceID;
        public T asset
        {
            get => m_Asset ? m_Asset : (T)ObjectIds.Find(m_InstanceID);
            set { m_Asset = value; m_InstanceID = value ? value.GetInstanceID() : 0; }
        }
        public static implicit operator LazyLoadReference<T>(T asset) => new LazyLoadReference<T>(asset);
        public static implicit operator LazyLoadReference<T>(int instanceID) => new LazyLoadReference<T>(instanceID);
    }

    /// <summary>Finds live objects by instance id (the editor's InstanceIDToObject).</summary>
    public static class ObjectIds
    {
        static readonly Dictionary<int, WeakReference<Object>> s_Known = new Dictionary<int, WeakReference<Object>>();
        public static void Remember(Object o) { if (!ReferenceEquals(o, null)) s_Known[o.GetInstanceID()] = new WeakReference<Object>(o); }
        public static Object Find(int id)
        {
            if (s_Known.TryGetValue(id, out var w) && w.TryGetTarget(out var o) && o) return o;
            return Object.FindObjectsByType(typeof(Object), FindObjectsInactive.Include, FindObjectsSortMode.None).FirstOrDefault(x => x.GetInstanceID() == id);
        }
    }

    /// <summary>An object's id in the editor (an instance id).</summary>
    public readonly struct EntityId : IEquatable<EntityId>
    {
        readonly int m_Id;
        public EntityId(int id) { m_Id = id; }
        public static implicit operator int(EntityId id) => id.m_Id;
        public static implicit operator EntityId(int id) => new EntityId(id);
        public bool Equals(EntityId o) => m_Id == o.m_Id;
        public override bool Equals(object o) => o is EntityId e && Equals(e);
        public override int GetHashCode() => m_Id;
        public override string ToString() => m_Id.ToString();
    }
}

namespace UnityEngine.UIElements
{
    /// <summary>
    /// These are empty shells with no members, unlike Unity's UI Toolkit classes.
    /// </summary>
    public class VisualElement { }
    public class Button : VisualElement { }
}

namespace UnityEngine.Pool
{
    /// <summary>
    /// This pool is empty, with no Get, Release or constructor arguments as Unity's ObjectPool has.
    /// </summary>
    public class ObjectPool<T> where T : class { }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    public static unsafe class UnsafeUtility
    {
        /// <summary>
        /// The checked cast throws OverflowException for sizes above int.MaxValue, which Unity's
        /// long size parameter accepts.
        /// </summary>
        public static void MemClear(void* destination, long size) => new Span<byte>(destination, checked((int)size)).Clear();
    }
}

namespace JetBrains.Annotations
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class CanBeNullAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.All)]
    public sealed class NotNullAttribute : Attribute { }
}
