using System;
using JALMENIA.Core.Logging;
using UnityEngine;

namespace JALMENIA.Infrastructure.Logging
{
    /// <summary>
    /// Passes messages at or above a minimum level to the engine console, as "[category] message":
    /// Warning to LogWarning, Error and Critical to LogError, the rest to Log.
    /// </summary>
    public sealed class UnityLoggingService : ILoggingService
    {
        private readonly LogLevel _minimum;

        public UnityLoggingService(LogLevel minimum)
        {
            _minimum = minimum;
        }

        public bool IsEnabled(LogLevel level)
        {
            return level >= _minimum;
        }

        public void Log(LogLevel level, string category, string message)
        {
            if (!IsEnabled(level))
            {
                return;
            }

            string text = $"[{category}] {message}";
            if (level >= LogLevel.Error)
            {
                Debug.LogError(text);
            }
            else if (level == LogLevel.Warning)
            {
                Debug.LogWarning(text);
            }
            else
            {
                Debug.Log(text);
            }
        }

        public void LogException(string category, Exception exception)
        {
            // Exceptions always reach the console, whatever the minimum level.
            Debug.LogError($"[{category}] {exception}");
        }
    }
}
