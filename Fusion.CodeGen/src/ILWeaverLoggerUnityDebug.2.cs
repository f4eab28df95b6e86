/*
 * Forwards weaver log output to the Unity console: Debug and Info go to Debug.Log, Warning to
 * LogWarning, Error to LogError. File path and line number are not shown, and any other level
 * value produces no output.
 */
using System;
using UnityEngine;

namespace Fusion.CodeGen
{
  public class ILWeaverLoggerUnityDebug : ILWeaverLogger
  {
    public void Log(LogLevel logType, string message, string filePath, int lineNumber)
    {
      switch (logType)
      {
        case LogLevel.Debug:
        case LogLevel.Info:
          UnityEngine.Debug.Log(message);
          break;
        case LogLevel.Warning:
          UnityEngine.Debug.LogWarning(message);
          break;
        case LogLevel.Error:
          UnityEngine.Debug.LogError(message);
          break;
      }
    }

    public void Log(Exception ex)
    {
      UnityEngine.Debug.unityLogger.LogException(ex);
    }
  }
}
