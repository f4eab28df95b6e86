namespace Fusion.Editor {
  using System;
  using System.Linq;
  using System.Reflection;
  using UnityEditor;
  using UnityEngine;

  /// <summary>
  /// Draws an integer or enum property as an enum type, and holds the type's values as masks.
  /// A plain field: the first draw sets it up.
  /// </summary>
  struct EnumDrawer {
    public Type EnumType;
    public bool IsFlags;
    public Mask256 BitMask;
    public Mask256[] Values;
    public string[] Names;
    public FieldInfo[] Fields;

    public void EnsureInitialized(Type enumType, bool includeFields) {
      if (EnumType == enumType && (!includeFields || Fields != null)) {
        return;
      }

      EnumType = enumType;
      IsFlags = enumType.IsDefined(typeof(FlagsAttribute), false);
      Names = Enum.GetNames(enumType);
      Values = Names.Select(n => new Mask256(Convert.ToInt64(Enum.Parse(enumType, n)))).ToArray();
      BitMask = Values.Aggregate(default(Mask256), (acc, v) => acc | v);
      Fields = includeFields ? Names.Select(n => enumType.GetField(n, BindingFlags.Public | BindingFlags.Static)).ToArray() : null;
    }

    public void Draw(Rect position, SerializedProperty property, Type enumType, bool isEnum) {
      EnsureInitialized(enumType, false);

      if (property.isFixedBuffer) {
        // A mask wider than 64 bits: the names of the set values.
        var mask = new Mask256(property.GetFixedBufferElementAtIndex(0).longValue);
        var values = Values;
        EditorGUI.LabelField(position, string.Join(", ", Names.Where((n, i) => !values[i].IsNothing() && Equals(mask & values[i], values[i]))));
        return;
      }

      var current = (Enum)Enum.ToObject(enumType, property.longValue);
      EditorGUI.BeginChangeCheck();
      var result = IsFlags ? EditorGUI.EnumFlagsField(position, current) : EditorGUI.EnumPopup(position, current);
      if (EditorGUI.EndChangeCheck()) {
        property.longValue = Convert.ToInt64(result);
        property.serializedObject.ApplyModifiedProperties();
      }
    }
  }
}
