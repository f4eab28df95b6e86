/*
 * Weaves a Cecil-loaded assembly: it finds its network types, stamps each struct with its size in
 * words, and then checks how much state each simulation behaviour networks. Weave runs two passes
 * over the main module's network types. The first sends simulation behaviours to WeaveBehaviour
 * and the second sends structs to WeaveStruct. It then records in asm.Errors any behaviour whose
 * word count exceeds Byte.MaxValue once converted to bytes. WeaveStruct gets a size from the
 * recursive CalculateStructWordCount, lets a positive WordCountAttribute override it, and stores
 * count and alignment in a NetworkStructWeavedAttribute. Progress is reported through
 * asm.Modified, which Weave returns to the caller.
 */
namespace Fusion.CodeGen {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Runtime.CompilerServices;
  using Mono.Cecil;
  using Mono.Cecil.Cil;
  using MethodAttributes = Mono.Cecil.MethodAttributes;
  using Object = System.Object;
  using MemberRefHashSet = System.Collections.Generic.HashSet<Mono.Cecil.MemberReference>;


  public class ILWeaver {
    private struct ReadOnlyInitializer {
      public Instruction[] Instructions;
      public VariableDefinition[] Variables;
    }

    private struct WeavablePropertyMeta {
      public string DefaultFieldName;
      public FieldDefinition BackingField;
      public bool ReatainIL;
      public string OnChanged;
    }

    /// <summary>
    /// Runs the same lookup as TryGetExistingElementReaderWriter but turns a null result into an
    /// InvalidOperationException naming the element type, so a missing reader/writer stops the
    /// weave.
    /// </summary>
    public static TypeReference GetExistingElementReaderWriter(TypeDefinition declaringType, ICustomAttributeProvider member, NetworkTypeInfo typeInfo) {

      var t = TryGetExistingElementReaderWriter(declaringType, member, typeInfo);

      if (t == null)
        throw new InvalidOperationException($"Type {typeInfo.TypeRef.FullName} does not have a ReaderWriter (check your code generation attributes)");

      return t;
    }
    /// <summary>
    /// Returns the type given as the first constructor argument of a CustomTypeReaderWriter
    /// attribute, checked on the member and then on the element type. Failing that it returns
    /// declaringType for a serializable element type, and null otherwise.
    /// </summary>
    public static TypeReference TryGetExistingElementReaderWriter(TypeReference declaringType, ICustomAttributeProvider member, NetworkTypeInfo typeInfo) {
      /*
       * Type resolution should be in the following order:
       * assembly-level CustomTypeReaderWriter attribute
       * type-level CustomeTypeReaderWriter attribute
       * type-level Serializable attribute
       */
      if (member.TryGetAttribute<CustomTypeReaderWriter>(out var attr))
        return attr.ConstructorArguments[0].GetTypeReferenceFromConstructorArgument();

      if (typeInfo.TypeRef.Resolve().TryGetAttribute<CustomTypeReaderWriter>(out attr))
        return attr.ConstructorArguments[0].GetTypeReferenceFromConstructorArgument();

      // Both this check and IsSerializable below answer with declaringType, so for serializable
      // elements the declaring type acts as the reader/writer.
      if (typeInfo.TypeRef.Resolve().CustomAttributes.TryGetAttributes<SerializableAttribute>(out _))
        return declaringType;

      return typeInfo.TypeRef.Resolve().IsSerializable() ? declaringType : null;
    }

    /// <summary>
    /// Gathers the network behaviour and struct types found from type into two local lists, with
    /// simulation types included.
    /// </summary>
    public void WeaveSimulation(ILWeaverAssembly asm, TypeDefinition type) {
      var behaviours = new List<TypeDefinition>();
      var structs    = new List<TypeDefinition>();
      const bool includeSimulationTypes = true;
      TypeReferenceExtensions.GetCurrentNetworkTypes(type, asm.SimulationMessage.Reference, asm.NetworkedBehaviour.Reference, asm.NetworkedObject.Reference, ref behaviours, asm.Simulation.Reference, includeSimulationTypes, ref structs);
    }

    /// <summary>
    /// Returns true in two cases. In the first, the operand resolves to a field whose ToString
    /// matches field's. In the second, the instruction is an ldfld read through a local of
    /// declaringType's element type that holds only one value.
    /// </summary>
    public static bool IsFieldOperand(Instruction instruction, FieldDefinition field, TypeReference declaringType) {
      if ((instruction.Operand as FieldReference)?.TryResolve()?.ToString() == field.ToString())
        return true;
      // Only an ldfld directly after an ldloc qualifies, and the local's element type must match
      // declaringType's.
      if (instruction.OpCode.Code == Code.Ldfld && instruction.Previous.IsLdloc() && instruction.Previous.Operand is VariableDefinition local
        && local.VariableType.GetElementType().DeclarationEquals(declaringType.GetElementType())) {
        var first = instruction;
        while (first.Previous != null)
          first = first.Previous;
        var instructions = new List<Instruction>();
        for (var current = first; current != null; current = current.Next)
          instructions.Add(current);
        // Precedence makes this (store or address-of on the local, other than the preceding load)
        // OR (any call to a method named Ptr), and the test is made over the whole method body.
        var multipleStores = instructions.Any(_ =>
          _.Operand == local
          && _ != instruction.Previous
          && (_.IsLdloca() || _.IsStloc()) || _.OpCode.Code == Code.Call &&
            (((MethodReference)_.Operand).Name == nameof(Simulation.Behaviour.Ptr)
            || ((MethodReference)_.Operand).Name == nameof(Simulation.NetworkedObject.Ptr)));
        // When the local holds a single value, the ldfld's field is resolved and compared with
        // field by reference.
        if (!multipleStores)
          return (FieldReference)instruction.Operand is var fldRef && fldRef.Resolve() == field;
      }
      return false;
    }

    /// <summary>
    /// Any exception is logged and gives false. The finally block normalises newlines in the
    /// collected diagnostics, but only when the logger is ILWeaverLoggerDiagnosticMessages.
    /// </summary>
    public bool Weave(ILWeaverAssembly asm) {

      var log = new ILWeaverLog();
      var module = asm.CecilAssembly.MainModule;

      try {
        using var bench = new ProfilerSampleHandle("Weave");
        var types = new List<TypeDefinition>();
        using var benchType = new ProfilerSampleHandle("GetCurrentNetworkTypes");
        TypeReferenceExtensions.GetCurrentNetworkTypes(module, asm.SimulationMessage.Reference, asm.NetworkedBehaviour.Reference, asm.NetworkedObject.Reference, ref types);
        using (log.ScopeAssembly(asm.CecilAssembly)) {
          // Types from one named module are skipped in this pass.
          foreach (var type in types) {
            if (type.Module.Name == "EnvironmentStats.dll") continue;
            // Only simulation behaviours are woven here, and structs are handled in the second
            // pass.
            if (type.IsSimulationBehaviour()) {
              using (log.ScopeBehaviour(type)) {
                WeaveBehaviour(asm, type);
              }
              continue;
            }
          }
          // The list is recreated because GetCurrentNetworkTypes fills it by ref. The struct pass
          // therefore starts from a fresh scan.
          types = new List<TypeDefinition>();

          using var benchType3 = new ProfilerSampleHandle("Weave Structs");
          TypeReferenceExtensions.GetCurrentNetworkTypes(module, asm.SimulationMessage.Reference, asm.NetworkedBehaviour.Reference, asm.NetworkedObject.Reference, ref types);
          foreach (var type in types) {
            // A different named module is skipped in the struct pass.
            if (type.Module.Name == "NetworkTransform.dll") continue;

            if (type.IsStruct()) {
              using (log.ScopeStruct(type)) {
                WeaveStruct(asm, type);
              }
            }
          }
        }

        using (var benchType2 = new ProfilerSampleHandle("GetCurrentNetworkTypes")) {
          // The callback only logs each type. The list of types to size-check comes out through
          // networkedTypes.
          module.ForEachNetworkType(_ => {
            log.Debug($"Processing type {_.FullName} in {module.Name}");
          }, asm.SimulationMessage.Reference, out var networkedTypes);
          foreach (var item in networkedTypes) {
            if (item.IsSimulationBehaviour()) {
              var behaviourWords = GetBehaviourWordCount(asm, item);
              // Each word is 4 bytes. For example, 63 words is 252 bytes and passes, while 64
              // words is 256 bytes and exceeds 255. An oversized behaviour is only recorded here,
              // and Process reports it as an error.
              var bytes = behaviourWords * 4;
              if (bytes > Byte.MaxValue) {
                asm.Errors.Add($"The networked class {item.FullName} needs {bytes} bytes to network, which exceeds the maximum size ({Byte.MaxValue})");
              }
            }
          }
        }

        return asm.Modified;
      } catch (Exception ex) {
        log.Exception(ex);
      } finally {
        (ILLog.Logger as ILWeaverLoggerDiagnosticMessages)?.FixNewLinesInMessages();
      }

      return false;
    }

    /// <summary>
    /// A primitive or array counts as one word whatever its width, so struct { byte a; double b;
    /// int[] c; } gives 3. Any reference-type field anywhere in the tree gives int.MaxValue, which
    /// is passed straight up as "no fixed size".
    /// </summary>
    public int CalculateStructWordCount(TypeReference typeRef) {
      using var h = new ProfilerSampleHandle("Calculate Struct Size");
      if (typeRef.IsPrimitive || typeRef.IsArray) return 1;

      var currentType       = typeRef;
      var size              = 0;

      while (currentType != null) {
        var typeDef = currentType.Resolve();
        // A class or other reference type has no struct size, so it marks the whole result as
        // int.MaxValue.
        if (typeDef.IsValueType == false) {
          size = int.MaxValue;
          break; // not a pure struct, can't have a struct size
        }

        foreach (var item in typeDef.Fields) {
          if (item.IsStatic) continue;
          // A field typed by a generic parameter takes the matching argument of typeRef. For a
          // struct Pair<A,B> used as Pair<int,float>, a field of type B is sized as float.
          var s = CalculateStructWordCount(item.FieldType is GenericParameter p && typeRef is GenericInstanceType g ? g.GenericArguments[p.Position] : item.FieldType);
          if (s == int.MaxValue) {
            return int.MaxValue;
          }

          size = size + s;
        }
        // The loop always runs once. Clearing currentType ends it, so base types are never visited.
        currentType = null;
      }

      return size;
    }

    public bool WeaveInput(ILWeaverAssembly asm, TypeReference typeRef) {
      return WeaveStruct(asm, typeRef);
    }

    /// <summary>
    /// Sets asm.Modified to its result and returns it. Empty, compiler-generated and all-static
    /// structs get zero-size attributes and return true. A struct with no computable size returns
    /// false without touching Modified.
    /// </summary>
    public bool WeaveStruct(ILWeaverAssembly asm, TypeReference typeRef) {
      var log       = new ILWeaverLog();
      // Starting from the inverse of asm.Modified means a struct that reaches the "No Word count"
      // branch leaves Modified as it was. If it was true, hasErrors is false and Modified stays
      // true; if it was false, Modified stays false.
      var hasErrors = !asm.Modified;
      var typeDef   = typeRef.Resolve();
      var fields    = typeDef.Fields;
      // A struct with no fields is given WordCountAttribute(0) rather than a
      // NetworkStructWeavedAttribute.
      if (fields.Count == 0) {
        log.Warn(typeDef.Name + " has no fields and no WordCount");
        typeDef.CustomAttributes.Add(new CustomAttribute(asm.CecilAssembly.MainModule.ImportReference(typeof(WordCountAttribute).GetConstructor(new Type[] { typeof(int) }))) {
          ConstructorArguments = {
            new CustomAttributeArgument(asm.Import(typeof(int)), 0)
          }
        });
        return asm.Modified = true;
      }

      var fieldCount = fields.Count;

      var staticFieldCount = fields.Count(_ => _.IsStatic);
      if (typeDef.HasAttribute<CompilerGeneratedAttribute>() == true) {
        typeDef.AddAttribute<NetworkStructWeavedAttribute, int, int>(asm, 0, 0);

        return asm.Modified = true;
      }
      if (staticFieldCount == fieldCount) {
        log.Warn(typeDef.Name + " only contains static fields... this will always have a word size of 0");
        typeDef.AddAttribute<NetworkStructWeavedAttribute, int, int>(asm, 0, 0);
        return asm.Modified = true;
      }

      var nonStatic  = fields.Where(_ => _.IsStatic == false).ToList();
      var calcWordCount = CalculateStructWordCount(typeRef);
      var calcAlignWord = 0;
      // wordCountArgs[0] is the value of the attribute's first constructor argument.
      var oldWordCountVal = typeDef.TryGetAttributeInstance<WordCountAttribute>(asm, out var wordCountArgs) ? (int?)wordCountArgs[0] : null;
      // The size cannot be computed, for example because a field is a class. The assert logs an
      // error unless the struct carries a WordCountAttribute whose value is 0 or more.
      if (calcWordCount == int.MaxValue) {
        log.AssertMessage(!(oldWordCountVal == null || oldWordCountVal.HasValue && oldWordCountVal.Value < 0), "ExecutableWordCountAttribute must be supplied");
        return false;
      }

      if (calcWordCount > 0) {

        // A previous NetworkStructWeavedAttribute's second argument is kept as the minimum
        // alignment, so an earlier alignment survives when the struct is woven again.
        var currentWordAlignment = typeDef.HasAttribute<NetworkStructWeavedAttribute>()
          ? typeDef.GetAttributeInstance<NetworkStructWeavedAttribute>(asm)[1]
          : 0;

        if (currentWordAlignment > calcAlignWord) {
          calcAlignWord = currentWordAlignment;
        }

        // A positive WordCount overrides the computed size. For example, a computed 3 with
        // WordCount(8) records 8, with alignment 4 if none was set before. A value of 0 or below
        // only warns, and the computed 3 is kept.
        if (oldWordCountVal != null) {
          if (oldWordCountVal.Value <= 0)
            log.Warn($"{typeDef.FullName} was marked with a WordCountAttribute, but has a size of {oldWordCountVal.Value}... Ignoring attribute");
          else{
            calcWordCount = oldWordCountVal.Value;
            if (calcWordCount > 0 && calcAlignWord == 0)
              calcAlignWord = 4;
            // Logs an error when the explicit count is smaller than the size GetStructWordCount
            // reports.
            log.Assert(oldWordCountVal.Value >= typeRef.GetStructWordCount());
          }

        }

        // With no WordCount and no prior attribute this records (3, 0) for a 3-word struct.
        typeDef.AddOrReplaceAttribute<NetworkStructWeavedAttribute>(asm, calcWordCount, calcAlignWord);


        hasErrors = false;
      } else {
        log.Debug("No Word count");
      }
      return asm.Modified = hasErrors == false;
    }
    public int GetBehaviourWordCount(ILWeaverAssembly asm, TypeReference type) {
      return type.GetSimulationBehaviourWordCount();
    }

    public int WeaveBehaviour(ILWeaverAssembly asm, TypeDefinition type) {
      return 0;
    }
  }
}
