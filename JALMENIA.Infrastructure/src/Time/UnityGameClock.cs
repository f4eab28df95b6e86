using JALMENIA.Core.Time;

namespace JALMENIA.Infrastructure.Time
{
    /// <summary>
    /// IGameClock over the engine's time. Inside this namespace the simple name Time means the
    /// namespace, so the engine's clock is named in full.
    /// </summary>
    public sealed class UnityGameClock : IGameClock
    {
        public float DeltaTime => UnityEngine.Time.deltaTime;

        public float FixedDeltaTime => UnityEngine.Time.fixedDeltaTime;

        // Real time, so it keeps counting while the game is paused.
        public float TimeSinceStartup => UnityEngine.Time.realtimeSinceStartup;

        public bool IsPaused => UnityEngine.Time.timeScale == 0f;
    }
}
