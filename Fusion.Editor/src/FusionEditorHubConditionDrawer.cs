/*
 * Shows a string-backed hub condition as a dropdown of fixed names, so only listed names can be
 * stored. The name list is built once when the editor loads: the enum's names first, then two
 * extra names. Each draw finds the stored string in that list, shows the popup, writes back the
 * chosen name and applies it to the serialized object.
 */
namespace Fusion.Editor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEditor;
    using UnityEngine;

    [CustomPropertyDrawer(typeof(FusionEditorHubCondition), true)]
    internal class FusionEditorHubConditionDrawer : PropertyDrawer
    {
        /// <summary>
        /// Stays null until InitializedPackageImportCallbacks runs, and always holds at least the
        /// two names added in RegisterTypesUser.
        /// </summary>
        private static string[] _typeNames = null;
        
        private static void RegisterTypesUser(List<string> types)
        {
            types.Add("AppIdCreated");
            types.Add("SdkInstalled");
        }

        /// <summary>
        /// Runs when the editor loads scripts, which fills _typeNames before OnGUI indexes into it.
        /// </summary>
        [InitializeOnLoadMethod]
        private static void InitializedPackageImportCallbacks()
        {
            var list = Enum.GetNames(typeof(FusionEditorHubConditionEnum)).ToList();
            RegisterTypesUser(list);
            _typeNames = list.ToArray();
        }

        public override void OnGUI
        (
            Rect position, 
            SerializedProperty property,
            GUIContent label
        ) {
            using var _ = new FusionEditorGUI.PropertyScope(position, label, property);

            EditorGUI.BeginChangeCheck();

            var valueProp = property.FindPropertyRelativeOrThrow(nameof(FusionEditorHubCondition.Value));
            
            // Utilizing a dropdown instead of the string directly to use a static list and avoid typos
            var currentPropertyIndex = Array.IndexOf(_typeNames, valueProp.stringValue);
            position = EditorGUI.PrefixLabel(position, label);
            // Math.Max maps "nothing selected" (-1) to 0. A stored value that is not in the list
            // gives -1 from IndexOf, so it is replaced by the first name on the next draw.
            var newPropertyIndex = Math.Max(0, EditorGUI.Popup(position, currentPropertyIndex, _typeNames));
            if (newPropertyIndex != currentPropertyIndex)
            {
                valueProp.stringValue = _typeNames[newPropertyIndex];
            }

            // Writes back only when this draw changed something.
            if (EditorGUI.EndChangeCheck()) {
                property.serializedObject.ApplyModifiedProperties();
            }
        }
    }
}
