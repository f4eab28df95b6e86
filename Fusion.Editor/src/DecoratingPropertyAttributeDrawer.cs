namespace Fusion.Editor {
  using UnityEditor;
  using UnityEngine;

  /// <summary>
  /// A drawer for an attribute that decorates a field: it draws the field through the next drawer
  /// in the field's chain, or as a plain property field when there is none.
  /// </summary>
  public abstract class DecoratingPropertyAttributeDrawer : PropertyDrawer {

    public sealed override void OnGUI(Rect position, SerializedProperty property, GUIContent label) {
      OnGUIInternal(position, property, label);
    }

    public sealed override float GetPropertyHeight(SerializedProperty property, GUIContent label) {
      return GetPropertyHeightInternal(property, label);
    }

    protected virtual void OnGUIInternal(Rect position, SerializedProperty property, GUIContent label) {
      var next = GetNextDrawer(property);
      if (next != null) {
        next.OnGUI(position, property, label);
      } else {
        EditorGUI.DefaultPropertyField(position, property, label, true);
      }
    }

    protected virtual float GetPropertyHeightInternal(SerializedProperty property, GUIContent label) {
      var next = GetNextDrawer(property);
      return next != null ? next.GetPropertyHeight(property, label) : EditorGUI.GetDefaultPropertyHeight(property, true);
    }

    /// <summary>
    /// The drawer after this one in the field's chain, or null.
    /// </summary>
    internal PropertyDrawer GetNextDrawer(SerializedProperty property) {
      return EditorGUI.NextDrawer(property, this);
    }
  }
}
