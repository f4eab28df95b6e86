// Stand-in for the Fusion runtime's small helpers: a clock, memory clearing and assertions.
using System;
using System.Diagnostics;

namespace Fusion
{
    /// <summary>A stopwatch over the high-resolution clock; default is stopped.</summary>
    public struct Timer
    {
        private long _start;
        private bool _running;

        public static Timer StartNew() => new Timer { _start = Stopwatch.GetTimestamp(), _running = true };

        public bool IsRunning => _running;

        public double ElapsedInSeconds => _running ? (Stopwatch.GetTimestamp() - _start) / (double)Stopwatch.Frequency : 0;
    }

    public static unsafe class Native
    {
        public static void MemClear(void* ptr, int bytes) => new Span<byte>(ptr, bytes).Clear();
    }

    public static class Assert
    {
        public static void Check(bool condition)
        {
            if (!condition) throw new InvalidOperationException("Assertion failed");
        }

        public static void Check(bool condition, string message)
        {
            if (!condition) throw new InvalidOperationException("Assertion failed: " + message);
        }
    }
}
