/*
 * Draws SceneRef as a checkbox plus a number over RawValue. Zero or below means no scene, and a
 * raw value n > 0 is shown as n - 1, so raw 1 displays as 0.
 */
namespace Fusion.Editor {
  using System;
  using UnityEditor;
  using UnityEngine;

  [CustomPropertyDrawer(typeof(SceneRef))]
  public class SceneRefDrawer : PropertyDrawer {

    public const int CheckboxWidth = 16;

    public override void OnGUI(Rect position, SerializedProperty property, GUIContent label) {
      using (var scope = new FusionEditorGUI.PropertyScopeWithPrefixLabel(position, label, property, out position)) {
        var rawValueProperty = property.FindPropertyRelativeOrThrow(nameof(SceneRef.RawValue));
        var rawValue = rawValueProperty.longValue;

        var checkbox = position;
        checkbox.width = CheckboxWidth;

        bool hasValue = rawValue > 0;

        EditorGUI.BeginChangeCheck();
        // Ticking the checkbox writes raw 1, shown as 0. Unticking writes 0.
        if (EditorGUI.Toggle(checkbox, hasValue) != hasValue) {
          rawValue = rawValueProperty.longValue = hasValue ? 0 : 1;
          rawValueProperty.serializedObject.ApplyModifiedProperties();
        }

        if (rawValue > 0) {
          position.xMin += checkbox.width;
          // Negative input clamps to 0, keeping raw at least 1. For example, typing 4 stores 5.
          rawValue = Math.Max(0L, EditorGUI.LongField(position, rawValue - 1)) + 1;

          if (EditorGUI.EndChangeCheck()) {
            rawValueProperty.longValue = rawValue;
            rawValueProperty.serializedObject.ApplyModifiedProperties();
          }
        }
      }
    }
  }
}
