/*
 * Edits a NetworkPrefabRef by resolving the prefab for its stored guid, letting the user pick a
 * prefab, and writing back that prefab's guid. Each draw shows the guid as info and then checks
 * the resolved prefab against it. A mismatched guid, an invalid guid and a missing FusionPrefab
 * label are reported as errors. DrawNetworkPrefabPicker is public and static, so the same
 * label-filtered picker can be drawn elsewhere.
 */
using UnityEngine;
using System.Linq;
using System;
using UnityEditor;
using EditorGUI = UnityEditor.EditorGUI;

namespace Fusion.Editor {
  [CustomPropertyDrawer(typeof(NetworkPrefabRef))]
  [FusionPropertyDrawerMeta(HasFoldout = false)]
  internal class NetworkPrefabRefDrawer : PropertyDrawerWithErrorHandling {

    protected override void OnGUIInternal(Rect position, SerializedProperty property, GUIContent label) {
      var guid = NetworkObjectGuidDrawer.GetValue(property);

      using (new FusionEditorGUI.PropertyScopeWithPrefixLabel(position, label, property, out position)) {
        NetworkObject prefab = null;

        // An invalid guid means no prefab and is not an error; only a valid guid that cannot be
        // resolved reports one.
        if (guid.IsValid && NetworkProjectConfigUtilities.TryGetPrefabEditorInstance(guid, out prefab) == false) {
          SetError($"Prefab with guid {guid} not found.");
        }

        EditorGUI.BeginChangeCheck();
        prefab = DrawNetworkPrefabPicker(position, GUIContent.none, prefab);

        if (EditorGUI.EndChangeCheck()) {
          if (prefab) {
            guid = NetworkObjectEditor.GetPrefabGuid(prefab);
          } else {
            // Clearing the picker stores the default guid, which reads as no prefab.
            guid = default;
          }

          NetworkObjectGuidDrawer.SetValue(property, guid);
          property.serializedObject.ApplyModifiedProperties();
        }

        SetInfo($"{guid}");

        if (prefab) {
          var actualGuid = NetworkObjectEditor.GetPrefabGuid(prefab);
          // Reading the guid again from the resolved prefab catches a lookup that returned a
          // different asset than the stored guid names.
          if (guid.Equals(actualGuid) == false) {
            SetError($"Resolved {prefab} has a different guid ({actualGuid}) than expected ({guid}). " +
                      "This can happen if prefabs are incorrectly resolved, e.g. when there are multiple resources of the same name.");
            return;
          }

          if (!actualGuid.IsValid) {
            SetError($"Prefab {prefab} needs to be reimported.");
            return;
          }

          if (!AssetDatabaseUtils.HasLabel(prefab, "FusionPrefab")) {
            SetError($"Prefab {prefab} is not tagged as a Fusion prefab. Try reimporting.");
          }
        }
      }
    }

    /// <summary>
    /// Returns the NetworkObject on the chosen GameObject, or null when nothing is chosen or the
    /// GameObject has none. While the object selector belongs to this field, the label term is
    /// added to its search.
    /// </summary>
    public static NetworkObject DrawNetworkPrefabPicker(Rect position, GUIContent label, NetworkObject prefab) {
      var go = (GameObject)EditorGUI.ObjectField(position, label, prefab ? prefab.gameObject : null, typeof(GameObject), false);

      if (UnityInternal.ObjectSelector.isVisible) {
        var objectSelector = UnityInternal.ObjectSelector.get;
        if (UnityInternal.EditorGUIUtility.LastControlID == objectSelector.objectSelectorID) {
          var filter = objectSelector.searchFilter;
          var fusionPref = "l:FusionPrefab";
          if (filter.Contains(fusionPref) == false) {
            if (string.IsNullOrEmpty(filter)) {
              filter = fusionPref;
            } else {
              filter = $"{fusionPref} {filter}";
            }
            objectSelector.searchFilter = filter;
          }
        }
      }

      if (go) {
        return go.GetComponent<NetworkObject>();
      }

      return null;
    }
  }

}
