/*
 * Draws a property as a value of an enum type chosen by the attribute. The type is either given
 * directly by EnumType or read at draw time from a named member of the inspected object through a
 * reflection getter. Getters are cached per target type and member name in this drawer instance. A
 * type that cannot be resolved or is not an enum shows an error instead of the field.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Fusion.Editor;using UnityEditor;
using UnityEngine;

namespace Fusion.Editor {
  [CustomPropertyDrawer(typeof(DisplayAsEnumAttribute))]
  class DisplayAsEnumAttributeDrawer : PropertyDrawerWithErrorHandling {

    /// <summary>
    /// Also holds null for keys whose getter could not be created, so the failure is logged once
    /// and not retried.
    /// </summary>
    private Dictionary<(Type TargetClass, string MemberName), Func<object, Type>> _cachedGetters =
      new Dictionary<(Type TargetClass, string MemberName), Func<object, Type>>();
    
    private EnumDrawer _enumDrawer;

    protected override void OnGUIInternal(Rect position, SerializedProperty property, GUIContent label) {
      var attribute = (DisplayAsEnumAttribute)base.attribute;

      var enumType = attribute.EnumType;
      
      if (enumType == null && !string.IsNullOrEmpty(attribute.EnumTypeMemberName)) {
        var targetType = property.serializedObject.targetObject.GetType();
        if (!_cachedGetters.TryGetValue((targetType, attribute.EnumTypeMemberName), out var getter)) {
          // The getter is called on the target object itself, so only depth-0 properties can use a
          // member-based type; nested ones cache null.
          if (property.depth != 0) {
            FusionEditorLog.ErrorInspector($"Can't get enum type for {property.propertyPath}: non-SerializedProperty checks only work for top-level properties");
          } else {
            try {
              getter = ReflectionUtils.CreateGetter<Type>(
                targetType, attribute.EnumTypeMemberName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance);
            } catch (Exception e) {
              FusionEditorLog.ErrorInspector($"Can't get enum type for {property.propertyPath}: unable to create getter for {attribute.EnumTypeMemberName} with exception {e}");
            }
          }
          
          _cachedGetters.Add((targetType, attribute.EnumTypeMemberName), getter);
        }
        
        // Reads the type from serializedObject.targetObject, the first of the selected objects
        // when several are edited.
        enumType = getter?.Invoke(property.serializedObject.targetObject);
      }
      
      using (new FusionEditorGUI.PropertyScopeWithPrefixLabel(position, label, property, out position)) {

        // Null covers no configured type, a failed getter, and a member that returned null.
        if (enumType == null) {
          SetError($"Unable to get enum type for {property.propertyPath}");

        } else if (!enumType.IsEnum) {
          SetError($"Type {enumType} is not an enum type");

        } else {
          ClearError();

          _enumDrawer.Draw(position, property, enumType, true);
        }
      }
    }
  }
}
