// Stand-in for the engine's main-thread synchronization context: continuations of the game's awaits (its
// async void handlers) are queued and run on the engine's frame loop, before Update, not on another thread.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

namespace Fusion
{
    internal sealed class MainLoopContext : SynchronizationContext
    {
        private static readonly MainLoopContext s_Instance = new MainLoopContext();
        private static readonly ConcurrentQueue<(SendOrPostCallback, object)> s_Queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
        private static bool s_Hooked;

        /// <summary>Makes the calling (main) thread's awaits resume on the frame loop.</summary>
        public static void Install()
        {
            if (Current != s_Instance) SetSynchronizationContext(s_Instance);
            if (s_Hooked) return;
            s_Hooked = true;
            EngineLoop.BeforeUpdate += Pump;
        }

        public override void Post(SendOrPostCallback d, object state) => s_Queue.Enqueue((d, state));

        public override SynchronizationContext CreateCopy() => this;

        private static void Pump()
        {
            for (int n = s_Queue.Count; n > 0 && s_Queue.TryDequeue(out var work); n--)
            {
                try { work.Item1(work.Item2); } catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
