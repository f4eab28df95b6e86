namespace Fusion.Editor {
  using UnityEditor;
  using UnityEngine;

  /// <summary>
  /// A drawer that draws through <see cref="OnGUIInternal"/> and then shows the message the drawing
  /// set: an error, a warning or an info line under the field.
  /// </summary>
  public abstract class PropertyDrawerWithErrorHandling : PropertyDrawer {
    string _message;
    MessageType _messageType;
    bool _hadFocus;

    public sealed override void OnGUI(Rect position, SerializedProperty property, GUIContent label) {
      _hadFocus = GUIUtility.keyboardControl != 0;
      OnGUIInternal(position, property, label);
      if (_message != null) {
        EditorGUI.HelpBox(position, _message, _messageType);
      }
    }

    protected abstract void OnGUIInternal(Rect position, SerializedProperty property, GUIContent label);

    protected void SetError(string message) => SetMessage(message, MessageType.Error);
    protected void SetWarning(string message) => SetMessage(message, MessageType.Warning);
    protected void SetInfo(string message) => SetMessage(message, MessageType.Info);

    protected void ClearError() {
      _message = null;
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
      _message = message;
      _messageType = type;
    }
  }
}
