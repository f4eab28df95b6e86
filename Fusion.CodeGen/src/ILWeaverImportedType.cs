/*
 * Pairs an imported Cecil type with its CLR type for member lookups. Each lookup scans
 * BaseDefinitions if set, or else the resolved type's hierarchy, and takes the first member with a
 * matching name. The found member is imported into Assembly's main module. The throwing variants
 * raise ILWeaverException with ClrType in the message.
 */
namespace Fusion.CodeGen {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Mono.Cecil;

  public class ILWeaverImportedType {
    public Type ClrType;
    public ILWeaverAssembly Assembly;
    public List<TypeDefinition> BaseDefinitions;
    public TypeReference Reference;

    /// <summary>
    /// A null wrapper converts to a null reference.
    /// </summary>
    public static implicit operator TypeReference(ILWeaverImportedType type) => type?.Reference;

    public FieldReference GetFieldOrThrow(string name) {
      // The first match in hierarchy order wins, so when names repeat the earlier definition's
      // member is the one returned.
      var definitions = BaseDefinitions ?? Reference.Resolve().GetHierarchy().ToList();
      foreach (var definition in definitions) {
        var field = definition.Fields.FirstOrDefault(_ => _.Name == name);
        if (field != null) {
          return Assembly.CecilAssembly.MainModule.ImportReference(field);
        }
      }
      throw new ILWeaverException($"Failed to find field `{name}` on type '{ClrType}'");
    }

    public MethodReference GetGetterOrThrow(string name) {
      var definitions = BaseDefinitions ?? Reference.Resolve().GetHierarchy().ToList();
      foreach (var definition in definitions) {
        var property = definition.Properties.FirstOrDefault(_ => _.Name == name);
        if (property?.GetMethod != null) {
          return Assembly.Import(property.GetMethod);
        }
      }
      throw new ILWeaverException($"Failed to find getter of property `{name}` on type '{ClrType}'");
    }

    public MethodReference GetMethod(string name, int? argsCount = null, int? genericArgsCount = null) {
      if (TryGetMethod(name, out var method, argsCount, genericArgsCount)) {
        return method;
      }
      throw new ILWeaverException($"Failed to find method `{name}` on type '{ClrType}'");
    }

    public bool TryGetMethod(string name, out MethodReference method, int? argsCount = null, int? genericArgsCount = null) {
      var definitions = BaseDefinitions ?? Reference.Resolve().GetHierarchy().ToList();
      foreach (var definition in definitions) {
        // A null count accepts any count. For example, ("Write", 2) skips a one-parameter Write
        // overload.
        var found = definition.Methods.FirstOrDefault(_ => _.Name == name
          && (argsCount == null || _.Parameters.Count == argsCount.Value)
          && (genericArgsCount == null || _.GenericParameters.Count == genericArgsCount.Value));
        if (found != null) {
          method = Assembly.Import(found);
          return true;
        }
      }
      method = null;
      return false;
    }

    public GenericInstanceMethod GetGenericMethod(string name, int? argsCount = null, params TypeReference[] types) {
      // The generic-parameter count must equal the number of types given, so ("Read", 1, intRef)
      // matches Read<T>(x) and yields Read<int>.
      var method = new GenericInstanceMethod(GetMethod(name, argsCount, types.Length));
      foreach (var type in types) {
        method.GenericArguments.Add(type);
      }
      return method;
    }
  }
}
