namespace Fusion.Editor {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using UnityEditor;

  /// <summary>
  /// Finding, comparing and updating serialized properties.
  /// </summary>
  public static class SerializedPropertyUtilities {

    public static SerializedProperty FindPropertyOrThrow(this SerializedObject so, string propertyPath) {
      return so.FindProperty(propertyPath) ?? throw new ArgumentOutOfRangeException(nameof(propertyPath), $"Property not found: {propertyPath} on {so.targetObject.GetType()}");
    }

    public static SerializedProperty FindPropertyRelativeOrThrow(this SerializedProperty sp, string relativePropertyPath) {
      return sp.FindPropertyRelative(relativePropertyPath) ?? throw new ArgumentOutOfRangeException(nameof(relativePropertyPath), $"Property not found: {relativePropertyPath} under {sp.propertyPath}");
    }

    /// <summary>
    /// The property with the given name beside this one, under the same parent; null when there is none.
    /// </summary>
    public static SerializedProperty FindPropertyRelativeToParent(this SerializedProperty property, string relativePath) {
      var path = property.propertyPath;
      var dot = path.LastIndexOf('.');
      if (path.EndsWith("]") && path.Contains(".Array.data[")) {
        dot = path.LastIndexOf(".Array.data[", StringComparison.Ordinal);
        dot = path.LastIndexOf('.', dot - 1);
      }
      var siblingPath = dot < 0 ? relativePath : path.Substring(0, dot) + "." + relativePath;
      return property.serializedObject.FindProperty(siblingPath);
    }

    public static bool IsArrayElement(this SerializedProperty sp) => sp.propertyPath.EndsWith("]");

    /// <summary>
    /// A reference as a number: 0 when none, else its instance id.
    /// </summary>
    public static long GetObjectReferenceValueAsLong(SerializedProperty sp) {
      var obj = sp.objectReferenceValue;
      return obj ? obj.GetInstanceID() : 0;
    }

    /// <summary>
    /// Hands the int words of a fixed buffer to <paramref name="write"/>; with <paramref name="allowSwap"/>,
    /// takes new words from <paramref name="read"/> instead and stores them when they differ (or
    /// always, with <paramref name="ignoreValue"/>). True when words were stored.
    /// </summary>
    public static bool UpdateFixedBuffer(this SerializedProperty sp, Action<int[], int> read, Action<int[], int> write, bool allowSwap, bool ignoreValue) {
      int count = sp.fixedBufferSize;
      var values = new int[count];
      for (int i = 0; i < count; ++i) {
        values[i] = sp.GetFixedBufferElementAtIndex(i).intValue;
      }

      if (!allowSwap) {
        write(values, count);
        return false;
      }

      var updated = new int[count];
      read(updated, count);
      if (!ignoreValue && updated.SequenceEqual(values)) {
        return false;
      }

      for (int i = 0; i < count; ++i) {
        sp.GetFixedBufferElementAtIndex(i).intValue = updated[i];
      }
      return true;
    }

    /// <summary>
    /// Compares properties by their values (the keys of a dictionary, for example).
    /// </summary>
    public class SerializedPropertyEqualityComparer : IEqualityComparer<SerializedProperty> {
      public bool Equals(SerializedProperty x, SerializedProperty y) => SerializedProperty.DataEquals(x, y);

      public int GetHashCode(SerializedProperty p) => p.propertyType switch {
        SerializedPropertyType.String => p.stringValue.GetHashCode(),
        SerializedPropertyType.Integer or SerializedPropertyType.Enum => p.longValue.GetHashCode(),
        SerializedPropertyType.Float => p.doubleValue.GetHashCode(),
        SerializedPropertyType.Boolean => p.boolValue.GetHashCode(),
        _ => 0,
      };
    }
  }
}
