/*
 * Extension methods that the weaver uses on Mono.Cecil objects. They classify types (primitive
 * sizes, Unity vector types, the network collection generics) and compare types through
 * DeclarationEquals and MatchesGenericParameters. They attach custom attributes built from
 * imported reflection constructors, and check members against shape rules by throwing
 * ILWeaverException. Finally, they match IL instruction patterns. The class has no fields, so
 * every method depends only on its arguments. Most validators return their input so that checks
 * can be chained.
 */
namespace Fusion.CodeGen {
  using System;
  using Mono.Cecil;
  using Mono.Cecil.Cil;
  using System.Collections.Generic;
  using System.Linq;
  using System.Runtime.CompilerServices;
  using UnityEngine;
  using MethodAttributes = Mono.Cecil.MethodAttributes;

  public static class ILWeaverExtensions {
    /// <summary>
    /// Returns true if <paramref name="type"/> is a primitive integral value. (Does not include BigInteger).
    /// </summary>
    public static bool IsIntegral(this TypeReference type) {
      // Char counts as integral here, while Boolean, Single and Double do not. For example,
      // MetadataType.Boolean falls through to the default and gives false.
      switch (type.MetadataType) {
        case MetadataType.Char:
        case MetadataType.Byte:
        case MetadataType.SByte:
        case MetadataType.Int16:
        case MetadataType.UInt16:
        case MetadataType.Int32:
        case MetadataType.UInt32:
        case MetadataType.Int64:
        case MetadataType.UInt64:
          return true;
        default:
          return false;
      };
    }

    /// <summary>
    /// Size in bytes of a primitive. Types not listed, including IntPtr, return -1.
    /// </summary>
    public static int GetPrimitiveSize(this TypeReference type) {
      // Boolean is given a size of 1 even though IsIntegral rejects it. For example, UInt16 gives
      // 2, and Single and Int32 both give 4.
      switch (type.MetadataType) {
        case MetadataType.Boolean:
        case MetadataType.SByte:
        case MetadataType.Byte:
          return 1;
        case MetadataType.Char:
        case MetadataType.Int16:
        case MetadataType.UInt16:
          return 2;
        case MetadataType.Int32:
        case MetadataType.UInt32:
        case MetadataType.Single:
          return 4;
        case MetadataType.Int64:
        case MetadataType.UInt64:
        case MetadataType.Double:
          return 8;
        default:
          return -1; // unknown
      };
    }

    /// <summary>
    /// Covers the same twelve MetadataType values as GetPrimitiveSize, so this returns null exactly
    /// when that method returns -1.
    /// </summary>
    public static System.Type GetPrimitiveType(this TypeReference type) {
      switch (type.MetadataType) {
        case MetadataType.Boolean: return typeof(bool);
        case MetadataType.Char: return typeof(char);
        case MetadataType.Byte: return typeof(byte);
        case MetadataType.SByte: return typeof(sbyte);
        case MetadataType.Int16: return typeof(Int16);
        case MetadataType.UInt16: return typeof(UInt16);
        case MetadataType.Int32: return typeof(int);
        case MetadataType.UInt32: return typeof(uint);
        case MetadataType.Int64: return typeof(Int64);
        case MetadataType.UInt64: return typeof(UInt64);
        case MetadataType.Single: return typeof(Single);
        case MetadataType.Double: return typeof(Double);
        default:
          return null; // unknown
      };
    }

    /// <summary>
    /// Returns true if <paramref name="type"/> is a <see cref="System.String"/>.
    /// </summary>
    public static bool IsString(this TypeReference type) => type.MetadataType == MetadataType.String;

    /// <summary>
    /// Returns true if <paramref name="type"/> is <see cref="System.Single"/>.
    /// </summary>
    public static bool IsFloat(this TypeReference type) => type.MetadataType == MetadataType.Single;

    /// <summary>
    /// Returns true if <paramref name="type"/> is <see cref="System.Boolean"/>.
    /// </summary>
    public static bool IsBool(this TypeReference type) => type.MetadataType == MetadataType.Boolean;

    /// <summary>
    /// The MetadataType test runs before Is&lt;T&gt;, so reference types, primitives and generic
    /// instances are rejected before any declaration comparison.
    /// </summary>
    public static bool IsVector2(this TypeReference type) => type.MetadataType == MetadataType.ValueType && type.Is<Vector2>();
    public static bool IsVector3(this TypeReference type) => type.MetadataType == MetadataType.ValueType && type.Is<Vector3>();
    public static bool IsVector4(this TypeReference type) => type.MetadataType == MetadataType.ValueType && type.Is<Vector4>();
    public static bool IsQuaternion(this TypeReference type) => type.MetadataType == MetadataType.ValueType && type.Is<Quaternion>();

    /// <summary>
    /// Returns true if <paramref name="type"/> is <see cref="System.Void"/>.
    /// </summary>
    public static bool IsVoid(this TypeReference type) => type.MetadataType == MetadataType.Void;

    /// <summary>
    /// Replaces the element type with its resolved definition while keeping the generic arguments.
    /// A non-generic type is simply resolved.
    /// </summary>
    public static TypeReference GetElementTypeWithGenerics(this TypeReference type) {
      // The new instance is built over the resolved definition, and the original arguments are
      // added in the same order. The arguments themselves are not resolved.
      if (type is GenericInstanceType) {
        var elementType = new GenericInstanceType(type.Resolve());
        foreach (var arg in ((GenericInstanceType)type).GenericArguments) {
          elementType.GenericArguments.Add(arg);
        }
        return elementType;
      }
      return type.Resolve();
    }

    /// <summary>
    /// Walks base types recursively and compares each by declaration. The type itself is not
    /// tested, and the walk stops at the first base type that cannot be resolved.
    /// </summary>
    public static bool IsSubclassOf<T>(this TypeReference type) => type.Resolve().BaseType.TryResolve() is TypeDefinition bt && (bt.IsSame<T>() || bt.IsSubclassOf<T>());
    /// <summary>
    /// The out values are discarded, so this is true for any of the six types the three helpers
    /// accept: the writable and read-only forms of each collection.
    /// </summary>
    public static bool IsNetworkCollection(this TypeReference type) =>
      IsNetworkArray(type, out _) || IsNetworkList(type, out _) || IsNetworkDictionary(type, out _, out _);
    

    /// <summary>
    /// The read-only variant is also accepted. elementType is the first generic argument of the
    /// reference.
    /// </summary>
    public static bool IsNetworkList(this TypeReference type, out TypeReference elementType) {
      // The test runs on the resolved definition, but the element type is read from the reference
      // itself, which is cast to GenericInstanceType.
      if (type.Resolve().MatchesGenericParameters(typeof(NetworkLinkedList<>))) {
        elementType = ((GenericInstanceType)type).GenericArguments[0];
        return true;
      }

      if (type.Resolve().MatchesGenericParameters(typeof(NetworkLinkedListReadOnly<>))) {
        elementType = ((GenericInstanceType)type).GenericArguments[0];
        return true;
      }
      elementType = null;
      return false;
    }

    /// <summary>
    /// Uses the same pattern as IsNetworkList: the definition is matched first, then the first
    /// generic argument of the reference is returned as elementType.
    /// </summary>
    public static bool IsNetworkArray(this TypeReference type, out TypeReference elementType) {
      if (type.Resolve().MatchesGenericParameters(typeof(NetworkArray<>))) {
        elementType = ((GenericInstanceType)type).GenericArguments[0];
        return true;
      }

      if (type.Resolve().MatchesGenericParameters(typeof(NetworkArrayReadOnly<>))) {
        elementType = ((GenericInstanceType)type).GenericArguments[0];
        return true;
      }

      elementType = null;
      return false;
    }

    /// <summary>
    /// The key comes from argument 0 and the value from argument 1. For example,
    /// NetworkDictionary&lt;int, float&gt; gives keyType int and valueType float.
    /// </summary>
    public static bool IsNetworkDictionary(this TypeReference type, out TypeReference keyType, out TypeReference valueType) {
      if (type.Resolve().MatchesGenericParameters(typeof(NetworkDictionary<,>))) {
        keyType = ((GenericInstanceType)type).GenericArguments[0];
        valueType = ((GenericInstanceType)type).GenericArguments[1];
        return true;
      }

      if (type.Resolve().MatchesGenericParameters(typeof(NetworkDictionaryReadOnly<,>))) {
        keyType = ((GenericInstanceType)type).GenericArguments[0];
        valueType = ((GenericInstanceType)type).GenericArguments[1];
        return true;
      }

      keyType = null;
      valueType = null;
      return false;
    }
    /// <summary>
    /// Is also matches open generic declarations; IsSame requires declaration equality only.
    /// </summary>
    public static bool Is<T>(this TypeReference type) => type != null && (type.DeclarationEquals(typeof(T)) || type.MatchesGenericParameters(typeof(T)));
    /// <summary>
    /// Unlike Is&lt;T&gt;, there is no null test on type here. Both checks are joined with OR, so
    /// either a declaration match or a generic-parameter match is enough.
    /// </summary>
    public static bool Is(this TypeReference type, System.Type t) => type.DeclarationEquals(t) || type.MatchesGenericParameters(t);
    /// <summary>
    /// Tries MatchesGenericParameters before DeclarationEquals, the reverse of the other overloads,
    /// but the result is still the OR of both.
    /// </summary>
    public static bool Is(this TypeReference type, TypeReference t) => type.MatchesGenericParameters(t) || type.DeclarationEquals(t);
    /// <summary>
    /// The IsSame overloads use declaration equality alone, so they never accept a match made only
    /// through generic parameters.
    /// </summary>
    public static bool IsSame<T>(this TypeReference type) => type.DeclarationEquals(typeof(T));
    public static bool IsSame(this TypeReference type, System.Type t) => type.DeclarationEquals(t);
    public static bool IsSame(this TypeReference type, TypeOrTypeRef t) => type.DeclarationEquals(t);
    public static bool IsSame(this TypeReference type, TypeReference t) => type.DeclarationEquals(t);

    /// <summary>
    /// Searches only the fields declared on this type, not on its base types, and takes the first
    /// field with that exact name.
    /// </summary>
    public static FieldDefinition GetFieldOrThrow(this TypeDefinition type, string fieldName) {
      var field = type.Fields.FirstOrDefault(_ => _.Name == fieldName);

      if (field == null) {
        throw new ILWeaverException($"Failed to find field `{fieldName}` on type '{type}'");
      }

      return field;
    }

    /// <summary>
    /// Walks the inheritance hierarchy, returns TypeDefinitions
    /// </summary>
    public static IEnumerable<TypeDefinition> GetHierarchy(this TypeDefinition type, TypeReference stopAtBaseType = null) {
      // The walk stops at stopAtBaseType by reference comparison, or at the first base type that
      // cannot be resolved. stopAtBaseType itself is not yielded.
      while (type != null && type != stopAtBaseType) {
        yield return type;
        // System.Object has a null BaseType, so it is yielded last and then ends the walk.
        type = type.BaseType != null ? type.BaseType.TryResolve() : null;
      }
    }

    /// <summary>
    /// Returns the result of the collection's Remove, so false means the field was not in its
    /// declaring type's Fields.
    /// </summary>
    public static bool Remove(this FieldDefinition field) => field.DeclaringType.Fields.Remove(field);

    /// <summary>
    /// Matches by name alone, so among overloads the first one declared wins. The result is the
    /// open definition from the resolved type, not bound to this instance. GetCollectionCountOrZero
    /// imports it and passes it through GetCallable to bind it.
    /// </summary>
    public static MethodReference GetGenericInstanceMethodOrThrow(this GenericInstanceType type, string name) {
      var method = type.Resolve().Methods.FirstOrDefault(x => x.Name == name);

      ILWeaverException.DebugThrowIf(method == null, $"Failed to find method {name} on type {type}");

      return method;
    }

    /// <summary>
    /// Rebuilds the method reference with declaringType as its owner so the call binds to that
    /// generic instance. Parameter types are copied as they are, and generic parameters of the
    /// method itself are not carried over.
    /// </summary>
    public static MethodReference GetCallable(this MethodReference methodRef, GenericInstanceType declaringType = null) {

      // If no generic type has been supplied, then just return our methodRef
      if (declaringType == null)
        return methodRef;

      // The return type is reused as it is. A signature that mentions the declaring type's generic
      // parameters therefore binds to declaringType's arguments when the call is emitted.
      var methodRefGeneric = new MethodReference(methodRef.Name, methodRef.ReturnType,
          declaringType) {
        HasThis = methodRef.HasThis,
        ExplicitThis = methodRef.ExplicitThis,
        CallingConvention = methodRef.CallingConvention,
      };


      // This is a grossly common way of attempting to create a generic version of a standard
      // methodRef. Coming in I kept assuming that it would and could not work however hours
      // of testing seem to prove otherwise. It handles type resolution and returns a correctly
      // linked generic methodRef that can handle deep inheritance.
      foreach (ParameterDefinition parameter in methodRef.Parameters) {
        // Only the parameter types are copied. Names, attributes and default values are not
        // copied, because a call site needs only the signature.
        methodRefGeneric.Parameters.Add(new ParameterDefinition(parameter.ParameterType));
      }
      return methodRefGeneric;
    }

    /// <summary>
    /// The new reference keeps the field's name and type. Only the owner is chosen by the
    /// IsGenericInstance test.
    /// </summary>
    public static FieldReference GetLoadable(this FieldDefinition field) {
      // property declaring type is generic instance, operand declaring type is bare type def
      return new FieldReference(field.Name, field.FieldType, field.DeclaringType.IsGenericInstance
        ? ((GenericInstanceType)field.DeclaringType.DeclaringType.ResolveGeneric(field.DeclaringType)).Resolve()
        : field.DeclaringType);
    }

    /// <summary>
    /// Forwards to the System.Type overload with the same assembly.
    /// </summary>
    public static void AddInterface<T>(this TypeDefinition type, ILWeaverAssembly asm) {
      type.AddInterface(typeof(T), asm);
    }
    /// <summary>
    /// Matches by full type name against the imported T, so every attribute of that type is
    /// removed, whatever constructor it used. Returns true when at least one was removed.
    /// </summary>
    public static bool RemoveAttribute<T>(this IMemberDefinition member, ILWeaverAssembly asm) where T : Attribute =>
      member.CustomAttributes.RemoveAll(v => v.AttributeType.FullName == asm.Import<T>().FullName) > 0;

    /// <summary>
    /// The ILWeaverAssembly overloads forward to the module overloads, passing the assembly's main
    /// module.
    /// </summary>
    public static CustomAttribute AddAttribute<T>(this IMemberDefinition member, ILWeaverAssembly asm) where T : Attribute =>
      member.AddAttribute<T>(asm.CecilAssembly.MainModule);
    public static CustomAttribute AddAttribute<T, A0>(this IMemberDefinition member, ILWeaverAssembly asm, A0 arg0) where T : Attribute =>
      member.AddAttribute<T, A0>(asm.CecilAssembly.MainModule, arg0);
    public static CustomAttribute AddAttribute<T, A0, A1>(this IMemberDefinition member, ILWeaverAssembly asm, A0 arg0, A1 arg1) where T : Attribute =>
      member.AddAttribute<T, A0, A1>(asm.CecilAssembly.MainModule, arg0, arg1);
    public static CustomAttribute AddAttribute<T, A0, A1, A2>(this IMemberDefinition member, ILWeaverAssembly asm, A0 arg0, A1 arg1, A2 arg2) where T : Attribute =>
      member.AddAttribute<T, A0, A1, A2>(asm.CecilAssembly.MainModule, arg0, arg1, arg2);
    /// <summary>
    /// module is dereferenced without a check, so the null default would fail here.
    /// </summary>
    public static CustomAttribute AddAttribute<T>(this IMemberDefinition member, ModuleDefinition module = null) where T : Attribute {
      // Looks up the public parameterless constructor of T, so the added attribute carries no
      // constructor arguments.
      var attr = new CustomAttribute(module.ImportReference(typeof(T).GetConstructor(new Type[0])));
      member.CustomAttributes.Add(attr);
      return attr;
    }
    public static CustomAttribute AddAttribute<T, A0>(this IMemberDefinition member, ModuleDefinition module, A0 arg0) where T : Attribute {
      // The constructor is looked up by the static generic argument types. For example,
      // AddAttribute<T, int>(module, 5) requires a T(int) constructor, while passing a short
      // variable infers A0 = short and looks for T(short) instead.
      var attr = new CustomAttribute(module.ImportReference(typeof(T).GetConstructor(new Type[] { typeof(A0) })));
      // Each argument is tagged with the imported type of its generic parameter, in the same order
      // as the constructor's parameters.
      attr.ConstructorArguments.Add(new CustomAttributeArgument(module.ImportReference(typeof(A0)), arg0));
      member.CustomAttributes.Add(attr);
      return attr;
    }
    public static CustomAttribute AddAttribute<T, A0, A1>(this IMemberDefinition member, ModuleDefinition module, A0 arg0, A1 arg1) where T : Attribute {
      var attr = new CustomAttribute(module.ImportReference(typeof(T).GetConstructor(new Type[] { typeof(A0), typeof(A1) })));
      attr.ConstructorArguments.Add(new CustomAttributeArgument(module.ImportReference(typeof(A0)), arg0));
      attr.ConstructorArguments.Add(new CustomAttributeArgument(module.ImportReference(typeof(A1)), arg1));
      member.CustomAttributes.Add(attr);
      return attr;
    }
    public static CustomAttribute AddAttribute<T, A0, A1, A2>(this IMemberDefinition member, ModuleDefinition module, A0 arg0, A1 arg1, A2 arg2) where T : Attribute {
      var attr = new CustomAttribute(module.ImportReference(typeof(T).GetConstructor(new Type[] { typeof(A0), typeof(A1), typeof(A2) })));
      attr.ConstructorArguments.Add(new CustomAttributeArgument(module.ImportReference(typeof(A0)), arg0));
      attr.ConstructorArguments.Add(new CustomAttributeArgument(module.ImportReference(typeof(A1)), arg1));
      attr.ConstructorArguments.Add(new CustomAttributeArgument(module.ImportReference(typeof(A2)), arg2));
      member.CustomAttributes.Add(attr);
      return attr;
    }
    public static CustomAttribute AddAttribute<T, A0, A1, A2, A3>(this IMemberDefinition member, ModuleDefinition module, A0 arg0, A1 arg1, A2 arg2, A3 arg3) where T : Attribute {
      var attr = new CustomAttribute(module.ImportReference(typeof(T).GetConstructor(new Type[] { typeof(A0), typeof(A1), typeof(A2), typeof(A3) })));
      attr.ConstructorArguments.Add(new CustomAttributeArgument(module.ImportReference(typeof(A0)), arg0));
      attr.ConstructorArguments.Add(new CustomAttributeArgument(module.ImportReference(typeof(A1)), arg1));
      attr.ConstructorArguments.Add(new CustomAttributeArgument(module.ImportReference(typeof(A2)), arg2));
      attr.ConstructorArguments.Add(new CustomAttributeArgument(module.ImportReference(typeof(A3)), arg3));
      member.CustomAttributes.Add(attr);
      return attr;
    }
    public static CustomAttribute AddAttribute<T, A0, A1, A2, A3, A4>(this IMemberDefinition member, ModuleDefinition module, A0 arg0, A1 arg1, A2 arg2, A3 arg3, A4 arg4) where T : Attribute {
      var attr = new CustomAttribute(module.ImportReference(typeof(T).GetConstructor(new Type[] { typeof(A0), typeof(A1), typeof(A2), typeof(A3), typeof(A4) })));
      attr.ConstructorArguments.Add(new CustomAttributeArgument(module.ImportReference(typeof(A0)), arg0));
      attr.ConstructorArguments.Add(new CustomAttributeArgument(module.ImportReference(typeof(A1)), arg1));
      attr.ConstructorArguments.Add(new CustomAttributeArgument(module.ImportReference(typeof(A2)), arg2));
      attr.ConstructorArguments.Add(new CustomAttributeArgument(module.ImportReference(typeof(A3)), arg3));
      attr.ConstructorArguments.Add(new CustomAttributeArgument(module.ImportReference(typeof(A4)), arg4));
      member.CustomAttributes.Add(attr);
      return attr;
    }
    /// <summary>
    /// Builds the attribute directly on the main module instead of forwarding. The result is the
    /// same as calling the module overload with asm.CecilAssembly.MainModule.
    /// </summary>
    public static CustomAttribute AddAttribute<T, A0, A1, A2, A3>(this IMemberDefinition member, ILWeaverAssembly asm, A0 arg0, A1 arg1, A2 arg2, A3 arg3) where T : Attribute {
      var module = asm.CecilAssembly.MainModule;
      var attr = new CustomAttribute(module.ImportReference(typeof(T).GetConstructor(new Type[] { typeof(A0), typeof(A1), typeof(A2), typeof(A3) })));
      attr.ConstructorArguments.Add(new CustomAttributeArgument(module.ImportReference(typeof(A0)), arg0));
      attr.ConstructorArguments.Add(new CustomAttributeArgument(module.ImportReference(typeof(A1)), arg1));
      attr.ConstructorArguments.Add(new CustomAttributeArgument(module.ImportReference(typeof(A2)), arg2));
      attr.ConstructorArguments.Add(new CustomAttributeArgument(module.ImportReference(typeof(A3)), arg3));
      member.CustomAttributes.Add(attr);
      return attr;
    }
    public static MethodReference GetConstructor(this System.Type type, ILWeaverAssembly asm, int argCount = 0) => type.GetConstructor(asm.CecilAssembly.MainModule, argCount);

    /// <summary>
    /// First throws if no constructor has argCount parameters. With several matches, the first one
    /// in reflection order is used.
    /// </summary>
    public static MethodReference GetConstructor(this System.Type type, ModuleDefinition module, int argCount = 0) {
      // GetConstructors returns only public instance constructors, so a non-public constructor is
      // never chosen, even when its parameter count matches.
      return module.ImportReference(type.GetConstructors().First(_ => _.GetParameters().Length == argCount));
    }
    public static void AddTo(this MethodDefinition method, TypeDefinition type) => type.Methods.Add(method);
    public static void AddTo(this PropertyDefinition property, TypeDefinition type) => type.Properties.Add(property);
    /// <summary>
    /// Unlike the other AddTo helpers, this one returns the field so the caller can keep using it
    /// in the same expression.
    /// </summary>
    public static FieldDefinition AddTo(this FieldDefinition field, TypeDefinition type) {
      type.Fields.Add(field);
      return field;
    }
    /// <summary>
    /// The index sets the field's position in the declaration order of Fields. Fields already at or
    /// after it move down by one.
    /// </summary>
    public static void InsertTo(this FieldDefinition field, TypeDefinition type, int index) => type.Fields.Insert(index, field);
    /// <summary>
    /// Adds the type to the main module's top-level types. The overload below adds it as a nested
    /// type instead.
    /// </summary>
    public static void AddTo(this TypeDefinition type, AssemblyDefinition assembly) => assembly.MainModule.Types.Add(type);
    public static void AddTo(this TypeDefinition type, TypeDefinition parentType) => parentType.NestedTypes.Add(type);

    /// <summary>
    /// Returns the appended instruction, not the ret, so callers can use it as a branch target.
    /// </summary>
    public static Instruction AppendReturn(this ILProcessor il, Instruction instruction) {
      il.Append(instruction);
      il.Emit(OpCodes.Ret);
      return instruction;
    }
    /// <summary>
    /// Offsets are computed before clearing, as the comment above explains. Exception handlers are
    /// cleared too, because they would otherwise point at removed instructions.
    /// </summary>
    public static void Clear(this ILProcessor il) {
      // It looks like new linker macro caching confuses the old il,  this is a necessary fix.
      // See LinkerMacroProvider.cs in com.unity.cecil / 7.0.0 branch
      il.Body.ComputeOffsets();
      il.Body.Instructions.Clear();
      // Local variables are left in place, so code emitted afterwards can still use the existing
      // locals.
      il.Body.ExceptionHandlers.Clear();
    }
    /// <summary>
    /// The struct constraint lets Emit be called on the macro value without boxing it.
    /// </summary>
    public static void AppendMacro<T>(this ILProcessor il, in T macro) where T : struct, ILProcessorMacro {
      macro.Emit(il);
    }

    /// <summary>
    /// More than one method with the attribute makes SingleOrDefault throw, which is rethrown as
    /// ILWeaverException. Returns false when no method has the attribute.
    /// </summary>
    public static bool GetSingleOrDefaultMethodWithAttribute<T>(this TypeDefinition type, out CustomAttribute attribute, out MethodDefinition method) where T : Attribute {
      attribute = null;
      method = null;

      try {
        // When no method matches, the default element is returned, and both outputs remain null.
        var m = type
          .GetMethodsWithAttribute<T>()
          .SingleOrDefault();

        if (m.Method != null) {
          method = m.Method;
          attribute = m.Attribute;
        }
      } catch (Exception e) {
        // Any exception thrown inside the try is reported with this duplicate message, and the
        // original exception is kept as the inner exception.
        throw new ILWeaverException($"Type '{type}' should not have more than one method marked with the attribute '{typeof(T)}''", e);
      }

      return method != null;
    }

    /// <summary>
    /// Only the getter is tested for static, so a property with a setter but no getter always
    /// passes.
    /// </summary>
    public static PropertyDefinition ThrowIfStatic(this PropertyDefinition property) {
      // Properties declared on generic instances are not checked.
      if (property.DeclaringType.IsGenericInstance == false && (property.GetMethod != null && property.GetMethod.IsStatic))
        throw new ILWeaverException($"Property '{property}' cannot be static");
      return property;
    }
    /// <summary>
    /// Both rules must hold: a getter has to exist, and it has to be public. The property is
    /// returned so that checks can be chained.
    /// </summary>
    public static PropertyDefinition ThrowIfNoGetter(this PropertyDefinition property) {
      if (property.GetMethod == null)
        throw new ILWeaverException($"Property '{property}' must have a getter");

      if (property.GetMethod.IsPublic == false)
        throw new ILWeaverException($"The getter '{property.GetMethod}' for property '{property}' must be public");

      return property;
    }
    /// <summary>
    /// Mirrors ThrowIfNoGetter for the setter: one must exist and be public.
    /// </summary>
    public static PropertyDefinition ThrowIfNoSetter(this PropertyDefinition property) {
      if (property.SetMethod == null)
        throw new ILWeaverException($"Property '{property}' must have a setter");

      if (property.SetMethod.IsPublic == false)
        throw new ILWeaverException($"The setter '{property.SetMethod}' for property '{property}' must be public");

      return property;
    }
    /// <summary>
    /// Each method-shape check returns the method unchanged when it passes, so several can be
    /// chained on one definition.
    /// </summary>
    public static MethodDefinition ThrowIfStatic(this MethodDefinition method) {
      if (method.IsStatic)
        throw new ILWeaverException($"Method '{method}' cannot be static");
      return method;
    }

    public static MethodDefinition ThrowIfNotStatic(this MethodDefinition method) {
      if (!method.IsStatic)
        throw new ILWeaverException($"Method '{method}' must be static");
      return method;
    }

    public static MethodDefinition ThrowIfNotPublic(this MethodDefinition method) {
      if (method.IsPublic == false)
        throw new ILWeaverException($"Method '{method}' must be public");

      return method;
    }

    /// <summary>
    /// Uses the System.Type form when it is set, and otherwise the TypeReference form. Both go
    /// through Is, so a generic-parameter match is also accepted.
    /// </summary>
    public static MethodDefinition ThrowIfReturnType(this MethodDefinition method, TypeOrTypeRef type) {
      if ((type.Type != null ? method.ReturnType.Is(type.Type) : method.ReturnType.Is(type.TypeReference)) == false)
        throw new ILWeaverException($"Method '{method}' must have return type '{type}'");

      return method;
    }

    /// <summary>
    /// Requires an exact count, while ThrowIfParameterCountLessThan below only sets a lower bound.
    /// </summary>
    public static MethodDefinition ThrowIfParameterCount(this MethodDefinition method, int count) {
      if (method.Parameters.Count != count)
        throw new ILWeaverException($"Method '{method}' must have '{count}' parameters");

      return method;
    }

    public static MethodDefinition ThrowIfParameterCountLessThan(this MethodDefinition method, int count) {
      if (method.Parameters.Count < count)
        throw new ILWeaverException($"Method '{method}' must have at least '{count}' parameters");

      return method;
    }

    /// <summary>
    /// type == null skips the type check, but the by-reference check always runs. With the default
    /// isByReference = false, a ref parameter is rejected.
    /// </summary>
    public static MethodDefinition ThrowIfParameter(this MethodDefinition method, int index, TypeOrTypeRef type = null, bool isByReference = false, bool ignore = false) {
      if (ignore)
        return method;

      // index must lie within Parameters, because it is read before any of the checks run.
      var paramType = method.Parameters[index].ParameterType;

      if (type != null && (type.Type != null ? paramType.Is(type.Type) : paramType.Is(type.TypeReference)) == false)
        throw new ILWeaverException($"Method '{method}' must have a parameter at position '{index}' of type '{type}'");

      var byRef = paramType.IsByReference == true;

      if (isByReference == true && byRef == false)
        throw new ILWeaverException($"Method '{method}' must have a parameter at position '{index}' of type '{type}' passed by reference");

      if (isByReference == false && byRef == true)
        throw new ILWeaverException($"Method '{method}' must have a parameter at position '{index}' of type '{type}' not passed by reference");

      return method;
    }

    /// <summary>
    /// Only the call opcode is accepted, and the method name must be .ctor.
    /// </summary>
    public static bool IsBaseConstructorCall(this Instruction instruction, TypeDefinition type) {
      if (instruction.OpCode != OpCodes.Call)
        return false;

      var opMethod = instruction.Operand as MethodReference;

      if (opMethod == null)
        return false;

      if (opMethod.Name != ".ctor")
        return false;

      // The declaring type is compared with the base type through Is, so a chained call to another
      // constructor of the same type does not match.
      if (opMethod.DeclaringType.Is(type.BaseType) == false)
        return false;

      return true;
    }

    /// <summary>
    /// isShort reports which encoding was found: ldloca.s gives true and ldloca gives false.
    /// variable is the resolved local in both cases.
    /// </summary>
    public static bool IsLdloca(this Instruction instruction, out VariableDefinition variable, out bool isShort) {
      variable = null;
      if (instruction.OpCode == OpCodes.Ldloca) {
        variable = ((VariableReference)instruction.Operand).Resolve();
        isShort = false;
        return true;
      }

      if (instruction.OpCode == OpCodes.Ldloca_S) {
        variable = ((VariableReference)instruction.Operand).Resolve();
        isShort = true;
        return true;
      }
      isShort = false;
      return false;
    }

    /// <summary>
    /// Recognizes ldloc, ldloc.s and ldloc.0 through ldloc.3. For example, ldloc.2 gives index 2.
    /// ldloca forms are not counted.
    /// </summary>
    public static bool IsLdlocWithIndex(this Instruction instruction, out int index) {
      index = -1;
      if (instruction.OpCode == OpCodes.Ldloc || instruction.OpCode == OpCodes.Ldloc_S) {
        index = ((VariableReference)instruction.Operand).Index;
        return true;
      }

      var code = instruction.OpCode.Code;
      if (code >= Code.Ldloc_0 && code <= Code.Ldloc_3) {
        // The ldloc.0 to ldloc.3 codes are consecutive, so subtracting Ldloc_0 gives the slot. For
        // example, ldloc.3 gives 3.
        index = (short)code - (short)Code.Ldloc_0;
        return true;
      }
      return false;
    }

    /// <summary>
    /// Mirrors IsLdlocWithIndex for stores: stloc and stloc.s take the index from the operand, and
    /// the short forms take it from the opcode.
    /// </summary>
    public static bool IsStlocWithIndex(this Instruction instruction, out int index) {
      index = -1;
      if (instruction.OpCode == OpCodes.Stloc) {
        index = ((VariableReference)instruction.Operand).Index;
        return true;
      }

      if (instruction.OpCode == OpCodes.Stloc_S) {
        index = ((VariableReference)instruction.Operand).Index;
        return true;
      }

      var code = instruction.OpCode.Code;
      if (code >= Code.Stloc_0 && code <= Code.Stloc_3) {
        // For example, stloc.1 gives 1 - 0 = 1. Any other opcode leaves index at -1 and returns
        // false.
        index = (short)code - (short)Code.Stloc_0;
        return true;
      }
      return false;
    }
  }
}
