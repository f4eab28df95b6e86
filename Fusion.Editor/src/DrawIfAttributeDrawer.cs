/*
 * Hides or disables a property according to its DoIf condition. In ReadOnly mode the property is
 * always drawn but greyed out when the condition fails; otherwise a failing property is not drawn
 * and takes up no height.
 */
using Fusion.Editor;using UnityEditor;
using UnityEngine;

namespace Fusion.Editor {
  [CustomPropertyDrawer(typeof(DrawIfAttribute))]
  class DrawIfAttributeDrawer : DoIfAttributeDrawer {
    public DrawIfAttribute Attribute => (DrawIfAttribute)attribute;

    protected override float GetPropertyHeightInternal(SerializedProperty property, GUIContent label) {
      if (Attribute.Mode != DrawIfMode.ReadOnly && !CheckDraw(Attribute, property)) {
        // The negative spacing cancels the gap the inspector adds between properties, so a hidden
        // field leaves no empty row.
        return -EditorGUIUtility.standardVerticalSpacing;
      }

      return base.GetPropertyHeightInternal(property, label);
    }

    protected override void OnGUIInternal(Rect position, SerializedProperty property, GUIContent label) {
      var drawProperty = CheckDraw(Attribute, property);

      bool disable = Attribute.Mode == DrawIfMode.ReadOnly;

      if (!disable && !drawProperty) {
        return;
      }

      // Disabled only when the condition fails, which outside ReadOnly mode cannot happen here.
      using var group = new EditorGUI.DisabledGroupScope(!drawProperty);
      base.OnGUIInternal(position, property, label);
    }
  }
}
