/*
 * Declares the logging contract, the contract for reusable IL snippets that emit into an
 * ILProcessor, and a plain data record that links a wrapper type to its target type and conversion
 * methods.
 */
using System;
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace Fusion.CodeGen {
  public interface ILWeaverLogger {
    void Log(LogLevel logType, string message, string filePath, int lineNumber);
    void Log(Exception ex);
  }

  public interface ILProcessorMacro
  {
      void Emit(ILProcessor il);
  }

  public class NetworkTypeWrapInfo {
    public NetworkTypeInfo        WrapperTypeInfo;
    public TypeReference          WrapperType;
    public TypeReference          TargetType;
    public MethodReference        WrapMethod;
    public MethodReference        UnwrapMethod;
    public bool                   WrapNeedsRunner;
    public bool                   UnwrapNeedsRunner;
    public bool                   UnwrapByRef;
  }
}
