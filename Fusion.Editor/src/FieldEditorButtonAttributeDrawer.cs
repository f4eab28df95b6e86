/*
 * Draws the decorated property and adds a one-line button below it that calls a method named by
 * the attribute on the inspected object's type. GetPropertyHeightInternal reserves that extra line
 * plus spacing, and OnGUIInternal takes it back off the bottom for the button. Static methods run
 * once and instance methods run on each selected object. With several objects selected the button
 * is disabled unless AllowMultipleTargets is set. After a successful call the serialized object is
 * updated, then applied.
 */
using System;
using System.Reflection;
using UnityEditor;
using UnityEngine;

namespace Fusion.Editor {
  [CustomPropertyDrawer(typeof(FieldEditorButtonAttribute))]
  class FieldEditorButtonAttributeDrawer : DecoratingPropertyAttributeDrawer {

    protected override void OnGUIInternal(Rect position, SerializedProperty property, GUIContent label) {
      var propertyRect = position;
      // The property keeps the full height minus the button line and spacing reserved in
      // GetPropertyHeightInternal.
      propertyRect.height -= EditorGUIUtility.singleLineHeight + EditorGUIUtility.standardVerticalSpacing;
      base.OnGUIInternal(propertyRect, property, label);
      
      var buttonPosition = position;
      buttonPosition.yMin = position.yMax - EditorGUIUtility.singleLineHeight;
      
      var attribute = (FieldEditorButtonAttribute)this.attribute;
      var targetObjects = property.serializedObject.targetObjects;
      var targetObjectType = property.serializedObject.targetObject.GetType();

      if (DrawButton(buttonPosition, attribute, targetObjectType, targetObjects)) {
        // Update pulls in changes the invoked method made to the targets.
        property.serializedObject.Update();
        property.serializedObject.ApplyModifiedProperties();
      }
    }

    private static bool DrawButton(Rect buttonPosition, FieldEditorButtonAttribute attribute, Type targetObjectType, UnityEngine.Object[] targetObjects) {
      using var disable = new EditorGUI.DisabledGroupScope(!attribute.AllowMultipleTargets && targetObjects.Length > 1);
      if (GUI.Button(buttonPosition, attribute.Label, EditorStyles.miniButton)) {
        // The method is looked up on the first target's type and invoked with no arguments.
        var method = targetObjectType.GetMethod(attribute.TargetMethod, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
        if (method == null) {
          FusionEditorLog.ErrorInspector($"Unable to find method {attribute.TargetMethod} on type {targetObjectType}");
          // A missing method logs and returns false, so no refresh happens.
          return false;
        }

        if (method.IsStatic) {
          method.Invoke(null, null);
        } else {
          foreach (var targetObject in targetObjects) {
            method.Invoke(targetObject, null);
          }
        }

        return true;
      }

      return false;
    }
    
    protected override float GetPropertyHeightInternal(SerializedProperty property, GUIContent label) {
      return base.GetPropertyHeightInternal(property, label) + EditorGUIUtility.standardVerticalSpacing + EditorGUIUtility.singleLineHeight;
    }
  }
}
