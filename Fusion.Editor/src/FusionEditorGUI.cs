/*
 * Shared Unity editor GUI helpers: rects for inline help buttons, a record of which help texts are
 * expanded, simple labels, and disposable scopes that set one piece of GUI state when built and
 * restore it on Dispose. Each scope saves the value it found, so scopes must be disposed in
 * reverse order of creation, as using blocks do, or the restored values get crossed.
 */
namespace Fusion.Editor {
  using System;
  using System.Collections.Generic;
  using System.Reflection;
  using UnityEditor;
  using UnityEngine;

  /// <summary>
  /// The GUI helpers and scopes the Fusion drawers and inspectors share.
  /// </summary>
  public static class FusionEditorGUI {
    public const float FoldoutWidth = 16.0f;
    const float InlineHelpButtonWidth = 16.0f;

    /// <summary>
    /// Keyed by owner object and property path, so the same path under two owners expands
    /// independently; entries last as long as this static class.
    /// </summary>
    static readonly HashSet<(object, string)> _expandedHelp = new HashSet<(object, string)>();

    public static Rect GetInlineHelpButtonRect(Rect position, bool showLeftMargin, bool forScriptHeader) {
      var rect = new Rect(position.x, position.y, InlineHelpButtonWidth, EditorGUIUtility.singleLineHeight);
      if (showLeftMargin) {
        // With a left margin the button moves one button width left of position, into the margin.
        rect.x -= InlineHelpButtonWidth;
      }
      return rect;
    }

    public static bool IsHelpExpanded(object owner, string path) => _expandedHelp.Contains((owner, path));

    public static void SetHelpExpanded(object owner, string path, bool value) {
      if (value) {
        _expandedHelp.Add((owner, path));
      } else {
        _expandedHelp.Remove((owner, path));
      }
    }

    public static Vector2 GetInlineBoxSize(GUIContent content) {
      // Null or empty text counts as one line, otherwise one per newline. Example: "a\nb" gives 2
      // lines, a height of 2 × singleLineHeight + 4.
      var lines = string.IsNullOrEmpty(content?.text) ? 1 : content.text.Split('\n').Length;
      return new Vector2(EditorGUIUtility.currentViewWidth, lines * EditorGUIUtility.singleLineHeight + 4);
    }

    public static void DrawInlineBoxUnderProperty(GUIContent content, Rect propertyRect, Color color) {
      EditorGUI.LabelField(propertyRect, content);
    }

    /// <summary>
    /// The "?" button that shows or hides a field's help; true when clicked.
    /// </summary>
    public static bool DrawInlineHelpButton(Rect buttonRect, bool state) {
      return GUI.Button(buttonRect, state ? "?-" : "?");
    }

    public static void DrawTypeThumbnail(Rect position, Type type, string prefixToStrip, string tooltip) {
      var name = type.Name;
      // Example: type NetworkTransform with prefix "Network" shows "Transform"; the prefix is
      // removed only from the start of the name.
      if (!string.IsNullOrEmpty(prefixToStrip) && name.StartsWith(prefixToStrip)) {
        name = name.Substring(prefixToStrip.Length);
      }
      GUI.Label(position, new GUIContent(name, tooltip));
    }

    /// <summary>
    /// A layout row for a field with a help text; returns the row for the caller's control.
    /// </summary>
    public static Rect LayoutHelpPrefix(ScriptableObject editor, string label, GUIContent help) {
      return EditorGUILayout.GetControlRect(true);
    }

    public static Rect LayoutHelpPrefix(ScriptableObject editor, MemberInfo member, bool useLabel) {
      return EditorGUILayout.GetControlRect(true);
    }

    public static void InjectScriptHeaderDrawer(SerializedObject serializedObject) {
    }

    /// <summary>
    /// The read-only "Script" row at the top of an inspector.
    /// </summary>
    public static void ScriptPropertyField(SerializedObject serializedObject) {
      // The disabled scope greys the row out; it shows the target object's runtime type name.
      using (new EnabledScope(false)) {
        EditorGUILayout.LabelField("Script", serializedObject.targetObject.GetType().Name);
      }
    }

    public static void LayoutSelectableLabel(GUIContent label, string contents) {
      EditorGUILayout.LabelField(label, new GUIContent(contents));
    }

    /// <summary>
    /// Writes a label over the right end of the field just drawn (a unit, for example).
    /// </summary>
    public static void Overlay(Rect position, GUIContent label) {
      // Appends to the last written line so the label follows the field's text; with no lines yet
      // it writes a new one.
      if (GUIScreen.Lines.Count > 0) {
        GUIScreen.Lines[GUIScreen.Lines.Count - 1] += " " + label.text;
      } else {
        GUIScreen.WriteLine(label.text);
      }
    }

    public class PropertyScope : IDisposable {
      public PropertyScope(Rect position, GUIContent label, SerializedProperty property) {
        // BeginProperty here must be paired with EndProperty in Dispose, so the scope has to be
        // disposed.
        EditorGUI.BeginProperty(position, label, property);
      }

      public void Dispose() => EditorGUI.EndProperty();
    }

    public class PropertyScopeWithPrefixLabel : IDisposable {
      readonly int _indent;

      public PropertyScopeWithPrefixLabel(Rect position, GUIContent label, SerializedProperty property, out Rect indentedPosition) {
        EditorGUI.BeginProperty(position, label, property);
        // PrefixLabel returns the rect left after the label; indent is then zeroed so controls in
        // that rect are not indented a second time.
        indentedPosition = EditorGUI.PrefixLabel(position, label);
        _indent = EditorGUI.indentLevel;
        EditorGUI.indentLevel = 0;
      }

      public void Dispose() {
        // Restores the indent before EndProperty, the reverse of the constructor's order.
        EditorGUI.indentLevel = _indent;
        EditorGUI.EndProperty();
      }
    }

    public readonly struct EnabledScope : IDisposable {
      readonly bool _value;

      public EnabledScope(bool enabled) {
        // Keeps the previous value so nested scopes each restore what they found.
        _value = GUI.enabled;
        GUI.enabled = enabled;
      }

      public void Dispose() => GUI.enabled = _value;
    }

    public readonly struct LabelWidthScope : IDisposable {
      readonly float _value;

      public LabelWidthScope(float width) {
        _value = EditorGUIUtility.labelWidth;
        EditorGUIUtility.labelWidth = width;
      }

      public void Dispose() => EditorGUIUtility.labelWidth = _value;
    }

    public readonly struct ShowMixedValueScope : IDisposable {
      readonly bool _value;

      public ShowMixedValueScope(bool show) {
        _value = EditorGUI.showMixedValue;
        EditorGUI.showMixedValue = show;
      }

      public void Dispose() => EditorGUI.showMixedValue = _value;
    }

    /// <summary>
    /// Shows a warning; the controls drawn in the scope belong to it.
    /// </summary>
    public readonly struct WarningScope : IDisposable {
      public WarningScope(string message, float padding = 0) {
        EditorGUILayout.HelpBox(message, MessageType.Warning);
      }

      public void Dispose() {
      }
    }

    /// <summary>
    /// A box around the controls drawn in the scope, indented by the given levels.
    /// </summary>
    public readonly struct BoxScope : IDisposable {
      readonly int _indent;

      public BoxScope(string message = null, int indent = 0) {
        _indent = indent;
        if (!string.IsNullOrEmpty(message)) {
          EditorGUILayout.LabelField(message, EditorStyles.boldLabel);
        }
        // Dispose subtracts exactly this amount, returning indentLevel to where it was if nothing
        // in between changed it.
        EditorGUI.indentLevel += indent;
      }

      public void Dispose() => EditorGUI.indentLevel -= _indent;
    }
  }
}
