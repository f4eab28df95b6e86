using System;

namespace JALMENIA.Core.Combat {
    /// <summary>
    /// Player HP model (oyun-tasarim.md §10.3) — Hearts, one hit = one Heart.
    /// 0 Hearts = level reset.
    /// </summary>
    public interface IHealthService {
        int MaxHearts { get; }
        int CurrentHearts { get; }
        bool IsAlive { get; }

        /// <summary>
        /// Fires on refills too, so listeners must not treat every event as damage taken.
        /// </summary>
        event Action<int> OnHeartsChanged; // (newHeartsCount) — every change, incl. refills
        bool IsInvulnerable { get; } // post-hit invulnerability window

        /// <summary>
        /// One hit removes one heart; damage landing during IsInvulnerable is expected to be
        /// ignored.
        /// </summary>
        void TakeDamage(int amount);
        void Respawn();
    }
}
