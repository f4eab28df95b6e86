/*
 * Holds shared condition logic for drawers that act when a member of the inspected object compares
 * a given way to the attribute's constant. CheckDraw first looks for a serialized property with
 * the condition member's name and reads its value according to its property type. Otherwise
 * CheckGetter builds a reflection getter on the target type, caches it statically, and evaluates
 * it on every selected object. Values are reduced to long or double and compared by the
 * CheckCondition overloads. A missing getter or unsupported property type yields true, while
 * results that differ among selected objects yield false.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Fusion.Editor;
using UnityEditor;
using UnityEngine;

namespace Fusion.Editor {

  abstract class DoIfAttributeDrawer : DecoratingPropertyAttributeDrawer {
    
    /// <summary>
    /// Shared by all drawer instances; a null value marks a member that could not be read, so its
    /// error is logged only once.
    /// </summary>
    private static Dictionary<(Type SerializedType, string MemberName), Func<object, object>> _cachedGetters =
      new Dictionary<(Type SerializedType, string MemberName), Func<object, object>>();

    internal static bool CheckDraw(DoIfAttributeBase doIf, SerializedObject serializedObject) {
      // The condition member is looked up from the root of the serialized object.
      if (serializedObject.FindProperty(doIf.ConditionMember) is {} compareProperty) {
        return CheckProperty(doIf, compareProperty);
      }

      return CheckGetter(doIf, serializedObject, 0, string.Empty) == true;
    }
    
    internal static bool CheckDraw(DoIfAttributeBase doIf, SerializedProperty property) {
      // A non-negative depth looks for the condition member next to the property, relative to its
      // parent; a negative depth looks beneath the property itself.
      var compareProperty = property.depth >= 0
        ? property.FindPropertyRelativeToParent(doIf.ConditionMember)
        : property.FindPropertyRelative(doIf.ConditionMember);

      if (compareProperty != null) {
        return CheckProperty(doIf, compareProperty);
      }
      
      // A null result, meaning the selected objects disagree, fails the "== true" check and counts
      // as false.
      return CheckGetter(doIf, property.serializedObject, property.depth, property.propertyPath) == true;
    }

    private static bool CheckProperty(DoIfAttributeBase doIf, SerializedProperty compareProperty) {
      switch (compareProperty.propertyType) {
        case SerializedPropertyType.Generic:
          // Arrays compare by element count, so Greater with a constant of 0 holds only for
          // non-empty arrays; other generic types fall through to the error.
          if (compareProperty.isArray) {
            return CheckCondition(doIf, (long)compareProperty.arraySize);
          }
          break;
        case SerializedPropertyType.Integer:
        case SerializedPropertyType.Boolean:
        case SerializedPropertyType.Enum:
        case SerializedPropertyType.Character:
          // Booleans read as 0 or 1 through longValue.
          return CheckCondition(doIf, compareProperty.longValue);
        case SerializedPropertyType.Float:
          return CheckCondition(doIf, compareProperty.doubleValue);
        case SerializedPropertyType.ObjectReference:
          return CheckCondition(doIf, SerializedPropertyUtilities.GetObjectReferenceValueAsLong(compareProperty));
      }
      
      // Unsupported types log and return true, so the decorated behavior acts as if the condition
      // held.
      FusionEditorLog.ErrorInspector($"Can't check condition for {compareProperty.propertyPath}: unsupported property type {compareProperty.propertyType}");
      return true;    
    }

    private static bool? CheckGetter(DoIfAttributeBase doIf, SerializedObject serializedObject, int depth, string referencePath) {
      var targetType = serializedObject.targetObject.GetType();
      if (!_cachedGetters.TryGetValue((targetType, doIf.ConditionMember), out var getter)) {
        // Getters only works at root level
        if (depth != 0) {
          if (doIf.ErrorOnConditionMemberNotFound) {
            FusionEditorLog.ErrorInspector($"Can't check condition for {referencePath}: non-SerializedProperty checks only work for top-level properties (depth:{depth}, conditionMember:{doIf.ConditionMember})");
          }
        } else {
          try {
            getter = ReflectionUtils.CreateGetter(targetType, doIf.ConditionMember,
              BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance);
          } catch (Exception e) {
            if (doIf.ErrorOnConditionMemberNotFound) {
              FusionEditorLog.ErrorInspector($"Can't check condition for {referencePath}: unable to create getter for {doIf.ConditionMember} with exception {e}");
            }
          }
        }

        _cachedGetters.Add((targetType, doIf.ConditionMember), getter);
      }
      
      // No getter available
      if (getter == null) {
        // Without a getter the condition counts as met.
        return true;
      }

      // Getter available, apply to all target objects
      bool? accumulated = default;
      foreach (var target in serializedObject.targetObjects) {
        var check = CheckCondition(doIf, getter(target));
        if (accumulated.HasValue && accumulated.Value != check) {
          return null;
        }

        accumulated = check;
      }

      return accumulated;
    }

    public static bool CheckCondition(DoIfAttributeBase attribute, double value) {
      
      // The kind of the attribute's constant decides which overload may be used; the wrong one
      // throws.
      if (!attribute._isDouble) {
        throw new InvalidOperationException();
      }

      double target = attribute._doubleValue;

      switch (attribute.Compare) {
        case CompareOperator.Equal: return value == target;
        case CompareOperator.NotEqual: return value != target;
        case CompareOperator.Less: return value < target;
        case CompareOperator.LessOrEqual: return value <= target;
        case CompareOperator.GreaterOrEqual: return value >= target;
        case CompareOperator.Greater: return value > target;
        case CompareOperator.NonZero: return value != 0D;
        case CompareOperator.Zero: return value == 0D;
        // Bit masks only apply to integer constants.
        case CompareOperator.MaskAny: throw new NotSupportedException();
        default: throw new ArgumentOutOfRangeException();
      }
    }

    public static bool CheckCondition(DoIfAttributeBase attribute, long value) {
      
      if (attribute._isDouble) {
        throw new InvalidOperationException();
      }

      long target = attribute._longValue;

      switch (attribute.Compare) {
        case CompareOperator.Equal: return value == target;
        case CompareOperator.NotEqual: return value != target;
        case CompareOperator.Less: return value < target;
        case CompareOperator.LessOrEqual: return value <= target;
        case CompareOperator.GreaterOrEqual: return value >= target;
        case CompareOperator.Greater: return value > target;
        case CompareOperator.NonZero: return value != 0L;
        case CompareOperator.Zero: return value == 0L;
        // Example: value 0b0110 with constant 0b0100 gives true, while 0b0011 gives false.
        case CompareOperator.MaskAny: return (value & target) != 0L;
        default: throw new ArgumentOutOfRangeException();
      }
    }
    
    public static bool CheckCondition(DoIfAttributeBase attribute, object value) {
      if (attribute._isDouble) {
        double doubleValue = 0;
        // Null and destroyed Unity objects count as 0; value types convert numerically, so true
        // becomes 1.
        if (value != null && (!(value is UnityEngine.Object unityObj) || (bool)unityObj)) {
          if (value.GetType().IsValueType) {
            doubleValue = Convert.ToDouble(value);
          }
          else {
            // All non-null object references are treated as 1D
            doubleValue = 1;
          }
        }

        return CheckCondition(attribute, doubleValue);
      } else {
        long longValue = 0;
        // Same reduction as above, producing a long for the integer comparisons.
        if (value != null && (!(value is UnityEngine.Object unityObj) || (bool)unityObj)) {
          if (value.GetType().IsValueType) {
            longValue = Convert.ToInt64(value);
          }
          else {
            // All non-null object references are treated as 1L
            longValue = 1;
          }
        }

        return CheckCondition(attribute, longValue);
      }
    }
  }
}
