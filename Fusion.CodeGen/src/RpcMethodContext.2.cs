/*
 * Specialises MethodContext for RPC methods, where data is written at DataVariable plus a running
 * OffsetVariable. The three variables are public fields left unset by the constructor, so they
 * must be assigned before macros that load them are emitted. AddOffset here adds the aligned size
 * to OffsetVariable. SetRpcInvokeInfoStatus records an outcome in the invoke-info local when there
 * is one.
 */
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace Fusion.CodeGen
{
  class RpcMethodContext : MethodContext 
  {
    public VariableDefinition DataVariable;
    public VariableDefinition OffsetVariable;
    public VariableDefinition RpcInvokeInfoVariable;

    public RpcMethodContext(ILWeaverAssembly asm, MethodDefinition definition, bool staticRunnerAccessor) : 
      base(asm, definition, staticRunnerAccessor)
    {
    }

    public override bool HasOffset => true;

    public override bool IsWriteCompact => true;

    /// <summary>
    /// Write address is DataVariable + OffsetVariable, the current position in the buffer.
    /// </summary>
    public override ILMacroStruct LoadAddress()
    {
      return new[] {
        ILWeaverOpCodes.Ldloc(DataVariable),
        ILWeaverOpCodes.Ldloc(OffsetVariable),
        ILWeaverOpCodes.Add(),
      };
    }

    public ILMacroStruct SetRpcInvokeInfoStatus(bool emitIf, RpcLocalInvokeResult reason)
    {
      // Emits nothing when there is no invoke-info local or emitIf is false; otherwise stores the
      // enum value in its LocalInvokeResult field.
      return RpcInvokeInfoVariable == null || !emitIf ? new Instruction[0] : new[] {
        ILWeaverOpCodes.Ldloca(RpcInvokeInfoVariable),
        ILWeaverOpCodes.Ldc_I4((int)reason),
        ILWeaverOpCodes.Stfld(Assembly.RpcInvokeInfo.GetFieldOrThrow("LocalInvokeResult")),
      };
    }
    
    public ILMacroStruct SetRpcInvokeInfoStatus(RpcSendCullResult reason)
    {
      return RpcInvokeInfoVariable == null ? new Instruction[0] : new[] {
        ILWeaverOpCodes.Ldloca(RpcInvokeInfoVariable),
        ILWeaverOpCodes.Ldc_I4((int)reason),
        ILWeaverOpCodes.Stfld(Assembly.RpcInvokeInfo.GetFieldOrThrow("SendCullResult")),
      };
    }

    /// <summary>
    /// Together with the before hook this makes offset = offset + size: load offset, the size is
    /// pushed in between, add, store.
    /// </summary>
    protected override void EmitAddOffsetAfter(ILProcessor il)
    {
      il.Append(ILWeaverOpCodes.Add());
      il.Append(ILWeaverOpCodes.Stloc(OffsetVariable));
    }

    protected override void EmitAddOffsetBefore(ILProcessor il)
    {
      il.Append(ILWeaverOpCodes.Ldloc(OffsetVariable));
    }
  }
}
