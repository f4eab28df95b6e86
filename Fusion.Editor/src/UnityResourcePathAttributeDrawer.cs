/*
 * Edits a Resources path as a text field with a 40 px Ping button. On every draw it loads the path
 * with the attribute's resource type. It shows an error if nothing loads and shows the asset's
 * project path as info when something does. An empty path clears the message. The Ping button
 * pings whatever was loaded, or null.
 */
namespace Fusion.Editor {
  using System;
  using UnityEditor;
  using UnityEngine;

  [CustomPropertyDrawer(typeof(UnityResourcePathAttribute))]
  class UnityResourcePathAttributeDrawer : PropertyDrawerWithErrorHandling {
    protected override void OnGUIInternal(Rect position, SerializedProperty property, GUIContent label) {
      var attr = (UnityResourcePathAttribute) attribute;

      using var prefixScope = new FusionEditorGUI.PropertyScopeWithPrefixLabel(position, label, property, out position);

      position.width -= 40;
      EditorGUI.PropertyField(position, property, GUIContent.none, false);

      UnityEngine.Object obj = null;
      var resourcePath = property.stringValue;
      if (string.IsNullOrEmpty(resourcePath)) {
        ClearError();
      } else {
        // This load runs on every repaint of the inspector.
        obj = Resources.Load(resourcePath, attr.ResourceType);
        if (obj == null) {
          SetError($"Resource of type {attr.ResourceType} not found at {resourcePath}");
        } else {
          SetInfo(AssetDatabase.GetAssetPath(obj));
        }
      }

      using var enabledScope = new FusionEditorGUI.EnabledScope(obj);

      position.x += position.width;
      position.width = 40;

      if (GUI.Button(position, "Ping")) {
        EditorGUIUtility.PingObject(obj);
      }
    }
  }
}
