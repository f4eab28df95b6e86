/*
 * Carries the per-method state that the weaver consults while emitting IL into one method. This
 * state covers how to push the current value or its address, which local a result is written
 * through, and, for contexts whose HasOffset is true, a running byte offset advanced by AddOffset.
 * Temporary state is pushed with using-scopes (ValueGetter, TargetVariableAddr) that save the
 * previous state and restore it on Dispose, so nested emitters see the innermost setting. Most
 * helpers return macros built from emit actions, which write nothing until Emit is given an
 * ILProcessor.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace Fusion.CodeGen {
  internal class MethodContext : IDisposable {

    /// <summary>
    /// Invoked only when a LoadElementReaderWriter macro is emitted, so it must be assigned by
    /// then.
    /// </summary>
    public System.Action<ILProcessor, TypeReference, ICustomAttributeProvider> LoadElementReaderWriterImpl;

    /// <summary>
    /// _valueGetter is swapped in and out by ValueGetterScope; LoadValue falls back to
    /// _valueAddrGetter when it is null.
    /// </summary>
    protected Action<ILProcessor>  _valueGetter;
    protected Action<ILProcessor>  _valueAddrGetter;

    /// <summary>
    /// The target local of the innermost TargetVariableScope, and whether an emitter has claimed it
    /// there; that scope saves and restores both.
    /// </summary>
    private TargetVariableAddrInfo _targetVariableAddr;
    private bool                   _targetAddrUsed;

    public ILWeaverAssembly Assembly { get; }
    public virtual bool HasOffset => false;
    public virtual bool IsWriteCompact => false;
    public MethodDefinition Method { get; }

    public VariableDefinition AddVariable(TypeReference variableType) {
      var variable = new VariableDefinition(variableType);
      Method.Body.Variables.Add(variable);
      return variable;
    }

    public void Dispose() {
    }

    /// <summary>
    /// Without an argument, the amount to add must already be on the stack when the macro is
    /// emitted; AddOffset(n) pushes n itself.
    /// </summary>
    public AddOffsetMacro AddOffset() => new AddOffsetMacro(this, null, false);
    public AddOffsetMacro AddOffset(int value) => new AddOffsetMacro(this, Instruction.Create(OpCodes.Ldc_I4, value), false);

    /// <summary>
    /// Rounds the offset up to a multiple of four as (offset + 3) &amp; ~3, between the load and
    /// store hooks: 5 becomes 8, and 8 stays 8.
    /// </summary>
    public ILMacroStruct AlignToWordSize() {
      return new ILMacroStruct(
        il => EmitAddOffsetBefore(il),
        il => il.Emit   (OpCodes.Ldc_I4_3),
        il => il.Emit   (OpCodes.Add),
        il => il.Emit   (OpCodes.Ldc_I4_3),
        il => il.Emit   (OpCodes.Not),
        il => il.Emit   (OpCodes.And),
        il => EmitAddOffsetAfter(il)
      );
    }

    public ForLoopMacro For(Action<ILProcessor> start, Action<ILProcessor> stop, Action<ILProcessor, VariableDefinition> body) {
      return new ForLoopMacro(this, body, start, stop);
    }

    /// <summary>
    /// Looks up id on il's method, or on Method when il is null; type is used only when no local is
    /// cached yet.
    /// </summary>
    public VariableDefinition GetOrCreateVariable(string id, TypeReference type, ILProcessor il = null) {
      VariableDefinition result;
      var method = (il?.Body.Method) ?? Method;
      if (method.TryGetCachedVariable(id, out result)) {
        return result;
      }

      result = CreateVariable(type, il);
      method.CacheVariable(id, result);
      return result;
    }

    /// <summary>
    /// When il is given, also inserts a Nop before before, or before the first instruction when
    /// before is null; in that case an empty body throws from First.
    /// </summary>
    public VariableDefinition CreateVariable(TypeReference type, ILProcessor il = null, Instruction before = null) {
      var result = new VariableDefinition(type);
      (il?.Body.Method ?? Method).Body.Variables.Add(result);
      il?.InsertBefore(before ?? il.Body.Instructions.First(), Instruction.Create(OpCodes.Nop));
      return result;
    }

    public virtual ILMacroStruct LoadAddress() {
      return LoadValueAddr();
    }

    public virtual ILMacroStruct LoadElementReaderWriter(TypeReference type, ICustomAttributeProvider member) {
      return new ILMacroStruct(il => LoadElementReaderWriterImpl(il, type, member));
    }

    public ILMacroStruct LoadFixedBufferAddress(FieldDefinition fixedBufferField) {
      var elementField = fixedBufferField.FieldType.Resolve().Fields.First();

      return new ILMacroStruct(
        (il) => LoadAddress().Emit(il),
        (il) => il.Emit(OpCodes.Ldflda, fixedBufferField),
        (il) => il.Emit(OpCodes.Ldflda, fixedBufferField.Module.ImportReference(elementField))
      );
    }

    /// <summary>
    /// With no getter on NetworkRunnerProperty it pushes null; otherwise it pushes argument 2 and
    /// calls the getter with it.
    /// </summary>
    public ILMacroStruct LoadRunner() {
      return new ILMacroStruct(il => {
        if (Assembly.NetworkRunnerProperty.GetMethod == null) {
          il.Emit(OpCodes.Ldnull);
        } else {
          il.Emit(OpCodes.Ldarg_2);
          il.Emit(OpCodes.Call, Assembly.NetworkRunnerProperty.GetMethod);
        }
      });
    }

    /// <summary>
    /// Captures the current getter when called, not when emitted; without one, it yields the
    /// address getter instead of a value.
    /// </summary>
    public virtual ILMacroStruct LoadValue() {
      if (_valueGetter != null) {
        return new ILMacroStruct(_valueGetter);
      }
      return LoadValueAddr();
    }

    public virtual ILMacroStruct LoadValueAddr() {
      Assert.Always(_valueAddrGetter != null);
      return new ILMacroStruct(_valueAddrGetter);
    }

    public bool HasValueGetter => _valueGetter != null;
    public bool HasValueAddrGetter => _valueAddrGetter != null;

    public ValueGetterScope ValueGetter(Action<ILProcessor> valueGetter) {
      return new ValueGetterScope(this, valueGetter);
    }

    /// <summary>
    /// Hands the getter active now to the new one, so the new getter can emit the outer value and
    /// then work on it.
    /// </summary>
    public ValueGetterScope ValueGetter(System.Action<ILProcessor, Action<ILProcessor>> valueGetter) {
      var previousGetter = _valueGetter;
      return new ValueGetterScope(this, il => valueGetter(il, previousGetter));
    }

    /// <summary>
    /// Inside a TargetVariableAddr scope, returns that scope's local, with its index and element
    /// type for array targets, and marks it used. Outside a scope, it creates a temp of type in
    /// Method and loads the temp's address.
    /// </summary>
    public LoadVariableAddressMacro GetTargetVariableAddrOrTemp(TypeReference type, ILProcessor il, out VariableDefinition variable, Instruction before = null) {
      variable = _targetVariableAddr.Variable ?? CreateVariable(type);
      // Force usage of current variable until end of scope.
      if (_targetVariableAddr.Variable != null) {
        TargetAddrUsed = true;
      }

      return new LoadVariableAddressMacro(variable, _targetVariableAddr.IndexVariable, _targetVariableAddr.Type);
    }

    public TargetVariableScope TargetVariableAddr(VariableDefinition variable) {
      return new TargetVariableScope(this, new TargetVariableAddrInfo(variable));
    }

    public TargetVariableScope TargetVariableAddr(VariableDefinition arrayVariable, VariableDefinition indexVariable, TypeReference type) {
      return new TargetVariableScope(this, new TargetVariableAddrInfo(arrayVariable, indexVariable, type));
    }

    /// <summary>
    /// ORs into the flag, so once true it stays true until the scope's Dispose restores the outer
    /// value; setting it requires an active target.
    /// </summary>
    public bool TargetAddrUsed {
      set {
        Assert.Check(_targetVariableAddr.Variable != null, "value variable required");
        _targetAddrUsed |= value;
      }
      get {
        return _targetAddrUsed;
      }
    }

    /// <summary>
    /// The address from LoadAddress stays on the stack under the size test, so on success the
    /// following code receives it. With a sizeof of 12 and a maximum of 16 it branches to sizeOk;
    /// with 20 against 16 it throws InvalidOperationException.
    /// </summary>
    public ILMacroStruct VerifyRawNetworkUnwrap(TypeReference type, int maxByteCount) {
      return new ILMacroStruct(il => {
        var sizeOk = Instruction.Create(OpCodes.Nop);
        LoadAddress().Emit(il);
        // check size of type
        il.Emit(OpCodes.Sizeof, type);
        il.Emit(OpCodes.Ldc_I4, maxByteCount);
        il.Emit(OpCodes.Ble, sizeOk);
        il.Emit(OpCodes.Ldstr, "Invalid NetworkStruct size");
        il.Emit(OpCodes.Newobj, Assembly.Import(() => new InvalidOperationException(default(string))));
        il.Emit(OpCodes.Throw);
        il.Append(sizeOk);
      });
    }

    /// <summary>
    /// Same test, but the value address from LoadValueAddr is what stays on the stack.
    /// </summary>
    public ILMacroStruct VerifyRawNetworkWrap(TypeReference type, int maxByteCount) {
      return new ILMacroStruct(il => {
        var sizeOk = Instruction.Create(OpCodes.Nop);
        LoadValueAddr().Emit(il);
        // check size of type
        il.Emit(OpCodes.Sizeof, type);
        il.Emit(OpCodes.Ldc_I4, maxByteCount);
        il.Emit(OpCodes.Ble, sizeOk);
        il.Emit(OpCodes.Ldstr, "Invalid NetworkStruct size");
        il.Emit(OpCodes.Newobj, Assembly.Import(() => new InvalidOperationException(default(string))));
        il.Emit(OpCodes.Throw);
        il.Append(sizeOk);
      });
    }

    protected virtual void EmitAddOffsetAfter(ILProcessor il) {
    }
    protected virtual void EmitAddOffsetBefore(ILProcessor il) {
    }

    public readonly struct AddOffsetMacro : ILProcessorMacro {
      public readonly MethodContext Context;
      public readonly Instruction Instruction;
      public readonly bool IsAligned;

      public AddOffsetMacro(MethodContext context, Instruction instruction = null, bool isAligned = false) {
        Context = context;
        Instruction = instruction;
        IsAligned = isAligned;
      }

      /// <summary>
      /// Emits nothing unless HasOffset is true. With hooks that load and store an offset local,
      /// AddOffset(8) emits: load offset, 8, add, store offset, so an offset of 12 becomes 20.
      /// IsAligned aligns the offset first.
      /// </summary>
      public void Emit(ILProcessor il) {
        if (Context.HasOffset == false) {
          return;
        }

        if (IsAligned)
          Context.AlignToWordSize().Emit(il);

        Context.EmitAddOffsetBefore(il);

        if (Instruction != null)
          il.Append(Instruction);

        il.Emit(OpCodes.Add);

        Context.EmitAddOffsetAfter(il);
      }
    }

    public readonly struct TargetVariableAddrInfo {
      public readonly VariableDefinition Variable;
      public readonly VariableDefinition IndexVariable;
      public readonly TypeReference Type;
      public TargetVariableAddrInfo(VariableDefinition variable) {
        Variable = variable;
        IndexVariable = null;
        Type = null;
      }
      public TargetVariableAddrInfo(VariableDefinition variable, VariableDefinition indexVariable, TypeReference elementType) {
        Variable = variable;
        IndexVariable = indexVariable;
        Type = elementType;
      }
    }

    public readonly struct ForLoopMacro : ILProcessorMacro {
      public readonly MethodContext Context;
      public readonly System.Action<ILProcessor, VariableDefinition> Generator;
      public readonly System.Action<ILProcessor> Start;
      public readonly System.Action<ILProcessor> Stop;

      public ForLoopMacro(MethodContext context, System.Action<ILProcessor, VariableDefinition> generator, System.Action<ILProcessor> start, System.Action<ILProcessor> stop) {
        Context = context;
        Generator = generator;
        Start = start;
        Stop = stop;
      }

      /// <summary>
      /// The test sits at the bottom and is reached by an initial jump, so with start 3 and stop 3
      /// the body never runs. Stop is re-evaluated on each pass, and Blt compares signed values.
      /// </summary>
      public void Emit(ILProcessor il) {

        Assert.Always(Start != null);
        Assert.Always(Stop != null);

        // Each loop gets its own index local, so nested ForLoopMacros in the same method keep
        // separate counters.
        var index = Context.CreateVariable(Context.Assembly.IntType, il);
        var body = il.Create(OpCodes.Nop);
        var test = il.Create(OpCodes.Nop);
        Start(il);
        il.Emit(OpCodes.Stloc, index);
        il.Emit(OpCodes.Br, test);
        il.Append(body);
        // The generator must leave the stack balanced, because the increment follows immediately.
        Generator(il, index);
        il.Emit(OpCodes.Ldloc, index);
        il.Emit(OpCodes.Ldc_I4_1);
        il.Emit(OpCodes.Add);
        il.Emit(OpCodes.Stloc, index);
        il.Append(test);
        il.Emit(OpCodes.Ldloc, index);
        Stop(il);
        il.Emit(OpCodes.Blt, body);
      }
    }

    /// <summary>
    /// Dispose restores the previous getter, so nested scopes must be disposed innermost first.
    /// </summary>
    public struct ValueGetterScope : IDisposable {
      private MethodContext _context;
      private Action<ILProcessor> _oldValueGetter;
      public ValueGetterScope(MethodContext context, Action<ILProcessor> valueGetter) {
        _context = context;
        _oldValueGetter = context._valueGetter;
        context._valueGetter = valueGetter;
      }
      public void Dispose() {
        _context._valueGetter = _oldValueGetter;
      }
    }

    /// <summary>
    /// Installs a target with a cleared used flag. Dispose asserts that the target was claimed
    /// through TargetAddrUsed, then restores the outer target and flag.
    /// </summary>
    public struct TargetVariableScope : IDisposable {
      private MethodContext _context;
      private TargetVariableAddrInfo _oldTargetVariable;
      private bool _wasUsed;

      public TargetVariableScope(MethodContext context, TargetVariableAddrInfo variable) {
        _context = context;
        _oldTargetVariable = context._targetVariableAddr;
        _wasUsed = context._targetAddrUsed;
        context._targetVariableAddr = variable;
        context._targetAddrUsed = false;
      }

      public void Dispose() {
        Assert.Check(_context._targetAddrUsed, "var address was not used");
        _context._targetVariableAddr = _oldTargetVariable;
        _context._targetAddrUsed = _wasUsed;
      }
    }

    public struct LoadVariableAddressMacro : ILProcessorMacro {
      VariableDefinition _variable;
      VariableDefinition _index;
      TypeReference      _elemType;

      public LoadVariableAddressMacro(VariableDefinition variable, VariableDefinition index, TypeReference elemType) {
        _variable  = variable;
        _index     = index;
        _elemType  = elemType;
      }

      /// <summary>
      /// With an index local, the target is an array element, loaded with ldelema on the array and
      /// index; otherwise the macro pushes the local's own address.
      /// </summary>
      void ILProcessorMacro.Emit(ILProcessor il) {
        Assert.Always(_variable != null);
        if (_index != null) {
          Assert.Always(_elemType != null);
          il.Emit(OpCodes.Ldloc, _variable);
          il.Emit(OpCodes.Ldloc, _index);
          il.Emit(OpCodes.Ldelema, _elemType);
        } else {
          il.Emit(OpCodes.Ldloca, _variable);
        }
      }
    }
  }
}
