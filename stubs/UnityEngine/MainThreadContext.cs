// Stand-in for Unity's main-thread SynchronizationContext: continuations of awaits started inside a frame are
// queued and run on the loop's thread during a later Step, as in Unity (not on the thread pool).
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace UnityEngine
{
    internal sealed class MainThreadContext : SynchronizationContext
    {
        private readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> m_Queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
        internal int m_ThreadId = -1;

        public override void Post(SendOrPostCallback d, object state) => m_Queue.Enqueue((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Environment.CurrentManagedThreadId == m_ThreadId) { d(state); return; }
            using var done = new ManualResetEventSlim();
            m_Queue.Enqueue((s => { try { d(s); } finally { done.Set(); } }, state));
            done.Wait();
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs what is queued now (work queued meanwhile waits for the next pump).</summary>
        internal void Pump()
        {
            for (int n = m_Queue.Count; n > 0 && m_Queue.TryDequeue(out var work); n--)
            {
                try { work.callback(work.state); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal void Clear() { while (m_Queue.TryDequeue(out _)) { } }
    }
}
