/*
 * Draws FusionEditorHubWidgetType fields as a popup of widget type names and stores the chosen
 * name in the field's Value string. The name list is built once on editor load from the
 * FusionEditorHubWidgetTypeEnum names followed by the extra names added in RegisterTypesUser.
 */
using UnityEditor;
using System;
using System.Collections.Generic;
using Fusion;
using System.Linq;

namespace Fusion.Editor {
  [CustomPropertyDrawer(typeof(FusionEditorHubWidgetType), true)]
  class FusionEditorHubWidgetTypeDrawer : PropertyDrawer {
    static string[] _typeNames;
    
    static void RegisterTypesUser(List<string> types) {
      types.Add("ClearFusionPlayerPrefs");
      types.Add("SwitchHubMode");
      types.Add("FusionStatisticsHubWidget");
      types.Add("EditorHubWidget");
    }

    [InitializeOnLoadMethod]
    static void InitializedPackageImportCallbacks() {
      var types = Enum.GetNames(typeof(FusionEditorHubWidgetTypeEnum)).ToList();
      RegisterTypesUser(types);
      _typeNames = types.ToArray();
    }


    public override void OnGUI(UnityEngine.Rect position, SerializedProperty property, UnityEngine.GUIContent label) {
      using (new FusionEditorGUI.PropertyScope(position, label, property)) {
        EditorGUI.BeginChangeCheck();

        var prop         = property.FindPropertyRelativeOrThrow(nameof(FusionEditorHubWidgetType.Value));
        var currentIndex = Array.IndexOf(_typeNames, prop.stringValue);

        position = EditorGUI.PrefixLabel(position, label);
        // A stored name missing from the list gives index -1, which Math.Max turns into 0, so
        // drawing the field rewrites it to the first name.
        var index = Math.Max(0, EditorGUI.Popup(position, currentIndex, _typeNames));
        if (index != currentIndex) {
          prop.stringValue = _typeNames[index];
        }

        if (EditorGUI.EndChangeCheck()) {
          property.serializedObject.ApplyModifiedProperties();
        }
      }
    }
  }
}
