/*
 * Logs through whatever ILLog.Logger holds at call time, so the host must set it first. Each
 * message gets "at file:line", taken from the caller or, in the Warn overloads, from a method's or
 * property accessor's sequence point. Debug calls compile away unless FUSION_WEAVER_DEBUG is
 * defined. The Scope methods return a LogScope whose Dispose is empty.
 */
namespace Fusion.CodeGen {
  using System;
  using System.Runtime.CompilerServices;
  using System.Diagnostics;
  using Mono.Cecil;
  using Mono.Cecil.Cil;

  public sealed class ILWeaverLog {
    public ILWeaverLogger Logger => ILLog.Logger;

    /// <summary>
    /// Logs only when condition is false. It logs at Error level, which under Process discards the
    /// woven assembly.
    /// </summary>
    public void AssertMessage(bool condition, string message, [CallerFilePath] string filePath = null, [CallerLineNumber] int lineNumber = 0) {

      if (!condition)
        Logger.Log(LogLevel.Error, $"{message}{Environment.NewLine}at {filePath}:{lineNumber}", filePath, lineNumber);
    }

    public void Assert(bool condition, [CallerFilePath] string filePath = null, [CallerLineNumber] int lineNumber = 0) {

      if (!condition)
        Logger.Log(LogLevel.Error, $"Failed assert\nat {filePath}:{lineNumber}", filePath, lineNumber);
    }

    [Conditional("FUSION_WEAVER_DEBUG")]
    public void Debug(string message, [CallerFilePath] string filePath = null, [CallerLineNumber] int lineNumber = 0) {
      Logger.Log(LogLevel.Debug, $"{message}{Environment.NewLine}at {filePath}:{lineNumber}", filePath, lineNumber);
    }
    /// <summary>
    /// A method with a sequence point overrides the caller's file and line, so the warning points
    /// at user source.
    /// </summary>
    public void Warn(MethodDefinition method, string message, [CallerFilePath] string filePath = null, [CallerLineNumber] int lineNumber = 0) {
      if (method.HasSequencePoint())
        method.GetSequencePoint(out filePath, out lineNumber);
      Logger.Log(LogLevel.Warn, $"{message}{Environment.NewLine}at {filePath}:{lineNumber}", filePath, lineNumber);
    }
    /// <summary>
    /// The setter's location is preferred, and the getter's is used only when the setter has no
    /// sequence point.
    /// </summary>
    public void Warn(PropertyDefinition property, string message, [CallerFilePath] string filePath = null, [CallerLineNumber] int lineNumber = 0) {
      if (property.SetMethod?.HasSequencePoint() == true)
        property.SetMethod.GetSequencePoint(out filePath, out lineNumber);
      else if (property.GetMethod?.HasSequencePoint() == true)
        property.GetMethod.GetSequencePoint(out filePath, out lineNumber);
      Logger.Log(LogLevel.Warn, $"{message}{Environment.NewLine}at {filePath}:{lineNumber}", filePath, lineNumber);
    }
    public void Warn(string message, [CallerFilePath] string filePath = null, [CallerLineNumber] int lineNumber = 0) =>
      Logger.Log(LogLevel.Warn, $"{message}{Environment.NewLine}at {filePath}:{lineNumber}", filePath, lineNumber);

    public void Error(string message, [CallerFilePath] string filePath = null, [CallerLineNumber] int lineNumber = 0) =>
      Logger.Log(LogLevel.Error, $"{message}{Environment.NewLine}at {filePath}:{lineNumber}", filePath, lineNumber);
    public void Exception(Exception ex) => Logger.Log(ex);

    public LogScope Scope(string name) => new LogScope();
 
    public LogScope ScopeAssembly(AssemblyDefinition cecilAssembly) => new LogScope();
    public LogScope ScopeBehaviour(TypeDefinition type) => new LogScope();
    public LogScope ScopeInput(TypeDefinition type) => new LogScope();
    public LogScope ScopeStruct(TypeDefinition type) => new LogScope();

    public struct LogScope : IDisposable {
      public void Dispose() {

      }
    }
  }
}
