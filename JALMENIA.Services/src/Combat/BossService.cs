using System;
using JALMENIA.Core.Combat;

namespace JALMENIA.Services.Combat {
    /// <summary>
    /// The three-phase boss arc: Activate starts Phase1; each phase takes HitsPerPhase hits, then
    /// the next phase follows, and after Phase3 the boss is Defeated and the fight ends.
    /// </summary>
    public sealed class BossService : IBossService {
        public const int HitsPerPhase = 3;

        public BossPhase CurrentPhase { get; private set; } = BossPhase.Idle;
        public int HitsRemaining { get; private set; }
        public bool IsActive { get; private set; }

        public event Action<BossPhase> OnPhaseChanged;

        public void Activate() {
            if (IsActive) return;
            IsActive = true;
            EnterPhase(BossPhase.Phase1);
        }

        public void RegisterHit() {
            if (!IsActive) return;
            if (--HitsRemaining > 0) return;
            switch (CurrentPhase) {
                case BossPhase.Phase1: EnterPhase(BossPhase.Phase2); break;
                case BossPhase.Phase2: EnterPhase(BossPhase.Phase3); break;
                default:
                    IsActive = false;
                    EnterPhase(BossPhase.Defeated);
                    break;
            }
        }

        private void EnterPhase(BossPhase phase) {
            CurrentPhase = phase;
            HitsRemaining = phase == BossPhase.Defeated ? 0 : HitsPerPhase;
            OnPhaseChanged?.Invoke(phase);
        }
    }
}
