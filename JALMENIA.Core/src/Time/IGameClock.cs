namespace JALMENIA.Core.Time {
    /// <summary>
    /// Engine-time abstraction. Run timers/session timers read through here instead
    /// of querying UnityEngine.Time directly, so tests/replays can inject a fake clock.
    /// </summary>
    public interface IGameClock {
        float DeltaTime { get; }
        float FixedDeltaTime { get; }
        /// <summary>
        /// Keeps counting while IsPaused, so timers that must freeze should sum DeltaTime instead.
        /// </summary>
        float TimeSinceStartup { get; }
        bool IsPaused { get; }
    }
}
