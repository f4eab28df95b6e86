using System;
using JALMENIA.Core.Combat;
using JALMENIA.Core.Time;
using VContainer.Unity;

namespace JALMENIA.Services.Combat {
    /// <summary>
    /// Glass bottles, a separate inventory from the throwables: each toss uses one bottle and, like
    /// a throw, waits out a short cooldown ticked on the game clock.
    /// </summary>
    public sealed class TossService : ITossService, ITickable {
        public const int StartGlassCount = 3;
        public const float CooldownSeconds = 0.5f;

        private readonly IGameClock _clock;
        private float _cooldown;

        public TossService(IGameClock clock) {
            _clock = clock;
        }

        public int GlassCount { get; private set; } = StartGlassCount;
        public bool CanToss => GlassCount > 0 && _cooldown <= 0f;

        public event Action<int> OnGlassCountChanged;

        public void Toss() {
            if (!CanToss) return;
            GlassCount--;
            _cooldown = CooldownSeconds;
            OnGlassCountChanged?.Invoke(GlassCount);
        }

        public void Tick() {
            if (_cooldown > 0f) _cooldown -= _clock.DeltaTime;
        }
    }
}
