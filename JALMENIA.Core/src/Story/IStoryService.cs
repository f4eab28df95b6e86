using System;

namespace JALMENIA.Core.Story {
    public enum StoryPhase {
        Intro,          // Level 0 awakening (§11.1)
        Investigation,  // Levels 1-4: three puppet clues + jungle route (§11.2–§11.4)
        BossEncounter,  // Levels 4-6 (§11.5–§11.7)
        DjConfrontation,
        BossVictory,
        Resolved,       // Level 6 tea/confrontation (§11.8)
    }

    /// <summary>
    /// Narrative phase tracker: carries *which* story beat the player is currently in
    /// (oyun-tasarim.md §11).
    /// </summary>
    public interface IStoryService {
        StoryPhase Phase { get; }
        bool HasHeadphones { get; } // Level 5 headphone cue acquired (§11.6)

        /// <summary>
        /// AdvanceTo takes any phase; ordering of beats is left to the caller.
        /// </summary>
        void AdvanceTo(StoryPhase phase);
        void GrantHeadphones();
        event Action<StoryPhase> OnPhaseChanged;
        event Action OnHeadphonesGranted;
    }
}
