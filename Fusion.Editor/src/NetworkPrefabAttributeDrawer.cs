/*
 * Draws a prefab picker for fields marked with NetworkPrefabAttribute, which may be GameObject,
 * NetworkObject or NetworkObject-derived fields. The picker always works with GameObjects. For
 * component fields, the chosen prefab's component of the field type is stored instead. While
 * Unity's object selector is open for this control, its search is made to include the FusionPrefab
 * label. The shown prefab is checked for a NetworkObject and for that label.
 */
using UnityEngine;
using UnityEditor;
using System;

namespace Fusion.Editor {

  [CustomPropertyDrawer(typeof(NetworkPrefabAttribute))]
  [FusionPropertyDrawerMeta(HasFoldout = false)]
  internal class NetworkPrefabAttributeDrawer : PropertyDrawerWithErrorHandling {

    protected override void OnGUIInternal(Rect position, SerializedProperty property, GUIContent label) {
      var type = ReflectionUtils.GetUnityLeafType(fieldInfo.FieldType);

      // Other field types only get an error and no field is drawn.
      if (type != typeof(GameObject) && type != typeof(NetworkObject) && (type.IsSubclassOf(typeof(NetworkObject)) == false)) {
        SetError($"{nameof(NetworkPrefabAttribute)} only works for {typeof(GameObject)} and {typeof(NetworkObject)} fields");
        return;
      }

      using (new FusionEditorGUI.PropertyScopeWithPrefixLabel(position, label, property, out position)) {
        GameObject prefab;
        if (type == typeof(GameObject)) {
          prefab = (GameObject)property.objectReferenceValue;
        } else {
          var networkObject = (NetworkObject)property.objectReferenceValue;
          // Unity's overloaded truth test treats a missing or destroyed component as null, so the
          // picker then shows empty.
          prefab = networkObject ? networkObject.gameObject : null;
        }

        EditorGUI.BeginChangeCheck();
        prefab = (GameObject)EditorGUI.ObjectField(position, prefab, typeof(GameObject), false);

        // fusion net work prefab filter
        if (UnityInternal.ObjectSelector.isVisible) {
          var objectSelector = UnityInternal.ObjectSelector.get;
          // The filter is changed only when the selector was opened by the control just drawn, so
          // other pickers keep their own search.
          if (UnityInternal.EditorGUIUtility.LastControlID == objectSelector.objectSelectorID) {
            var filter = objectSelector.searchFilter;
            var fusionPref = "l:FusionPrefab";
            // Prepends the label term once: a filter "Player" becomes "l:FusionPrefab Player", and
            // a filter that already has the term is left alone.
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

        if (EditorGUI.EndChangeCheck()) {
          // A prefab that lacks the field's component is rejected, and the property keeps its old
          // value.
          if (prefab && type != typeof(GameObject) && prefab.GetComponent(type) == false) {
            SetError($"Prefab {prefab} does not have a {type} component");
            return;
          }
          property.objectReferenceValue = (prefab && type != typeof(GameObject)) ? (UnityEngine.Object)prefab.GetComponent(type) : prefab;
          property.serializedObject.ApplyModifiedProperties();
        }

        // These checks run on every draw, not only after a change, so an already stored bad
        // reference keeps showing its error.
        if (prefab) {
          if (!prefab.GetComponent<NetworkObject>()) {
            SetError($"Prefab {prefab} does not have a {nameof(NetworkObject)} component");
          }

          if (!AssetDatabaseUtils.HasLabel(prefab, "FusionPrefab")) {
            SetError($"Prefab {prefab} is not tagged as a Fusion prefab. Try reimporting.");
          }
        }
      }
    }
  }

}
