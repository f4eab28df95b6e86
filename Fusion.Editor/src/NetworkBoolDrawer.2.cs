/*
 * Draws a NetworkBool field as a checkbox by reading and writing its integer backing field, where
 * any value above zero shows as checked.
 */
using UnityEngine;
using UnityEditor;

namespace Fusion.Editor {

  [CustomPropertyDrawer(typeof(NetworkBool))]
  public class NetworkBoolDrawer : PropertyDrawer {
    public override void OnGUI(Rect position, SerializedProperty property, GUIContent label) {
      using (new FusionEditorGUI.PropertyScope(position, label, property)) {
        var _valueProp = SerializedPropertyUtilities.FindPropertyRelativeOrThrow(property, nameof(NetworkBool._value));

        EditorGUI.BeginChangeCheck();
        var value = EditorGUI.Toggle(position, label, _valueProp.intValue > 0);
        if (EditorGUI.EndChangeCheck()) {
          // Only 1 or 0 is written back, so a stored 5 becomes 1 once the toggle is changed.
          _valueProp.intValue = (value ? 1 : 0);
          _valueProp.serializedObject.ApplyModifiedProperties();
        }
      }
    }
  }

}
