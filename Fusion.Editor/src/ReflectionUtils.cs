namespace Fusion {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Reflection;

  /// <summary>
  /// Reflection lookups that throw when a member is missing, getters by name and type lookups.
  /// </summary>
  public static class ReflectionUtils {

    public static PropertyInfo GetPropertyOrThrow(Type type, string propertyName, BindingFlags flags) {
      return type.GetProperty(propertyName, flags) ?? throw new ArgumentOutOfRangeException(nameof(propertyName), $"Property not found: {type}.{propertyName}");
    }

    public static PropertyInfo GetPropertyOrThrow<T>(Type type, string propertyName, BindingFlags flags) {
      var property = GetPropertyOrThrow(type, propertyName, flags);
      if (property.PropertyType != typeof(T)) {
        throw new InvalidOperationException($"Property {type}.{propertyName} is {property.PropertyType}, not {typeof(T)}");
      }
      return property;
    }

    public static FieldInfo GetFieldOrThrow(Type type, string fieldName, BindingFlags flags) {
      return type.GetField(fieldName, flags) ?? throw new ArgumentOutOfRangeException(nameof(fieldName), $"Field not found: {type}.{fieldName}");
    }

    /// <summary>
    /// A getter of a field or property by name; a static member ignores the object it is given.
    /// </summary>
    public static Func<object, object> CreateGetter(Type type, string memberName, BindingFlags flags) {
      for (var t = type; t != null; t = t.BaseType) {
        var field = t.GetField(memberName, flags | BindingFlags.DeclaredOnly);
        if (field != null) {
          return obj => field.GetValue(field.IsStatic ? null : obj);
        }
        var property = t.GetProperty(memberName, flags | BindingFlags.DeclaredOnly);
        if (property != null && property.GetMethod != null) {
          return obj => property.GetValue(property.GetMethod.IsStatic ? null : obj);
        }
      }
      throw new ArgumentOutOfRangeException(nameof(memberName), $"Member not found: {type}.{memberName}");
    }

    public static Func<object, T> CreateGetter<T>(Type type, string memberName, BindingFlags flags) {
      var getter = CreateGetter(type, memberName, flags);
      return obj => (T)getter(obj);
    }

    /// <summary>
    /// The element type of an array or list, else the type itself (what Unity draws per element).
    /// </summary>
    public static Type GetUnityLeafType(this Type type) {
      if (type.IsArray) {
        return type.GetElementType();
      }
      if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
        return type.GetGenericArguments()[0];
      }
      return type;
    }

    public static Type FindTypeByFullName(string fullName) {
      return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName, false)).FirstOrDefault(t => t != null);
    }
  }
}
