/*
 * Draws a SceneRef as a checkbox plus a number. Its raw value is stored with an offset of one, so
 * 0 means no scene. Unchecking stores 0, and checking stores 1, which shows as index 0.
 */
using System;
using System.Linq;
using UnityEditor;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Fusion.Editor {
  [CustomPropertyDrawer(typeof(SceneRef))]
  public class SceneRefDrawer : PropertyDrawer {
    public const int CheckboxWidth = 16;

    public override void OnGUI(Rect position, SerializedProperty property, GUIContent label) {
      using (new FusionEditorGUI.PropertyScopeWithPrefixLabel(position, label, property, out position)) {
        var propIndex = SerializedPropertyUtilities.FindPropertyRelativeOrThrow(property, nameof(SceneRef.RawValue));

        var value = propIndex.longValue;

        var checkRect = position;
        checkRect.width = CheckboxWidth;

        var present = value > 0;

        EditorGUI.BeginChangeCheck();
        // A toggle is written and applied at once, before the number field is drawn with the new
        // value.
        if (EditorGUI.Toggle(checkRect, present) != present) {
          value = propIndex.longValue = present ? 0 : 1;
          propIndex.serializedObject.ApplyModifiedProperties();
        }

        if (value > 0) {
          position.xMin += checkRect.width;
          value = EditorGUI.LongField(position, value - 1);
          // Negative entries are clamped to 0 before the offset is added back: typing -3 stores 1,
          // and typing 4 stores 5.
          value = Math.Max(0, value) + 1;

          if (EditorGUI.EndChangeCheck()) {
            propIndex.longValue = value;
            propIndex.serializedObject.ApplyModifiedProperties();
          }
        }
      }
    }
  }
}
