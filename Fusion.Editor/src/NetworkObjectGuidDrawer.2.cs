/*
 * Shows a NetworkObjectGuid in standard Guid text form in an editable field and parses edits back
 * into the property. Text that cannot be parsed is reported through the base class error display.
 * When the GUI is disabled, a read-only label is shown instead.
 */
using UnityEngine;
using System;
using UnityEditor;

namespace Fusion.Editor {

  [CustomPropertyDrawer(typeof(NetworkObjectGuid))]
  [FusionPropertyDrawerMeta(HasFoldout = false)]
  internal partial class NetworkObjectGuidDrawer : PropertyDrawerWithErrorHandling {

    protected override void OnGUIInternal(Rect position, SerializedProperty property, GUIContent label) {
      var guid = GetValue(property);
      using (new FusionEditorGUI.PropertyScopeWithPrefixLabel(position, label, property, out position)) {
        // GUI.enabled is turned on only around the label so its text stays selectable, then turned
        // off again before returning.
        if (GUI.enabled == false) {
          // workaround for https://fogbugz.unity3d.com/f/cases/1404237/
          GUI.enabled = true;
          EditorGUI.SelectableLabel(position, $"{(System.Guid)guid}");
          GUI.enabled = false;
          return;
        }

        EditorGUI.BeginChangeCheck();
        var str = EditorGUI.TextField(position, ((System.Guid)guid).ToString());

        ClearErrorIfLostFocus();

        if (EditorGUI.EndChangeCheck()) {
          // The property is written only when parsing succeeds; otherwise the stored value stays
          // as it was and the error is shown.
          if (NetworkObjectGuid.TryParse(str, out guid)) {
            SetValue(property, guid);
            property.serializedObject.ApplyModifiedProperties();
          } else {
            // not recoverable:
            SetError($"Unable to parse {str}");
          }
        }
      }
    }
  }

}
