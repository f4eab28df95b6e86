/*
 * Method context for RPC code: data is addressed through a base-pointer local plus a running
 * byte-offset local, and an invoke-info local records the local and send outcomes.
 */
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace Fusion.CodeGen {
  class RpcMethodContext : MethodContext {
    public VariableDefinition DataVariable;
    public VariableDefinition OffsetVariable;
    public VariableDefinition RpcInvokeInfoVariable;

    public override bool HasOffset => true;
    public override bool IsWriteCompact => Method.Name == "Write";

    /// <summary>
    /// The current position is DataVariable + OffsetVariable, recomputed on every emit.
    /// </summary>
    public override ILMacroStruct LoadAddress() {
      return new ILMacroStruct(
        il => il.Emit(OpCodes.Ldloc, DataVariable),
        il => il.Emit(OpCodes.Ldloc, OffsetVariable),
        il => il.Emit(OpCodes.Add)
      );
    }

    /// <summary>
    /// When emitIf is false, returns a default macro instead of the store.
    /// </summary>
    public ILMacroStruct SetRpcInvokeInfoStatus(bool emitIf, RpcLocalInvokeResult reason) {
      if (!emitIf) return default;

      return new ILMacroStruct(
        il => il.Emit(OpCodes.Ldloc, RpcInvokeInfoVariable),
        il => il.Emit(OpCodes.Ldc_I4, (int)reason),
        il => il.Emit(OpCodes.Stfld, Assembly.InvokeInfoLocalResultField)
      );
    }

    public ILMacroStruct SetRpcInvokeInfoStatus(RpcSendCullResult reason) {
      return new ILMacroStruct(
        il => il.Emit(OpCodes.Ldloc, RpcInvokeInfoVariable),
        il => il.Emit(OpCodes.Ldc_I4, (int)reason),
        il => il.Emit(OpCodes.Stfld, Assembly.InvokeInfoSendCullResultField)
      );
    }

    /// <summary>
    /// Together with the before hook, these make AddOffset(n) emit OffsetVariable = OffsetVariable
    /// + n.
    /// </summary>
    protected override void EmitAddOffsetAfter(ILProcessor il) {
      il.Emit(OpCodes.Stloc, OffsetVariable);
    }

    protected override void EmitAddOffsetBefore(ILProcessor il) {
      il.Emit(OpCodes.Ldloc, OffsetVariable);
    }
  }
}
