namespace Fusion.Editor {
  using System.Collections.Generic;
  using UnityEditor;
  using UnityEngine;

  /// <summary>
  /// A drawer that draws through <see cref="OnGUIInternal"/> and then shows the messages the drawing
  /// set: errors, warnings or info lines under the field. The messages of a draw replace those of an
  /// earlier draw; a draw that sets none keeps them.
  /// </summary>
  public abstract class PropertyDrawerWithErrorHandling : PropertyDrawer {
    readonly List<(string message, MessageType type)> _messages = new List<(string, MessageType)>();
    bool _setThisDraw;
    bool _hadFocus;

    public sealed override void OnGUI(Rect position, SerializedProperty property, GUIContent label) {
      _hadFocus = GUIUtility.keyboardControl != 0;
      _setThisDraw = false;
      OnGUIInternal(position, property, label);
      foreach (var (message, type) in _messages) {
        EditorGUI.HelpBox(position, message, type);
      }
    }

    protected abstract void OnGUIInternal(Rect position, SerializedProperty property, GUIContent label);

    protected void SetError(string message) => SetMessage(message, MessageType.Error);
    protected void SetWarning(string message) => SetMessage(message, MessageType.Warning);
    protected void SetInfo(string message) => SetMessage(message, MessageType.Info);

    protected void ClearError() {
      _messages.Clear();
    }

    /// <summary>
    /// Clears the message once the field no longer has the keyboard focus.
    /// </summary>
    protected void ClearErrorIfLostFocus() {
      if (!_hadFocus || GUIUtility.keyboardControl == 0) {
        ClearError();
      }
    }

    void SetMessage(string message, MessageType type) {
      if (!_setThisDraw) {
        _messages.Clear();
        _setThisDraw = true;
      }
      _messages.Add((message, type));
    }
  }
}
