// Stand-in for UnityEngine.Time: simulated time advanced by EngineLoop.Step.
namespace UnityEngine
{
    public static class Time
    {
        internal static float s_Time, s_DeltaTime, s_UnscaledTime, s_UnscaledDeltaTime, s_FixedTime;
        internal static bool s_InFixedStep;
        private static float s_TimeScale = 1f;
        private static float s_FixedDeltaTime = 0.02f;

        public static float time => s_InFixedStep ? s_FixedTime : s_Time;
        public static double timeAsDouble => time;
        public static float deltaTime => s_InFixedStep ? s_FixedDeltaTime : s_DeltaTime;
        /// <summary>
        /// Here this is simply the current deltaTime; Unity's smoothDeltaTime is a smoothed average
        /// of recent frame times.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
        public static float unscaledTime => s_UnscaledTime;
        public static double unscaledTimeAsDouble => s_UnscaledTime;
        public static float unscaledDeltaTime => s_InFixedStep ? s_FixedDeltaTime : s_UnscaledDeltaTime;
        public static float fixedTime => s_FixedTime;
        public static float fixedUnscaledDeltaTime => s_FixedDeltaTime;
        public static float fixedDeltaTime { get => s_FixedDeltaTime; set => s_FixedDeltaTime = value > 0.0001f ? value : 0.0001f; }
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        /// <summary>
        /// Here this follows the simulated unscaled time, not the wall clock that Unity's
        /// realtimeSinceStartup reports.
        /// </summary>
        public static float realtimeSinceStartup => s_UnscaledTime;
        public static double realtimeSinceStartupAsDouble => s_UnscaledTime;
        public static int frameCount { get; internal set; }
        public static bool inFixedTimeStep => s_InFixedStep;
        public static float timeScale { get => s_TimeScale; set => s_TimeScale = value < 0f ? 0f : value; }
        public static float captureDeltaTime { get; set; }

        internal static void ResetAll()
        {
            s_Time = s_DeltaTime = s_UnscaledTime = s_UnscaledDeltaTime = s_FixedTime = 0f;
            s_InFixedStep = false;
            s_TimeScale = 1f;
            s_FixedDeltaTime = 0.02f;
            maximumDeltaTime = 0.3333333f;
            captureDeltaTime = 0f;
            frameCount = 0;
        }
    }
}
