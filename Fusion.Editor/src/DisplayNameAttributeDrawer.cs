/*
 * Replaces a property's label text with the attribute's Name, keeping the original icon and
 * tooltip, then leaves drawing to the decorating base. A null Name, a label with neither text nor
 * image, and array elements pass through unchanged.
 */
using Fusion.Editor;
using UnityEditor;
using UnityEngine;

namespace Fusion.Editor {
  [CustomPropertyDrawer(typeof(DisplayNameAttribute))]
  class DisplayNameAttributeDrawer : DecoratingPropertyAttributeDrawer {

    /// <summary>
    /// Reused on every call and overwritten field by field instead of allocating a new label.
    /// </summary>
    private GUIContent _label = new GUIContent();

    protected override void OnGUIInternal(Rect position, SerializedProperty property, GUIContent label) {
      if (((DisplayNameAttribute)attribute).Name == null) {
        base.OnGUIInternal(position, property, label);
        return;
      }
      
      // Note: This can be false for sub-things like foldout properties, we want to leave those as-is.
      if ((label.text == string.Empty && label.image == null) || SerializedPropertyUtilities.IsArrayElement(property)) {
        base.OnGUIInternal(position, property, label);
        return;
      }

      _label.text = ((DisplayNameAttribute)attribute).Name;
      _label.image = label.image;
      _label.tooltip = label.tooltip;
      
      base.OnGUIInternal(position, property, _label);
    }
  }
}
