/*
 * Draws SerializableDictionary subclasses as their "_items" list and mirrors the foldout state
 * between the wrapper and the list. After drawing, it checks each entry's "Key" for duplicates and
 * sets or clears an error naming the duplicate element indices.
 */
namespace Fusion.Editor {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using UnityEditor;
  using UnityEngine;

  [CustomPropertyDrawer(typeof(SerializableDictionary), true)]
  class SerializableDictionaryDrawer : PropertyDrawerWithErrorHandling {

    const string ItemsPropertyPath = "_items";
    const string EntryKeyPropertyPath = "Key";

    protected override void OnGUIInternal(Rect position, SerializedProperty property, GUIContent label) {
      // redirect  drawing to items property
      var items = property.FindPropertyRelativeOrThrow(ItemsPropertyPath);
      // Copied both ways so expanding the list and expanding the dictionary stay in step.
      items.isExpanded = property.isExpanded;

      using (var scope = new FusionEditorGUI.PropertyScope(position, label, property)) {
        EditorGUI.PropertyField(position, items, label, true);
        property.isExpanded = items.isExpanded;

        var error = VerifyDictionary(items, EntryKeyPropertyPath);
        if (error != null) {
          SetError(error);
        } else {
          ClearError();
        }
      }
    }

    /// <summary>
    /// Height comes from the items list with children, so an expanded list gets room for its
    /// entries.
    /// </summary>
    public override float GetPropertyHeight(SerializedProperty property, GUIContent label) {
      var items = property.FindPropertyRelativeOrThrow(ItemsPropertyPath);
      return EditorGUI.GetPropertyHeight(items, label, true);
    }

    /// <summary>
    /// Static set with a value comparer, shared by every drawer. It is cleared in finally so each
    /// check starts empty, even after an exception.
    /// </summary>
    static HashSet<SerializedProperty> _dictionaryKeyHash = new HashSet<SerializedProperty>(new SerializedPropertyUtilities.SerializedPropertyEqualityComparer());

    static string VerifyDictionary(SerializedProperty prop, string keyPropertyName) {
      Debug.Assert(prop.isArray);
      try {
        for (int i = 0; i < prop.arraySize; i++) {
          var key = prop.GetArrayElementAtIndex(i).FindPropertyRelativeOrThrow(keyPropertyName);
          // On the first repeated key, all indices are grouped by key and each group is reported.
          // For example, equal keys at 0 and 3 give "Duplicate keys for elements: 0, 3".
          if (!_dictionaryKeyHash.Add(key)) {
            var duplicates = Enumerable.Range(0, prop.arraySize)
              .GroupBy(x => prop.GetArrayElementAtIndex(x).FindPropertyRelative(keyPropertyName), x => x, _dictionaryKeyHash.Comparer)
              .Where(x => x.Count() > 1)
              .ToList();
            return string.Join("\n", duplicates.Select(x => $"Duplicate keys for elements: {string.Join(", ", x)}"));
          }
        }

        return null;
      } finally {
        _dictionaryKeyHash.Clear();
      }
    }
  }
}
