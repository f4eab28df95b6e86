using System;

namespace JALMENIA.Core.Combat {
    public enum BossPhase {
        Idle,       // not triggered yet
        Phase1,     // Artur / Doorman
        Phase2,     // Camille / La Defense
        Phase3,     // Auri / Final
        Defeated,
        CyberHypnotist,
    }

    /// <summary>
    /// Boss encounter state machine (oyun-tasarim.md §14). Tracks the 3-phase arc
    /// Artur → Camille → Auri.
    /// </summary>
    public interface IBossService {
        BossPhase CurrentPhase { get; }
        /// <summary>
        /// Counts down per RegisterHit; reaching zero is expected to advance to the next phase and
        /// reset the count.
        /// </summary>
        int HitsRemaining { get; }     // hits left to clear the current phase
        bool IsActive { get; }

        event Action<BossPhase> OnPhaseChanged;

        void Activate();              // starts the arc for one encounter
        /// <summary>
        /// Calls before Activate or after Defeated have no phase to hit.
        /// </summary>
        void RegisterHit();           // one snowball landed on the current phase's target
    }
}
