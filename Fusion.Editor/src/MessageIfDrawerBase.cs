/*
 * Base for drawers that add a message to a field when the attribute's condition holds; subclasses
 * supply whether it is a help box, plus its text, type, colour and icon. Drawing and height both
 * ask CheckDraw, so extra height is reserved only when a message is drawn.
 */
namespace Fusion.Editor {
  using UnityEditor;
  using UnityEngine;

  /// <summary>
  /// Draws the field, then its message when the attribute's condition holds: a help box, or an
  /// inline box under the field.
  /// </summary>
  abstract class MessageIfDrawerBase : DoIfAttributeDrawer {
    protected abstract bool IsBox { get; }
    protected abstract string Message { get; }
    protected abstract MessageType MessageType { get; }
    protected abstract Color InlineBoxColor { get; }
    protected abstract Texture MessageIcon { get; }

    DoIfAttributeBase Attribute => (DoIfAttributeBase)attribute;

    protected override void OnGUIInternal(Rect position, SerializedProperty property, GUIContent label) {
      // The field is drawn first, whether or not the message shows.
      base.OnGUIInternal(position, property, label);
      if (!CheckDraw(Attribute, property)) {
        return;
      }
      if (IsBox) {
        EditorGUI.HelpBox(position, Message, MessageType);
      } else {
        FusionEditorGUI.DrawInlineBoxUnderProperty(new GUIContent(Message, MessageIcon, Message), position, InlineBoxColor);
      }
    }

    protected override float GetPropertyHeightInternal(SerializedProperty property, GUIContent label) {
      var height = base.GetPropertyHeightInternal(property, label);
      if (CheckDraw(Attribute, property)) {
        // A help box adds two lines; an inline box adds its text's line count times the line
        // height, plus 4. Example: a two-line message adds 2 × singleLineHeight + 4.
        height += IsBox ? EditorGUIUtility.singleLineHeight * 2 : FusionEditorGUI.GetInlineBoxSize(new GUIContent(Message)).y;
      }
      return height;
    }
  }
}
