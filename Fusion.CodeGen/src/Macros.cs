namespace Fusion.CodeGen {
  using System;
  using System.Collections.Generic;
  using Mono.Cecil;
  using Mono.Cecil.Cil;
  using Mono.Cecil.Rocks;
  using MethodAttributes = Mono.Cecil.MethodAttributes;

  /// <summary>
  /// Constructs an array of elementType that has length equal to the output of <paramref name="getArray"/>.Length.
            /// </summary>
            public readonly struct NewArrayWithLengthEqualToOtherArrayOrZero : ILProcessorMacro {
    /// <summary>
    /// Element type of the new array; the macro only emits code and never inspects this reference.
    /// </summary>
    public readonly TypeReference ArrayElementType;
    public readonly Action<ILProcessor> GetArray;

    public NewArrayWithLengthEqualToOtherArrayOrZero(TypeReference arrayElementType, Action<ILProcessor> getArray) {
      ArrayElementType = arrayElementType;
      GetArray = getArray;
    }

    /// <summary>
    /// GetArray must push the array whose length sizes the new array. It is duplicated so the null
    /// test consumes the copy; a null array is popped and gives a length of zero.
    /// </summary>
    public void Emit(ILProcessor il) {
      var isNull = il.Create(OpCodes.Pop);
      var newArray = il.Create(OpCodes.Newarr, ArrayElementType);
      GetArray(il);
      il.Emit(OpCodes.Dup);
      il.Emit(OpCodes.Brfalse, isNull);
      // Ldlen turns the array into a native-int length; conv.i4 matches it to the zero's int32.
      il.Emit(OpCodes.Ldlen);
      il.Emit(OpCodes.Conv_I4);
      il.Emit(OpCodes.Br, newArray);
      il.Append(isNull);
      il.Emit(OpCodes.Ldc_I4_0);
      il.Append(newArray);
    }
  }

  /// <summary>
  /// Emits a call to the Count getter. A generic instance has to be called through a method
  /// reference bound to its generic arguments. Any other type gets a plain reference built from the
  /// signature string.
  /// </summary>
  public readonly struct GetCollectionCountOrZero : ILProcessorMacro {
    public readonly TypeReference CollectionType;
    public GetCollectionCountOrZero(TypeReference collectionType) => CollectionType = collectionType;
    public void Emit(ILProcessor il) {
      // Arrays are excluded even when generic, because they have no get_Count method to resolve on
      // a generic element type.
      if (CollectionType.IsGenericInstance && CollectionType.IsArray == false) {
        CollectionType.Module.ImportReference(((GenericInstanceType)CollectionType)
          .GetGenericInstanceMethodOrThrow("get_Count"))
          .GetCallable((GenericInstanceType)CollectionType)
          .EmitCall(0, il);
      } else {
        CollectionType
          .CreateMethodReference("System.Int32 get_Count()", MethodCallingConvention.Default, MethodAttributes.Public)
          .EmitCall(0, il);
      }
    }
  }

  public readonly struct ForLoopMacro : ILProcessorMacro {
    public readonly MethodBody                              Body;
    public readonly Action<ILProcessor, VariableDefinition> Generator;
    public readonly Action<ILProcessor>                     Start, Stop;
    public ForLoopMacro(MethodBody body, Action<ILProcessor, VariableDefinition> generator, Action<ILProcessor> start, Action<ILProcessor> stop) {
      Body = body;
      Generator = generator;
      Start = start;
      Stop = stop;
    }
    /// <summary>
    /// Emits a counted loop. The counter starts at 0, the body comes from Generator, and then the
    /// counter is incremented. Start must push the bound compared with blt, and Stop runs after the
    /// loop. The counter is a new int32 local added to Body on every call, so nesting the macro
    /// gives each loop its own counter.
    /// </summary>
    public void Emit(ILProcessor il) {
      var counter = Body.AddVariableDefinition(Body.Method.Module.ImportReference(typeof(Int32)));

      il.Emit(OpCodes.Ldc_I4_0);
      il.Emit(OpCodes.Stloc, counter);
      // This forward branch jumps straight to the test, so a zero-iteration loop never runs the
      // body.
      var loopTest = il.Create(OpCodes.Ldloc, counter);
      il.Emit(OpCodes.Br, loopTest);
      // startIL is the first instruction of the body. The test's closing branch is pointed back
      // at it.
      var startIL = il.Create(OpCodes.Nop);
      il.Append(startIL);

      Generator(il, counter);

      il.Emit(OpCodes.Ldloc, counter);
      il.Emit(OpCodes.Ldc_I4_1);
      il.Emit(OpCodes.Add);
      il.Emit(OpCodes.Stloc, counter);

      il.Append(loopTest);

      // The test compares the counter, already on the stack, with the bound pushed by Start, and
      // blt goes back to the body while the counter is lower.
      // OptimizeMacros then shortens branch forms where offsets allow.
      var start = Start;
      Action<ILProcessor> test = _ => {
        start(_);
        _.Emit(OpCodes.Blt, startIL);
        _.Body.OptimizeMacros();
      };

      test(il);
      Stop(il);
    }
  }

  public readonly struct DictionaryForEachMacro : ILProcessorMacro {
    public readonly MethodBody Body;
    public readonly Action<ILProcessor, VariableDefinition> Generator;
    public readonly TypeReference EnumerableType;
    public readonly ModuleDefinition Module;
    public DictionaryForEachMacro(ModuleDefinition module, MethodBody body, Action<ILProcessor, VariableDefinition> generator, TypeReference enumerableType) {
      Body = body;
      Generator = generator;
      EnumerableType = enumerableType;
      Module = module;
    }
    /// <summary>
    /// Emits a foreach over EnumerableType, wrapped in try/finally so the enumerator is disposed on
    /// every exit. The enumerator type is always built from List&lt;T&gt;.Enumerator, using the
    /// first generic argument of the collection type. GetEnumerator on EnumerableType
    /// must therefore return exactly that type.
    /// </summary>
    public void Emit(ILProcessor il) {
      var variableType = ((GenericInstanceType)EnumerableType).GenericArguments[0];

      var enumeratorType = new GenericInstanceType(Module.ImportReference(typeof(List<>.Enumerator)));
      enumeratorType.GenericArguments.Add(variableType);

      var enumerator = Body.AddVariableDefinition(enumeratorType);
      var variable = Body.AddVariableDefinition(variableType);
      // A struct enumerator must be called through its address (ldloca). Loading it by value would
      // call MoveNext on a copy, and the loop would never advance.
      var isStructEnumerator = enumeratorType.Resolve().IsValueType;

      il.Emit(OpCodes.Callvirt, EnumerableType.CreateMethodReference(
        enumeratorType.FullName + " GetEnumerator()", MethodCallingConvention.Default, MethodAttributes.Public));
      il.Emit(OpCodes.Stloc, enumerator);

      var startIL = il.Create(OpCodes.Nop);
      var exitLoop = il.Create(OpCodes.Nop);
      var endOfTryCatch = il.Create(OpCodes.Nop);

      il.Append(startIL);
      if (isStructEnumerator)
        il.Emit(OpCodes.Ldloca, enumerator);
      else
        il.Emit(OpCodes.Ldloc, enumerator);
      il.Emit(OpCodes.Call,
        enumeratorType.CreateMethodReference("System.Boolean MoveNext()", MethodCallingConvention.Default, MethodAttributes.Public));
      // When MoveNext returns false, control goes to exitLoop, whose leave sends it to the code
      // after the handler. That leave is what runs the finally block.
      il.Emit(OpCodes.Brfalse, exitLoop);
      if (isStructEnumerator)
        il.Emit(OpCodes.Ldloca, enumerator);
      else
        il.Emit(OpCodes.Ldloc, enumerator);
      // get_Current is looked up by the element type followed by " get_Current()".
      il.Emit(OpCodes.Call, enumeratorType.CreateMethodReference(variableType.FullName + " get_Current()",
        MethodCallingConvention.Default, MethodAttributes.Public));
      il.Emit(OpCodes.Stloc, variable);
      Generator(il, variable);
      il.Emit(OpCodes.Br, startIL);
      il.Append(exitLoop);
      il.Emit(OpCodes.Leave, endOfTryCatch);

      Action<ILProcessor> cleanup = il => {
        if (isStructEnumerator)
          il.Emit(OpCodes.Ldloca, enumerator);
        else
          il.Emit(OpCodes.Ldloc, enumerator);
        il.Emit(OpCodes.Call, enumeratorType.GetMethodOrThrow("Dispose", 0));
        il.Emit(OpCodes.Nop);
        il.Emit(OpCodes.Nop);
      };

      // The finally block must follow the try range exactly. TryEnd and HandlerStart are the same
      // instruction, and HandlerEnd is the first instruction after endfinally.
      var finallyStart = il.Create(OpCodes.Nop);
      il.Append(finallyStart);
      cleanup(il);
      il.Emit(OpCodes.Endfinally);
      il.Append(endOfTryCatch);

      // The handler is registered only after all instructions have been appended, so every
      // boundary instruction is already in the body.
      Body.ExceptionHandlers.Add(new ExceptionHandler(ExceptionHandlerType.Finally) {
        TryStart     = startIL,
        TryEnd       = finallyStart,
        HandlerStart = finallyStart,
        HandlerEnd   = endOfTryCatch,
      });
    }
  }


  /// <summary>
  /// Wraps either a fixed instruction list or a generator delegate. The implicit conversions make
  /// whichever source the caller has usable as a macro.
  /// </summary>
  internal struct ILMacroStruct : ILProcessorMacro {
    Instruction[]         instructions;
    Action<ILProcessor>         generator;
    public static implicit operator ILMacroStruct(Instruction[] instructions) => new ILMacroStruct { instructions = instructions, generator = null };
    public static implicit operator ILMacroStruct(Action<ILProcessor> generator) => new ILMacroStruct { instructions = null, generator = generator };
    /// <summary>
    /// Each instruction is copied rather than appended itself, because a Cecil instruction can
    /// belong to only one body. Operands are shared, so branch targets still point at the source
    /// instructions.
    /// </summary>
    public void Emit(ILProcessor il) {
      if (instructions != null)
        foreach (var instruction in instructions) {
          var copy = il.Create(OpCodes.Nop);
          copy.OpCode = instruction.OpCode;
          copy.Operand = instruction.Operand;
          il.Append(copy);
        }
      else
        generator(il);
    }
  }
}
