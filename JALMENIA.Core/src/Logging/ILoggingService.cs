using System;

namespace JALMENIA.Core.Logging {
    public enum LogLevel {
        Trace,
        Debug,
        Info,
        Warning,
        Error,
        Critical,
    }

    /// <summary>
    /// Structured logging facade. Centralizes log level handling and categories,
    /// so systems never call Debug.Log directly.
    /// </summary>
    public interface ILoggingService {
        void Log(LogLevel level, string category, string message);
        void LogException(string category, Exception exception);
        /// <summary>
        /// Check before building costly messages so disabled levels skip the string work.
        /// </summary>
        bool IsEnabled(LogLevel level);
    }
}
