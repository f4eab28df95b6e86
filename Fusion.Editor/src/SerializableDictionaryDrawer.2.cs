/*
 * Property drawer for SerializableDictionary types. It draws the backing _items list as an
 * ordinary array and keeps that list's foldout state tied to the dictionary property. After each
 * draw it checks the list for duplicate keys and shows or clears an error. Keys are compared
 * through one shared static hash set that is emptied after every check.
 */
namespace Fusion.Editor {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.CompilerServices;
	using UnityEditor;
	using UnityEngine;
	using UnityObject = UnityEngine.Object;

	[CustomPropertyDrawer(typeof(SerializableDictionary), true)]
	class SerializableDictionaryDrawer : PropertyDrawerWithErrorHandling {
		/// <summary>
		/// Reused across calls; VerifyDictionary empties it in its finally block, so keys never
		/// carry over from one dictionary to the next.
		/// </summary>
		static HashSet<SerializedProperty> _dictionaryKeyHash = new HashSet<SerializedProperty>(new SerializedPropertyUtilities.SerializedPropertyEqualityComparer());
		const string ItemsPropertyPath = "_items";
		const string EntryKeyPropertyPath = "Key";

		protected override void OnGUIInternal(Rect position, SerializedProperty property, GUIContent label) {
			SerializedProperty itemsProperty = property.FindPropertyRelativeOrThrow(ItemsPropertyPath);
			// Copying the expanded flag both ways makes the dictionary property own the foldout
			// state, with the list following it.
			itemsProperty.isExpanded = property.isExpanded;

			using (var scope = new FusionEditorGUI.PropertyScope(position, label, property)) {
				EditorGUI.PropertyField(position, itemsProperty, label, true);

				property.isExpanded = itemsProperty.isExpanded;

				var verifyResult = VerifyDictionary(itemsProperty, EntryKeyPropertyPath);
				if (verifyResult != null) {
					SetError(verifyResult);
				} else {
					ClearError();
				}
			}
		}

		public override float GetPropertyHeight(SerializedProperty property, GUIContent label) {
			var itemsProperty = property.FindPropertyRelativeOrThrow(ItemsPropertyPath);
			return EditorGUI.GetPropertyHeight(itemsProperty, label, true);
		}

		static string VerifyDictionary(SerializedProperty prop, string keyPropertyName) {
			Debug.Assert(prop.isArray);
			try {
				for (int i = 0; i < prop.arraySize; ++ i) {
					var entry    = prop.GetArrayElementAtIndex(i);
					var keyEntry = entry.FindPropertyRelativeOrThrow(keyPropertyName);

					// On the first duplicate, all entries are regrouped by key and one line is
					// built per repeated key. For keys [a, b, a, c, b] the groups are a:{0,2} and
					// b:{1,4}, giving "Duplicate keys for elements: 0, 2" and "Duplicate keys for
					// elements: 1, 4".
					if (!_dictionaryKeyHash.Add(keyEntry)) {
						var reasons = Enumerable.Range(0, prop.arraySize)
							// Group by key
							.GroupBy(x => prop.GetArrayElementAtIndex(x).FindPropertyRelative(keyPropertyName), x => x, _dictionaryKeyHash.Comparer)
							// Only select groups with multiple results
							.Where(x => x.Count() > 1)
							.ToList();

						return string.Join("\n", reasons.Select(x => $"Duplicate keys for elements: {string.Join(", ", x)}"));
					}
				}
				return null;
			} finally {
				_dictionaryKeyHash.Clear();
			}
		}
	}
}
