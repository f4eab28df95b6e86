/*
 * Draws NetworkBool as a checkbox bound to its integer RawValue: any positive value reads as
 * checked, and a change stores exactly 1 or 0.
 */
namespace Fusion.Editor {
  using Fusion;
  using UnityEditor;


  [CustomPropertyDrawer(typeof(NetworkBool))]
  public class NetworkBoolDrawer : PropertyDrawer { 
    public override void OnGUI(UnityEngine.Rect position, SerializedProperty property, UnityEngine.GUIContent label) {
      using var scope = new FusionEditorGUI.PropertyScope(position, label, property);

      var prop = SerializedPropertyUtilities.FindPropertyRelativeOrThrow(property, nameof(NetworkBool.RawValue));

      EditorGUI.BeginChangeCheck();
      // Zero and negative raw values both show as unchecked.
      bool boolValue = EditorGUI.Toggle(position, label, prop.intValue > 0);
      if (EditorGUI.EndChangeCheck()) {
        prop.intValue = boolValue ? 1 : 0;
        prop.serializedObject.ApplyModifiedProperties();
      }
    }
  }
}
