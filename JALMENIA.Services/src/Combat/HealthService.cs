/*
 * Counts player hearts from 3 down to 0. Invulnerability is kept as an absolute deadline on the
 * IGameClock rather than a countdown, so nothing needs ticking.
 */
using System;
using JALMENIA.Core.Combat;
using JALMENIA.Core.Time;

namespace JALMENIA.Services.Combat {
    /// <summary>
    /// Player hearts. A hit removes hearts and opens an invulnerability window, measured on the
    /// game clock, during which further damage is ignored.
    /// </summary>
    public sealed class HealthService : IHealthService {
        public const int DefaultMaxHearts = 3;
        public const float InvulnerableSeconds = 1.0f;

        private readonly IGameClock _clock;
        private float _invulnerableUntil = float.NegativeInfinity;

        public HealthService(IGameClock clock) {
            _clock = clock;
            CurrentHearts = MaxHearts;
        }

        public int MaxHearts => DefaultMaxHearts;
        public int CurrentHearts { get; private set; }
        public bool IsAlive => CurrentHearts > 0;
        public bool IsInvulnerable => _clock.TimeSinceStartup < _invulnerableUntil;

        public event Action<int> OnHeartsChanged;

        public void TakeDamage(int amount) {
            // Zero or negative amounts, a dead player and an open window all drop the hit without
            // raising OnHeartsChanged.
            if (amount <= 0 || !IsAlive || IsInvulnerable) return;
            // Clamped at zero; e.g. 2 hearts and a hit of 5 leave 0, not -3.
            CurrentHearts = Math.Max(0, CurrentHearts - amount);
            _invulnerableUntil = _clock.TimeSinceStartup + InvulnerableSeconds;
            OnHeartsChanged?.Invoke(CurrentHearts);
        }

        public void Respawn() {
            CurrentHearts = MaxHearts;
            // Negative infinity closes any open window at once, so the respawned player can be hit
            // immediately.
            _invulnerableUntil = float.NegativeInfinity;
            OnHeartsChanged?.Invoke(CurrentHearts);
        }
    }
}
