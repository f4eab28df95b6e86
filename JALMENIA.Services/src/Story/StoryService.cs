/*
 * Holds the story's current phase, which starts at Intro, and a headphones flag that only ever
 * goes from false to true. Each raises its event only on a real change, so asking for the phase
 * already set or granting headphones twice does nothing.
 */
using System;
using JALMENIA.Core.Story;

namespace JALMENIA.Services.Story {
    /// <summary>The current story beat (starting at Intro) and the headphones flag.</summary>
    public sealed class StoryService : IStoryService {
        public StoryPhase Phase { get; private set; } = StoryPhase.Intro;
        public bool HasHeadphones { get; private set; }

        public event Action<StoryPhase> OnPhaseChanged;
        public event Action OnHeadphonesGranted;

        public void AdvanceTo(StoryPhase phase) {
            if (phase == Phase) return;
            Phase = phase;
            OnPhaseChanged?.Invoke(phase);
        }

        public void GrantHeadphones() {
            if (HasHeadphones) return;
            HasHeadphones = true;
            OnHeadphonesGranted?.Invoke();
        }
    }
}
