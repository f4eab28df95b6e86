/*
 * Sends log calls to Unity's console, picking the Debug method by severity and formatting each
 * message with the context's prefix and source.
 */
namespace Fusion {
	using System;
	using UnityEngine;
	using Debug = UnityEngine.Debug;

	public class LogSimpleUnity : ILogger {

		public void Log(LogType logType, object message, in LogContext logContext) {
			switch (logType) {
				case LogType.Trace:
				case LogType.Debug:
				// Trace, Debug and Info all share Debug.Log, and a null message prints as "NULL".
				case LogType.Info: Debug.Log($"{logContext.Prefix} [{logContext.Source}]: {message?.ToString() ?? "NULL"}"); break;
				case LogType.Warn: Debug.LogWarning($"{logContext.Prefix} [{logContext.Source}]: {message?.ToString() ?? "NULL"}"); break;
				case LogType.Error: Debug.LogError($"{logContext.Prefix} [{logContext.Source}]: {message?.ToString() ?? "NULL"}"); break;
				// Any level not listed is dropped without output.
				default: break;
			}
		}

		public void LogException(Exception ex, in LogContext logContext) {
			// The context is ignored, so exceptions appear without prefix or source.
			Debug.LogException(ex);
		}
	}
}
