/*
 * Provides two ILWeaverLogger sinks. ILWeaverLoggerDiagnosticMessages collects Unity
 * DiagnosticMessages for the post-processor result: Error becomes an error, Warn and Info become
 * warnings, and other levels are dropped. ILWeaverException instances are not recorded, while
 * other exceptions are stored with their type, message and stack trace. ILWeaverLoggerUnityDebug
 * forwards everything to the Unity console.
 */
namespace Fusion.CodeGen {
  using System;
  using System.Text;
  using System.Collections.Generic;
  using Unity.CompilationPipeline.Common.Diagnostics;
  using UnityEngine;

  internal class ILWeaverLoggerDiagnosticMessages : ILWeaverLogger {
    public List<DiagnosticMessage> Messages {
      get;
    } = new List<DiagnosticMessage>();
    public void Log(LogLevel logType, string message, string filePath, int lineNumber) {
      switch (logType) {
        case LogLevel.Error:

          Messages.Add(new DiagnosticMessage() {
            DiagnosticType = DiagnosticType.Error,
            File = filePath,
            Line = lineNumber,
            Column = 0,
            MessageData = message
          });
          break;
        case LogLevel.Warn:
          Messages.Add(new DiagnosticMessage() {
            DiagnosticType = DiagnosticType.Warning,
            File = filePath,
            Line = lineNumber,
            Column = 0,
            MessageData = message
          });
          break;
        case LogLevel.Info:
          Messages.Add(new DiagnosticMessage() {
            DiagnosticType = DiagnosticType.Warning,
            File = filePath,
            Line = lineNumber,
            Column = 0,
            MessageData = message
          });
          break;
        default:
          break;
      }
    }
    public void Log(Exception ex) {
      // An ILWeaverException is dropped here without adding any message.
      if (ex is ILWeaverException)
        return;

      var logMessage = new StringBuilder();
      logMessage.AppendLine(ex.GetType().FullName);
      logMessage.AppendLine(ex.Message);
      logMessage.AppendLine(ex.StackTrace);

      Messages.Add(new DiagnosticMessage {
        DiagnosticType = DiagnosticType.Error,
        File = "ILWeaver.cs",
        Line = 673,
        Column = 0,
        MessageData = logMessage.ToString()
      });
    }
    /// <summary>
    /// Rewrites each message in place, replacing Environment.NewLine with "\n". Process and Weave
    /// call it in their finally blocks.
    /// </summary>
    public void FixNewLinesInMessages() {
      foreach (var message in Messages) {
        message.MessageData = message.MessageData.Replace(Environment.NewLine, $"\n");
      }
    }
  }

  public class ILWeaverLoggerUnityDebug : ILWeaverLogger {
    public void Log(Exception ex) => Debug.LogException(ex);

    public void Log(LogLevel logType, string message, string filePath, int lineNumber) {
      switch (logType) {
        case LogLevel.Error:
          Debug.LogError(message);
          break;
        case LogLevel.Warn:
          Debug.LogWarning(message);
          break;
        default:
          Debug.Log($"{message}");
          break;
      }
    }
  }
}
