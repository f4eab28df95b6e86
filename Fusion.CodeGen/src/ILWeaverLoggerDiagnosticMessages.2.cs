/*
 * Collects weaver log output as Unity compilation-pipeline DiagnosticMessage entries in a public
 * list instead of writing it anywhere. Debug and Info have no diagnostic type of their own, so
 * they are prefixed in the text and reported as warnings; Warning stays a warning and every other
 * level becomes an error. FixNewLinesInMessages rewrites only entries already collected.
 */
using System;
using System.Collections.Generic;
using Unity.CompilationPipeline.Common.Diagnostics;

namespace Fusion.CodeGen
{
  class ILWeaverLoggerDiagnosticMessages : ILWeaverLogger
  {
    public List<DiagnosticMessage> Messages { get; } = new List<DiagnosticMessage>();

    public void Log(LogLevel logType, string message, string filePath, int lineNumber)
    {
      DiagnosticType type;
      if (logType == LogLevel.Debug)
      {
        message = "DEBUG: " + message;
        type = DiagnosticType.Warning;
      }
      else if (logType == LogLevel.Info)
      {
        message = "INFO: " + message;
        type = DiagnosticType.Warning;
      }
      else if (logType == LogLevel.Warning)
      {
        type = DiagnosticType.Warning;
      }
      else
      {
        type = DiagnosticType.Error;
      }
      
      Messages.Add(new DiagnosticMessage
      {
        File           = filePath,
        Line           = lineNumber,
        DiagnosticType = type,
        MessageData    = message,
      });
    }

    public void Log(Exception ex)
    {
      // Each non-empty line of the exception text becomes its own error entry with no file or
      // line, so a stack trace yields one entry per frame; the empty piece between "\r" and "\n"
      // is dropped.
      foreach (var line in ex.ToString().Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
      {
        Log(LogLevel.Error, line, null, 0);
      }
    }

    public void FixNewLinesInMessages()
    {
      // Both CR and LF become ';', so "a\r\nb" turns into "a;;b".
      foreach (var m in Messages)
        m.MessageData = m.MessageData.Replace('\r', ';').Replace('\n', ';');
    }
  }
}
