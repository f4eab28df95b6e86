// Stand-in for the Fusion runtime's logging types.
using System;

namespace Fusion
{
    public enum LogType { Trace, Debug, Info, Warn, Error }

    public enum LogLevel { Debug, Info, Warn, Error, None }

    public readonly struct LogContext
    {
        public readonly string Prefix;
        public readonly string Source;
        public LogContext(string prefix, string source) { Prefix = prefix; Source = source; }
    }

    public interface ILogger
    {
        void Log(LogType logType, object message, in LogContext logContext);
        void LogException(Exception ex, in LogContext logContext);
    }
}
