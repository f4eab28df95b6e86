/*
 * Holds per-method state while emitting IL into one Cecil method and hands out small reusable
 * instruction sequences built from it. Callers supply delegates that push the value, its address
 * and the write address. ValueGetter and TargetVariableAddr replace the current value getter or
 * target variable and restore it when the returned scope is disposed, so nested scopes must be
 * disposed in reverse order. Offset handling is a virtual hook: the base class has none, so
 * AddOffset pops a size pushed on the stack, while RpcMethodContext adds it to a local. Locals
 * made here are appended to the method body.
 */
using System;
using System.Collections.Generic;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;

namespace Fusion.CodeGen
{
  class MethodContext : IDisposable
  {
    // PUBLIC
    public Action<ILProcessor, TypeReference, ICustomAttributeProvider> LoadElementReaderWriterImpl;
    // PRIVATE
    private Action<ILProcessor>   _addressGetter;
    /// <summary>
    /// When true the runner is argument 0 itself; otherwise SimulationBehaviour's Runner getter is
    /// called on argument 0.
    /// </summary>
    private bool                  _runnerIsLdarg0;
    protected Action<ILProcessor> _valueGetter;
    protected Action<ILProcessor> _valueAddrGetter;
    
    
    /// <summary>
    /// Keyed by caller id plus the type's full name, so the same id with two different types gives
    /// two distinct locals.
    /// </summary>
    Dictionary<(string, string), VariableDefinition> _variables = new Dictionary<(string, string), VariableDefinition>();
    private TargetVariableAddrInfo _targetVariable;
    /// <summary>
    /// Set when GetTargetVariableAddrOrTemp hands out the target variable instead of a temporary;
    /// TargetVariableScope clears it for its span and restores the outer value afterwards.
    /// </summary>
    public bool                TargetAddrUsed { get; set; }

    public MethodContext(ILWeaverAssembly assembly, MethodDefinition method, 
      bool staticRunnerAccessor = false,
      Action<ILProcessor> addressGetter = null,
      Action<ILProcessor> valueGetter = null,
      Action<ILProcessor> valueAddrGetter = null
    ) {
      if (assembly == null)
        throw new ArgumentNullException(nameof(assembly));
      if (method == null)
        throw new ArgumentNullException(nameof(method));
      
      Assembly = assembly;
      Method   = method;
      
      _runnerIsLdarg0  = staticRunnerAccessor;
      _addressGetter   = addressGetter;
      _valueGetter     = valueGetter;
      _valueAddrGetter = valueAddrGetter;
    }

    public ILWeaverAssembly Assembly { get; private set; }

    /// <summary>
    /// AddOffsetMacro checks this to choose between updating an offset and discarding the size.
    /// </summary>
    public virtual bool HasOffset => false;

    public virtual bool IsWriteCompact => false;
    
    public MethodDefinition Method { get; private set; }
    
    public VariableDefinition AddVariable(TypeReference variableType)
    {
      var variable = new VariableDefinition(variableType);
      Method.Body.Variables.Add(variable);
      return variable;
    }

    public void Dispose() {
    }
    
    // MACROS

    public AddOffsetMacro AddOffset()
    {
      return new AddOffsetMacro(this);
    }

    public AddOffsetMacro AddOffset(int value)
    {
      // A constant size counts as aligned only when it is a multiple of 4: AddOffset(8) emits no
      // rounding, AddOffset(6) is rounded up to 8 when emitted.
      return new AddOffsetMacro(this, ILWeaverOpCodes.Ldc_I4(value), value % sizeof(int) == 0);
    }

    /// <summary>
    /// Rounds the int on top of the stack up to a multiple of 4 by adding 3 and clearing the low
    /// two bits: 5 becomes (5+3)&amp;~3 = 8, while 8 stays (8+3)&amp;~3 = 8.
    /// </summary>
    public ILMacroStruct AlignToWordSize()
    {
      return new[] {
        ILWeaverOpCodes.Ldc_I4(3),
        ILWeaverOpCodes.Add(),
        ILWeaverOpCodes.Ldc_I4(~3),
        ILWeaverOpCodes.And(),
      };
    }

    public ForLoopMacro For(Action<ILProcessor> start, Action<ILProcessor> stop, Action<ILProcessor, VariableDefinition> body)
    {
      return new ForLoopMacro(this, body, start, stop);
    }

    public VariableDefinition GetOrCreateVariable(string id, TypeReference type, ILProcessor il = null)
    {
      // Only the first call for a key creates the local and, if il is given, zero-initialises it;
      // later calls return it without emitting anything.
      if (_variables.TryGetValue((id, type.FullName), out var variable))
      {
        return variable;
      }
      
      variable = CreateVariable(type, il);
      _variables.Add((id, type.FullName), variable);

      return variable;
    }

    /// <summary>
    /// With il null the local is only declared; otherwise it is explicitly zeroed, appended at the
    /// end or inserted before the given instruction.
    /// </summary>
    public VariableDefinition CreateVariable(TypeReference type, ILProcessor il = null, Instruction before = null)
    {
      var variable = new VariableDefinition(type);
      Method.Body.Variables.Add(variable);
      
      // empty init
      if (il != null)
      {
        if (before == null)
        {
          // Value types are cleared in place through their address with initobj; reference-type
          // locals get null stored.
          if (type.IsValueType)
          {
            il.Append(ILWeaverOpCodes.Ldloca(variable));
            il.Append(ILWeaverOpCodes.Initobj(type));
          }
          else
          {
            il.Append(ILWeaverOpCodes.Ldnull());
            il.Append(ILWeaverOpCodes.Stloc(variable));
          }
        }
        else
        {
          if (type.IsValueType)
          {
            // Each InsertBefore puts its instruction directly before the anchor, so inserting
            // ldloca and then initobj keeps them in that order.
            il.InsertBefore(before, ILWeaverOpCodes.Ldloca(variable));
            il.InsertBefore(before, ILWeaverOpCodes.Initobj(type));
          }
          else
          {
            il.InsertBefore(before, ILWeaverOpCodes.Ldnull());
            il.InsertBefore(before, ILWeaverOpCodes.Stloc(variable));
          }
        }
      }
      
      return variable;
    }

    /// <summary>
    /// Returns the address delegate from the constructor, which may be null; RpcMethodContext
    /// overrides this with a computed address.
    /// </summary>
    public virtual ILMacroStruct LoadAddress() => _addressGetter;

    public virtual ILMacroStruct LoadElementReaderWriter(TypeReference type, ICustomAttributeProvider member)
    {
      // The implementation delegate is read when the macro is emitted, not when it is created, so
      // it only needs to be assigned by then.
      return new Action<ILProcessor>(il => { LoadElementReaderWriterImpl(il, type, member); });
    }

    public ILMacroStruct LoadFixedBufferAddress(FieldDefinition fixedBufferField)
    {
      return new Action<ILProcessor>(il =>
      {
        // The buffer's element field is taken as the first field of the fixed buffer's struct
        // type; its address is the start of the buffer.
        var field = fixedBufferField.FieldType.Resolve().Fields[0];
        
        // create a field pointer (not pinned)
        int ptrVariableIndex = il.Body.Variables.Count;
        // Each emission adds a fresh native pointer local and a pinned by-ref local, each indexed
        // by the variable count just before it was added.
        il.Body.Variables.Add(new VariableDefinition(field.FieldType.MakePointerType()));
        
        // create a pinned reference to get the address of the fixed buffer statically
        int refVariableIndex = il.Body.Variables.Count;
        il.Body.Variables.Add(new VariableDefinition(field.FieldType.MakeByReferenceType().MakePinnedType()));
        
        il.Append(ILWeaverOpCodes.Ldflda(fixedBufferField));
        il.Append(ILWeaverOpCodes.Ldflda(field));            // indirect field address, fetch value
        // Holding the field address in a pinned local keeps the object from moving while the
        // pointer taken from it is in use.
        il.Append(ILWeaverOpCodes.Stloc(il.Body, refVariableIndex));
        
        // keep pinned reference, get pointer into variable
        il.Append(ILWeaverOpCodes.Ldloc(il.Body, refVariableIndex));
        // conv.u turns the managed reference into an unmanaged pointer, which is stored and then
        // pushed again as the macro's result.
        il.Append(ILWeaverOpCodes.Conv_U());
        il.Append(ILWeaverOpCodes.Stloc(il.Body, ptrVariableIndex));
        
        il.Append(ILWeaverOpCodes.Ldloc(il.Body, ptrVariableIndex));
      });
    }

    public ILMacroStruct LoadRunner()
    {
      return _runnerIsLdarg0
        ? new[] { ILWeaverOpCodes.Ldarg_0() }
        : new[] { ILWeaverOpCodes.Ldarg_0(), ILWeaverOpCodes.Call(Assembly.SimulationBehaviour.GetGetterOrThrow("Runner")) };
    }

    public virtual ILMacroStruct LoadValue() => _valueGetter;

    public virtual ILMacroStruct LoadValueAddr() => _valueAddrGetter;
    
    public bool HasValueGetter     => _valueGetter != null;
    public bool HasValueAddrGetter => _valueAddrGetter != null;

    public ValueGetterScope ValueGetter(Action<ILProcessor> valueGetter)
    {
      return new ValueGetterScope(this, valueGetter);
    }

    /// <summary>
    /// The new getter receives the getter active at this moment, so it can wrap it, for example
    /// load the outer value and then a field of it.
    /// </summary>
    public ValueGetterScope ValueGetter(Action<ILProcessor,Action<ILProcessor>> valueGetter)
    {
      var parent = _valueGetter;
      return new ValueGetterScope(this, il => valueGetter(il, parent));
    }

    public LoadVariableAddressMacro GetTargetVariableAddrOrTemp(TypeReference type, ILProcessor il, out VariableDefinition variable, Instruction before = null)
    {
      // A temporary is created when no target is set or its type differs from the requested one;
      // the out variable is non-null only in that case, so null means the target was used
      // directly.
      if (_targetVariable.Variable == null || !_targetVariable.Type.IsSame(type))
      {
        variable = CreateVariable(type, il, before);
        return new LoadVariableAddressMacro(variable, null, null);
      }
      else
      {
        TargetAddrUsed = true;
        variable       = null;
        // With an index variable this loads an array element's address; without one, the plain
        // local's address.
        return new LoadVariableAddressMacro(_targetVariable.Variable, _targetVariable.IndexVariable, _targetVariable.Type);
      }
    }

    public TargetVariableScope TargetVariableAddr(VariableDefinition variable)
    {
      return new TargetVariableScope(this, new TargetVariableAddrInfo(variable));
    }

    public TargetVariableScope TargetVariableAddr(VariableDefinition arrayVariable, VariableDefinition indexVariable, TypeReference type)
    {
      return new TargetVariableScope(this, new TargetVariableAddrInfo(arrayVariable, indexVariable, type));
    }

    public ILMacroStruct VerifyRawNetworkUnwrap(TypeReference type, int maxByteCount)
    {
      // The one-parameter ReadWriteUtils method is instantiated for the given type, and
      // maxByteCount is pushed as its argument.
      var method = new GenericInstanceMethod(Assembly.ReadWriteUtils.GetMethod("VerifyRawNetworkUnwrap", argsCount: 1));
      method.GenericArguments.Add(type);
      return new[] {
        ILWeaverOpCodes.Ldc_I4(maxByteCount),
        ILWeaverOpCodes.Call(method),
      };
    }

    public ILMacroStruct VerifyRawNetworkWrap(TypeReference type, int maxByteCount)
    {
      var method = new GenericInstanceMethod(Assembly.ReadWriteUtils.GetMethod("VerifyRawNetworkWrap", argsCount: 1));
      method.GenericArguments.Add(type);
      return new[] {
        ILWeaverOpCodes.Ldc_I4(maxByteCount),
        ILWeaverOpCodes.Call(method),
      };
    }

    /// <summary>
    /// Hooks around the size on the stack; empty here because the base context keeps no offset.
    /// </summary>
    protected virtual void EmitAddOffsetAfter(ILProcessor il)
    {
    }

    protected virtual void EmitAddOffsetBefore(ILProcessor il)
    {
    }

    public readonly struct AddOffsetMacro : ILProcessorMacro
    {
      public readonly MethodContext  Context;
      public readonly Instruction    Instruction;
      public readonly bool           IsAligned;

      public AddOffsetMacro(MethodContext context, Instruction instruction = null, bool isAligned = false)
      {
        Context     = context;
        Instruction = instruction;
        IsAligned   = isAligned;
      }
      
      /// <summary>
      /// With an offset, a size already on the stack is aligned first and then wrapped by the
      /// before and after hooks, while a constant size is pushed between the hooks and aligned
      /// unless marked aligned. Without an offset, a size on the stack is popped and a constant
      /// size emits nothing.
      /// </summary>
      public void Emit(ILProcessor il)
      {
        if (Context.HasOffset)
        {
          if (Instruction == null && !IsAligned)
          {
            il.AppendMacro(Context.AlignToWordSize());
          }

          Context.EmitAddOffsetBefore(il);
          if (Instruction != null)
          {
            il.Append(Instruction);
            if (!IsAligned)
            {
              il.AppendMacro(Context.AlignToWordSize());
            }
          }
          Context.EmitAddOffsetAfter(il);
        }
        else
        {
          if (Instruction == null)
          {
            il.Append(ILWeaverOpCodes.Pop());
          }
        }
      }
    }
    
    public readonly struct TargetVariableAddrInfo
    {
      public readonly VariableDefinition Variable;
      public readonly VariableDefinition IndexVariable;
      public readonly TypeReference      Type;

      public TargetVariableAddrInfo(VariableDefinition variable)
      {
        Variable      = variable;
        IndexVariable = null;
        Type          = variable.VariableType;
      }
      
      public TargetVariableAddrInfo(VariableDefinition variable, VariableDefinition indexVariable, TypeReference elementType)
      {
        Variable      = variable;
        IndexVariable = indexVariable;
        Type          = elementType;
      }
    }

    public readonly struct ForLoopMacro : ILProcessorMacro
    {
      public readonly MethodContext                    Context;
      public readonly Action<ILProcessor, VariableDefinition> Generator;
      public readonly Action<ILProcessor>              Start;
      public readonly Action<ILProcessor>              Stop;

      public ForLoopMacro(MethodContext context, Action<ILProcessor, VariableDefinition> generator,
        Action<ILProcessor> start, Action<ILProcessor> stop)
      {
        Context   = context;
        Generator = generator;
        Start     = start;
        Stop      = stop;
      }

      /// <summary>
      /// Emits i = start; goto cond; body: generator(i); i = i + 1; cond: if (i &lt; stop) goto
      /// body. With start 0 and stop 3 the body runs for i = 0, 1, 2, and not at all when stop
      /// &lt;= start; each loop gets its own int counter.
      /// </summary>
      public void Emit(ILProcessor il)
      {
        var body = Context.Method.Body;
        
        var iVariableIndex    = body.Variables.Count;
        var iVariableInt      = new VariableDefinition(Context.Assembly.Import(typeof(int)));
        body.Variables.Add(iVariableInt);
        
        Start.Invoke(il);
        
        il.Append(ILWeaverOpCodes.Stloc(body, iVariableIndex));
        
        var loopCondition =  ILWeaverOpCodes.Ldloc(body, iVariableIndex);
        
        // Short branches only reach a signed byte offset, so long branches are used, since a large
        // generated body may be out of that range.
        il.Append(Instruction.Create(OpCodes.Br, loopCondition));
        
        // The nop gives the backward branch a fixed target before the body's instructions are
        // emitted.
        var loopBody      =  il.AppendReturn(ILWeaverOpCodes.Nop()); // loop body
        
        Generator(il, iVariableInt);
        
        il.Append(ILWeaverOpCodes.Ldloc(body, iVariableIndex));
        il.Append(ILWeaverOpCodes.Ldc_I4(1));
        il.Append(ILWeaverOpCodes.Add());
        il.Append(ILWeaverOpCodes.Stloc(body, iVariableIndex));
        
        il.Append(loopCondition);
        
        Stop(il);
        
        // blt is a signed compare, so the loop repeats while i < stop.
        il.Append(Instruction.Create(OpCodes.Blt, loopBody));
      }
    }

    public struct ValueGetterScope : IDisposable
    {
      MethodContext _context;
      Action<ILProcessor> _oldValueGetter;
      
      public ValueGetterScope(MethodContext context, Action<ILProcessor> valueGetter)
      {
        _context = context;
        // Saving the current getter makes scopes nest: disposing restores exactly what was active
        // when this scope began.
        _oldValueGetter = context._valueGetter;
        context._valueGetter = valueGetter;
      }

      public void Dispose()
      {
        _context._valueGetter = _oldValueGetter;
      }
    }

    public struct TargetVariableScope : IDisposable
    {
      MethodContext             _context;
      TargetVariableAddrInfo _oldTargetVariable;
      bool                      _wasUsed;

      public TargetVariableScope(MethodContext context, TargetVariableAddrInfo variable)
      {
        _context            = context;
        _oldTargetVariable  = context._targetVariable;
        // The outer used flag is saved and cleared, so inside the scope TargetAddrUsed reports
        // only uses of this target; disposing restores both outer values.
        _wasUsed            = context.TargetAddrUsed;
        
        context._targetVariable = variable;
        context.TargetAddrUsed  = false;
      }

      public void Dispose()
      {
        _context._targetVariable = _oldTargetVariable;
        _context.TargetAddrUsed  = _wasUsed;
      }
    }

    public struct LoadVariableAddressMacro : ILProcessorMacro
    {
      private VariableDefinition _variable;
      private VariableDefinition _index;
      private TypeReference      _elemType;

      public LoadVariableAddressMacro(VariableDefinition variable, VariableDefinition index, TypeReference elemType)
      {
        _variable   = variable;
        _index      = index;
        _elemType   = elemType;
      }

      void ILProcessorMacro.Emit(ILProcessor il)
      {
        if (_index == null)
        {
          // Without an index the variable itself is the target and its own address is taken.
          il.Append(ILWeaverOpCodes.Ldloca(_variable));
        }
        else
        {
          il.Append(ILWeaverOpCodes.Ldloc(_variable));
          il.Append(ILWeaverOpCodes.Ldloc(_index));
          // Loads the array and the index, and ldelema then yields the address of that element of
          // type _elemType.
          il.Append(ILWeaverOpCodes.Ldelema(_elemType));
        }
      }
    }
  }
}
