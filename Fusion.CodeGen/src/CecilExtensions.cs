/*
 * Finds the network types in a Cecil module and gives the helpers the weaver uses to inspect and
 * rewrite them. A type is a behaviour when a resolvable base type has the declaration of
 * SimulationBehaviour. It is a network struct when it is a non-enum value type that directly
 * implements INetworkStruct. Word counts come from ILWeaver's struct sizing or from an attribute
 * already stamped on a type. Types compare by the full name of their element type, so generic
 * instances match their declaration. The woven assembly and its PDB are written once per assembly
 * and cached as byte arrays.
 */
namespace Fusion.CodeGen {
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Runtime.CompilerServices;
  using Mono.Cecil;
  using Mono.Cecil.Cil;
  using Mono.Collections.Generic;
  using MethodAttributes = Mono.Cecil.MethodAttributes;

  /// <summary>
  /// Finds the network types of a module: the simulation behaviours and the network structs.
  /// </summary>
  public static class TypeReferenceExtensions {
    /// <summary>
    /// Recurses through AddNetworkTypes into nested types at every depth and appends to the
    /// caller's list, which must not be null.
    /// </summary>
    public static void GetCurrentNetworkTypes(ModuleDefinition module, TypeReference simulationMessage, TypeReference networkBehaviour, TypeReference networkObject, ref List<TypeDefinition> types) {
      foreach (var type in module.Types) {
        AddNetworkTypes(type, types);
      }
    }

    /// <summary>
    /// Sorts type and its nested types into behaviours and structs; with includeSimulationTypes, subclasses of
    /// simulation count as behaviours too.
    /// </summary>
    public static void GetCurrentNetworkTypes(TypeDefinition type, TypeReference simulationMessage, TypeReference networkBehaviour, TypeReference networkObject, ref List<TypeDefinition> behaviours, TypeReference simulation, bool includeSimulationTypes, ref List<TypeDefinition> structs) {
      // Only type itself and its direct nested types are visited; deeper nesting is not reached
      // here.
      foreach (var t in Enumerable.Repeat(type, 1).Concat(type.NestedTypes)) {
        // && binds tighter than ||, so the simulation test applies only when
        // includeSimulationTypes is true. A type that qualifies as both a behaviour and a struct
        // lands in behaviours only, because of the else.
        if (t.IsSimulationBehaviour() || includeSimulationTypes && t.GetBaseTypes().Any(b => b.DeclarationEquals(simulation))) {
          behaviours.Add(t);
        } else if (t.IsStruct()) {
          structs.Add(t);
        }
      }
    }

    /// <summary>
    /// Depth-first, so a parent always precedes its nested types in the list.
    /// </summary>
    private static void AddNetworkTypes(TypeDefinition type, List<TypeDefinition> types) {
      if (type.IsSimulationBehaviour() || type.IsStruct()) {
        types.Add(type);
      }
      foreach (var nested in type.NestedTypes) {
        AddNetworkTypes(nested, types);
      }
    }

    internal static IEnumerable<TypeReference> GetBaseTypes(this TypeReference type) {
      // Starts at the base type, so type itself is never yielded. The walk ends at a type with no
      // base, or at the first base that cannot be resolved, whose own bases are then skipped.
      for (var b = type.TryResolve()?.BaseType; b != null; b = b.TryResolve()?.BaseType) {
        yield return b;
      }
    }
  }

  public static class CecilExtensions {
    /// <summary>
    /// GetBaseTypes excludes the type itself, so SimulationBehaviour alone is not a behaviour; only
    /// types deriving from it are.
    /// </summary>
    public static bool IsSimulationBehaviour(this TypeReference type) => type.GetBaseTypes().Any(b => b.DeclarationEquals(typeof(SimulationBehaviour)));

    /// <summary>
    /// A network struct: a value type that implements INetworkStruct.
    /// </summary>
    public static bool IsStruct(this TypeReference type) =>
      type.TryResolve() is TypeDefinition def && def.IsValueType && !def.IsEnum && def.Interfaces.Any(i => i.InterfaceType.DeclarationEquals(typeof(INetworkStruct)));

    /// <summary>
    /// A fresh list is filled and the action runs on each entry in collection order; the same list
    /// is handed back through types.
    /// </summary>
    public static void ForEachNetworkType(this ModuleDefinition module, Action<TypeDefinition> action, TypeReference simulationMessage, out List<TypeDefinition> types) {
      types = new List<TypeDefinition>();
      TypeReferenceExtensions.GetCurrentNetworkTypes(module, simulationMessage, null, null, ref types);
      types.ForEach(action);
    }

    /// <summary>
    /// Gives 1 for a primitive or an array, and int.MaxValue when a field chain reaches a reference
    /// type.
    /// </summary>
    public static int GetStructWordCount(this TypeReference type) => new ILWeaver().CalculateStructWordCount(type);

    /// <summary>
    /// The words of the [Networked] properties of the behaviour and its base types; properties of a type with no
    /// fixed size are not counted. A struct stamped NetworkStructWeaved(n, …) or marked [WordCount(n)] counts n words.
    /// </summary>
    public static int GetSimulationBehaviourWordCount(this TypeReference type) {
      var words = 0;
      // TakeWhile stops at the first type that does not resolve, so an unresolvable type
      // contributes nothing and yields 0.
      foreach (var t in Enumerable.Repeat(type, 1).Concat(type.GetBaseTypes()).Select(TryResolve).TakeWhile(t => t != null)) {
        foreach (var property in t.Properties.Where(p => p.HasAttribute<NetworkedAttribute>())) {
          var def = property.PropertyType.TryResolve();
          // A declared count wins only when it is positive; zero or a negative value falls back to
          // the computed size. For example, NetworkStructWeaved(3, 4) counts 3.
          var count = def != null && (def.TryGetAttributeInstance<NetworkStructWeavedAttribute>(null, out var declared) || def.TryGetAttributeInstance<WordCountAttribute>(null, out declared)) && declared[0] > 0
            ? declared[0] : property.PropertyType.GetStructWordCount();
          // The int.MaxValue sentinel is skipped. For example, an int property (1), a struct of
          // two floats (2) and a string property give 1 + 2 = 3.
          if (count != int.MaxValue) {
            words += count;
          }
        }
      }
      return words;
    }

    // attributes

    public static bool TryGetAttributeInstance<T>(this ICustomAttributeProvider provider, ILWeaverAssembly asm, out int[] arguments) where T : Attribute {
      // Each constructor argument is converted with Convert.ToInt32; a missing attribute gives
      // null and false.
      arguments = provider.TryGetAttribute<T>(out var attribute) ? attribute.ConstructorArguments.Select(a => Convert.ToInt32(a.Value)).ToArray() : null;
      return arguments != null;
    }

    public static int[] GetAttributeInstance<T>(this ICustomAttributeProvider provider, ILWeaverAssembly asm) where T : Attribute =>
      provider.TryGetAttributeInstance<T>(asm, out var arguments) ? arguments : throw new ILWeaverException($"{provider} has no {typeof(T).Name}");

    public static void AddOrReplaceAttribute<T>(this IMemberDefinition member, ILWeaverAssembly asm, int arg0, int arg1) where T : Attribute {
      // Removing first leaves a single instance however often a type is rewoven.
      member.RemoveAttribute<T>(asm);
      member.AddAttribute<T, int, int>(asm, arg0, arg1);
    }

    public static TypeReference GetTypeReferenceFromConstructorArgument(this CustomAttributeArgument argument) => (TypeReference)argument.Value;

    public static bool TryGetAttributes<T>(this Collection<CustomAttribute> attributes, out List<CustomAttribute> found) where T : Attribute {
      // Matching is by full name string, so nested types must use the '/' form that
      // GetCecilTypeName produces.
      found = attributes.Where(a => a.AttributeType.FullName == TypeHelpers.GetCecilTypeName<T>()).ToList();
      return found.Count > 0;
    }

    public static bool IsSerializable(this TypeDefinition type) => type.IsSerializable;

    public static IEnumerable<(MethodDefinition Method, CustomAttribute Attribute)> GetMethodsWithAttribute<T>(this TypeDefinition type) where T : Attribute =>
      from m in type.Methods from a in m.CustomAttributes where a.AttributeType.FullName == TypeHelpers.GetCecilTypeName<T>() select (m, a);

    public static void AddInterface(this TypeDefinition type, Type interfaceType, ILWeaverAssembly asm) {
      // Comparison is by declaration, so any instantiation of a generic interface already present
      // stops the add.
      if (!type.Interfaces.Any(i => i.InterfaceType.DeclarationEquals(interfaceType))) {
        type.Interfaces.Add(new InterfaceImplementation(asm.Import(interfaceType)));
      }
    }

    public static int RemoveAll<T>(this Collection<T> collection, Func<T, bool> predicate) {
      var removed = 0;
      // Walking backwards means RemoveAt never shifts an element that is still to be tested. For
      // example, removing indices 3 and 1 from four items leaves indices 0 and 2.
      for (int i = collection.Count - 1; i >= 0; --i) {
        if (predicate(collection[i])) {
          collection.RemoveAt(i);
          removed++;
        }
      }
      return removed;
    }

    // resolving and comparing

    public static TypeDefinition TryResolve(this TypeReference type) {
      try {
        // Only AssemblyResolutionException becomes null; any other exception propagates.
        return type.Resolve();
      } catch (AssemblyResolutionException) {
        return null;
      }
    }

    public static FieldDefinition TryResolve(this FieldReference field) {
      try {
        return field.Resolve();
      } catch (AssemblyResolutionException) {
        return null;
      }
    }

    /// <summary>
    /// Same declaration: generic instances compare by their generic type.
    /// </summary>
    public static bool DeclarationEquals(this TypeReference type, TypeReference other) => other != null && type.GetElementType().FullName == other.GetElementType().FullName;
    /// <summary>
    /// The Type side uses Cecil naming, so a List&lt;int&gt; reference equals typeof(List&lt;&gt;).
    /// </summary>
    public static bool DeclarationEquals(this TypeReference type, Type other) => other != null && type.GetElementType().FullName == TypeHelpers.GetCecilTypeName(other);
    /// <summary>
    /// When both forms are set, the runtime Type is the one compared.
    /// </summary>
    public static bool DeclarationEquals(this TypeReference type, TypeOrTypeRef other) => other.Type != null ? type.DeclarationEquals(other.Type) : type.DeclarationEquals(other.TypeReference);

    public static bool MatchesGenericParameters(this TypeReference type, Type other) => other.IsGenericType && type.DeclarationEquals(other);
    public static bool MatchesGenericParameters(this TypeReference type, TypeReference other) => other.GetElementType().HasGenericParameters && type.DeclarationEquals(other);

    /// <summary>
    /// Only a generic parameter is replaced, and only when the context supplies its argument; any
    /// other type is returned as given.
    /// </summary>
    public static TypeReference ResolveGeneric(this TypeReference context, TypeReference type) =>
      type is GenericParameter parameter && parameter.TryResolve(context, out var resolved) ? resolved : type;

    // instructions

    public static bool IsLdloc(this Instruction instruction) => instruction.OpCode.Code is Code.Ldloc or Code.Ldloc_S or Code.Ldloc_0 or Code.Ldloc_1 or Code.Ldloc_2 or Code.Ldloc_3;
    public static bool IsLdloca(this Instruction instruction) => instruction.OpCode.Code is Code.Ldloca or Code.Ldloca_S;
    public static bool IsStloc(this Instruction instruction) => instruction.OpCode.Code is Code.Stloc or Code.Stloc_S or Code.Stloc_0 or Code.Stloc_1 or Code.Stloc_2 or Code.Stloc_3;

    /// <summary>
    /// Offsets are assigned in order from each instruction's encoded size. For example, ldarg.0 (1
    /// byte) then ldc.i4 (5 bytes) then ret gives offsets 0, 1 and 6.
    /// </summary>
    public static void ComputeOffsets(this MethodBody body) {
      var offset = 0;
      foreach (var instruction in body.Instructions) {
        instruction.Offset = offset;
        offset += instruction.GetSize();
      }
    }

    public static bool HasSequencePoint(this MethodDefinition method) => method.DebugInformation.HasSequencePoints;

    /// <summary>
    /// Reads the first sequence point, so HasSequencePoint must be true first; an empty list throws
    /// on the index.
    /// </summary>
    public static void GetSequencePoint(this MethodDefinition method, out string filePath, out int lineNumber) {
      var point = method.DebugInformation.SequencePoints[0];
      filePath = point.Document.Url;
      lineNumber = point.StartLine;
    }

    // building IL

    public static VariableDefinition AddVariableDefinition(this MethodBody body, TypeReference type) {
      var variable = new VariableDefinition(type);
      body.Variables.Add(variable);
      return variable;
    }

    /// <summary>
    /// A reference to the method of type named in a signature such as "System.Int32 get_Count()"; the name and the
    /// number of parameters pick the method, its declaration gives the types.
    /// </summary>
    public static MethodReference CreateMethodReference(this TypeReference type, string signature, MethodCallingConvention callingConvention, MethodAttributes attributes) {
      // Parsing example: for "System.Int32 get_Count()", '(' is at 22, the last space before it at
      // 12, so the name is "get_Count" and the parameter text is empty, giving 0 parameters.
      var open = signature.IndexOf('(');
      var name = signature.Substring(signature.LastIndexOf(' ', open) + 1, open - signature.LastIndexOf(' ', open) - 1);
      var parameters = signature.Substring(open + 1, signature.Length - open - 2).Trim();
      // Only the count of comma-separated parameters is used, so overloads with the same name and
      // arity are not told apart.
      var definition = type.Resolve().GetMethodOrThrow(name, parameters.Length == 0 ? 0 : parameters.Split(',').Length);
      // The imported definition is cloned onto type, so a generic instance keeps its arguments as
      // the declaring type.
      var reference = type.Module.ImportReference(definition).CloneAsMember(type);
      reference.CallingConvention = callingConvention;
      // HasThis comes from the caller's attributes, not from the resolved definition.
      reference.HasThis = (attributes & MethodAttributes.Static) == 0;
      return reference;
    }

    public static void EmitCall(this MethodReference method, int argCount, ILProcessor il) {
      // The arguments must already be on the stack; the check only compares the parameter count
      // before the call is emitted.
      if (method.Parameters.Count != argCount) {
        throw new ILWeaverException($"{method} does not take {argCount} arguments");
      }
      il.Emit(OpCodes.Call, method);
    }

    public static MethodReference GetMethodOrThrow(this TypeReference type, string methodName, int? argCount = null) {
      var imported = type.Module.ImportReference(type.Resolve().GetMethodOrThrow(methodName, argCount));
      // Only generic instances are cloned, because the imported reference would otherwise point at
      // the open generic declaration.
      return type is GenericInstanceType ? imported.CloneAsMember(type) : imported;
    }

    public static MethodReference CloneAsMember(this MethodReference method, TypeReference declaringType) {
      // Parameter and return types are copied as they stand; type generic parameters are bound
      // through the new declaring type.
      var reference = new MethodReference(method.Name, method.ReturnType, declaringType) {
        HasThis = method.HasThis,
        ExplicitThis = method.ExplicitThis,
        CallingConvention = method.CallingConvention,
      };
      foreach (var parameter in method.Parameters) {
        reference.Parameters.Add(new ParameterDefinition(parameter.ParameterType));
      }
      foreach (var parameter in method.GenericParameters) {
        // Method generic parameters are recreated so that they belong to the new reference.
        reference.GenericParameters.Add(new GenericParameter(parameter.Name, reference));
      }
      return reference;
    }

    /// <summary>
    /// Same rebinding as for methods, applied to a field.
    /// </summary>
    public static FieldReference CloneAsMember(this FieldReference field, TypeReference declaringType) => new FieldReference(field.Name, field.FieldType, declaringType);

    // writing back

    private static readonly ConditionalWeakTable<AssemblyDefinition, byte[][]> Written = new ConditionalWeakTable<AssemblyDefinition, byte[][]>();

    /// <summary>
    /// The assembly's bytes; the assembly and its portable PDB are written once, together, so they match.
    /// </summary>
    public static byte[] ToPeData(this AssemblyDefinition assembly) => Write(assembly)[0];
    public static byte[] ToPdbData(this AssemblyDefinition assembly) => Write(assembly)[1];

    /// <summary>
    /// GetValue runs the factory once per assembly, so edits made after the first call are not
    /// written again; the table holds the assembly weakly.
    /// </summary>
    private static byte[][] Write(AssemblyDefinition assembly) => Written.GetValue(assembly, a => {
      using var pe = new MemoryStream();
      using var pdb = new MemoryStream();
      // The symbols go to their own stream, so one Write yields a matching PE and PDB pair.
      a.Write(pe, new WriterParameters { WriteSymbols = true, SymbolWriterProvider = new PortablePdbWriterProvider(), SymbolStream = pdb });
      return new[] { pe.ToArray(), pdb.ToArray() };
    });
  }
}
