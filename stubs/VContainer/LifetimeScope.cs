// Stand-in for VContainer's LifetimeScope (VContainer.Unity): a MonoBehaviour whose Awake builds the container
// from Configure, whose entry points the engine loop ticks each frame, and whose container is disposed when
// the scope is destroyed.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VContainer.Unity
{
    public class LifetimeScope : MonoBehaviour
    {
        private readonly List<ITickable> _tickables = new List<ITickable>();

        public IObjectResolver Container { get; private set; }

        protected virtual void Awake()
        {
            Build();
        }

        protected virtual void Configure(IContainerBuilder builder) { }

        private void Build()
        {
            var builder = new ContainerBuilder();
            Configure(builder);
            Container container = builder.Build();
            Container = container;
            foreach (Registration r in container.Registrations)
                if (r.IsEntryPoint && r.Instance is ITickable tickable) _tickables.Add(tickable);
            // Ticks run each frame before the behaviours' Update, after the input devices took the frame's state.
            if (_tickables.Count > 0) EngineLoop.BeforeUpdate += TickEntryPoints;
        }

        private void TickEntryPoints()
        {
            foreach (ITickable tickable in _tickables.ToArray())
            {
                try { tickable.Tick(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        protected virtual void OnDestroy()
        {
            EngineLoop.BeforeUpdate -= TickEntryPoints; // nothing happens when it was never added
            _tickables.Clear();
            Container?.Dispose();
        }
    }
}
