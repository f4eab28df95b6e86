/*
 * Wraps one ILWeaverLogger to give the weaver levelled logging, asserts that log an error and then
 * throw, and warnings tied to a source location. Every message goes through the logger passed to
 * the constructor. Caller file and line are filled in by the compiler's caller-info parameters,
 * unless a method definition with debug sequence points supplies its own location. Debug calls
 * exist only in builds that define FUSION_WEAVER_DEBUG. The scope methods return a default
 * LogScope whose Dispose does nothing.
 */
using System;
using System.Diagnostics;
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace Fusion.CodeGen
{
  public sealed class ILWeaverLog
  {
    private ILWeaverLogger _logger;

    public ILWeaverLogger Logger => _logger;

    // PUBLIC

    public ILWeaverLog(ILWeaverLogger logger)
    {
      // Rejecting null here lets every other member use _logger without a null check.
      if (logger == null)
        throw new ArgumentNullException(nameof(logger));
      _logger = logger;
    }

    public void AssertMessage(bool condition, string message,
      [System.Runtime.CompilerServices.CallerFilePath] string filePath = null, 
      [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0)
    {
      if (!condition)
      {
        _logger.Log(LogLevel.Error, "Assert failed: " + message, filePath, lineNumber);
        // The thrown message appends " at file:line" only when the caller path is non-empty, for
        // example "bad size at Weaver.cs:120"; the logged entry carries the location in separate
        // fields instead.
        throw new AssertException(message + (string.IsNullOrEmpty(filePath) ? "" : $" at {filePath}:{lineNumber}"));
      }
    }

    public void Assert(bool condition,
      [System.Runtime.CompilerServices.CallerFilePath] string filePath = null, 
      [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0)
    {
      if (!condition)
      {
        _logger.Log(LogLevel.Error, "Assert failed", filePath, lineNumber);
        throw new AssertException("Assert failed" + (string.IsNullOrEmpty(filePath) ? "" : $" at {filePath}:{lineNumber}"));
      }
    }
    
    /// <summary>
    /// ConditionalAttribute removes the call sites themselves, so without the symbol the message
    /// arguments are not even evaluated.
    /// </summary>
    [Conditional("FUSION_WEAVER_DEBUG")]
    public void Debug(string message,
      [System.Runtime.CompilerServices.CallerFilePath]   string filePath   = null, 
      [System.Runtime.CompilerServices.CallerLineNumber] int    lineNumber = 0)
    {
      _logger.Log(LogLevel.Debug, message, filePath, lineNumber);
    }

    // Warnings

    public void Warn(MethodDefinition method, string message,
      [System.Runtime.CompilerServices.CallerFilePath]   string filePath   = null,
      [System.Runtime.CompilerServices.CallerLineNumber] int    lineNumber = 0)
    {
      // When the method has sequence points, the warning points at the user's source instead of
      // the weaver line that raised it; otherwise the caller location stays.
      TryOverrideLocation(method, ref filePath, ref lineNumber);
      _logger.Log(LogLevel.Warning, message, filePath, lineNumber);
    }

    public void Warn(PropertyDefinition property, string message,
      [System.Runtime.CompilerServices.CallerFilePath]   string filePath   = null, 
      [System.Runtime.CompilerServices.CallerLineNumber] int    lineNumber = 0)
    {
      // A property is located by its getter; a property without one passes null, which
      // TryOverrideLocation treats as having no location, so the caller's location is kept.
      TryOverrideLocation(property.GetMethod, ref filePath, ref lineNumber);
      _logger.Log(LogLevel.Warning, message, filePath, lineNumber);
    }

    public void Warn(string message,
      [System.Runtime.CompilerServices.CallerFilePath]   string filePath   = null, 
      [System.Runtime.CompilerServices.CallerLineNumber] int    lineNumber = 0)
    {
      _logger.Log(LogLevel.Warning, message, filePath, lineNumber);
    }
  
    // Errors

    public void Error(string message,
      [System.Runtime.CompilerServices.CallerFilePath]   string filePath   = null, 
      [System.Runtime.CompilerServices.CallerLineNumber] int    lineNumber = 0)
    {
      _logger.Log(LogLevel.Error, message, filePath, lineNumber);
    }

    public void Exception(Exception ex)
    {
      // The exception is handed to the logger's own overload, so the logger decides how its text
      // and stack trace are rendered.
      _logger.Log(ex);
    }

    // Scopes

    public LogScope Scope(string name)
    {
      return default;
    }

    public LogScope ScopeAssembly(AssemblyDefinition cecilAssembly)
    {
      return default;
    }

    public LogScope ScopeBehaviour(TypeDefinition type)
    {
      return default;
    }

    public LogScope ScopeInput(TypeDefinition type)
    {
      return default;
    }

    public LogScope ScopeStruct(TypeDefinition type)
    {
      return default;
    }

    // HELPERS

    private static bool TryOverrideLocation(MethodDefinition method, ref string filePath, ref int lineNumber)
    {
      // A null method, or one without debug information, yields false and leaves both ref
      // parameters unchanged.
      MethodDebugInformation debugInfo = method?.DebugInformation;
      if (debugInfo?.HasSequencePoints == true)
      {
        // The first sequence point stands for the method; its document URL and start line replace
        // the caller's values.
        SequencePoint sequencePoint = debugInfo.SequencePoints[0];
        
        filePath   = sequencePoint.Document.Url;
        lineNumber = sequencePoint.StartLine;
        
        return true;
      }
      return false;
    }

    /// <summary>
    /// Empty disposable returned by the Scope methods; as a struct it allocates nothing when used
    /// in a using statement.
    /// </summary>
    public struct LogScope : IDisposable
    {
      public void Dispose()
      {
      }
    }
  }
}
