/*
 * Draws NetworkObjectGuid as its Guid string on one line. When the GUI is disabled, a selectable
 * label is shown instead of a text field. Edited text is saved only when
 * NetworkObjectGuid.TryParse accepts it. Otherwise the stored value stays the same and an error is
 * shown.
 */
namespace Fusion.Editor {
  using System;
  using UnityEditor;
  using UnityEngine;

  [CustomPropertyDrawer(typeof(NetworkObjectGuid))]
  [FusionPropertyDrawerMeta(HasFoldout = false)]
  internal partial class NetworkObjectGuidDrawer : PropertyDrawerWithErrorHandling {
    protected override void OnGUIInternal(Rect position, SerializedProperty property, GUIContent label) {
      var value = GetValue(property);

      using (var scope = new FusionEditorGUI.PropertyScopeWithPrefixLabel(position, label, property, out position)) {
        if (GUI.enabled == false) {
          // GUI is enabled briefly so the read-only label can still be selected and copied, then
          // disabled again.
          GUI.enabled = true;
          EditorGUI.SelectableLabel(position, $"{(Guid)value}");
          GUI.enabled = false;
        } else {
          EditorGUI.BeginChangeCheck();
          var guidString = EditorGUI.TextField(position, ((Guid)value).ToString());
          ClearErrorIfLostFocus();
          if (EditorGUI.EndChangeCheck()) {
            // On a parse failure the property is not written, so the next pass shows the old value
            // again.
            if (NetworkObjectGuid.TryParse(guidString, out value)) {
              SetValue(property, value);
              property.serializedObject.ApplyModifiedProperties();
            } else {
              SetError($"Unable to parse {guidString}");
            }
          }
        }
      }
    }
  }
}
