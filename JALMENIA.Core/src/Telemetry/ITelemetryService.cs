/*
 * Declares the telemetry event sink and a fixed set of snake_case event-name constants that
 * callers pass to Track as eventName.
 */
using System.Collections.Generic;

namespace JALMENIA.Core.Telemetry {
    /// <summary>
    /// Gameplay/session event sink (oyun-tasarim.md §24.2). Deliberately thin: Track() is
    /// fire-and-forget — no return value. Event name constants live in TelemetryEvents;
    /// the actual transport/batching stays hidden behind this seam (mirrors
    /// ILoggingService's shape).
    /// </summary>
    public interface ITelemetryService {
        /// <summary>
        /// properties defaults to null, so an event can be tracked by name alone; property values
        /// are typed as object, so any value type can be attached.
        /// </summary>
        void Track(string eventName, IReadOnlyDictionary<string, object> properties = null);
        void SetUserProperty(string key, object value);
        /// <summary>
        /// Flush is synchronous and returns nothing, so callers cannot await or observe delivery
        /// through it.
        /// </summary>
        void Flush();
    }

    /// <summary>
    /// Constants are grouped by area: session, level, collectibles, NPC quests, cosmetics, and
    /// runtime events such as chat, deaths, boss phases, frame drops and crashes.
    /// </summary>
    public static class TelemetryEvents {
        public const string SessionStart = "session_start";
        public const string SessionEnd = "session_end";

        public const string LevelEnter = "level_enter";
        public const string LevelExit = "level_exit";
        public const string LevelComplete = "level_complete";
        public const string LevelFail = "level_fail";

        public const string StarCollected = "star_collected";
        public const string CassetteCollected = "cassette_collected";
        public const string SecretFound = "secret_found";

        public const string NpcQuestStart = "npc_quest_start";
        public const string NpcQuestComplete = "npc_quest_complete";

        public const string CosmeticEquipped = "cosmetic_equipped";
        public const string CosmeticPurchased = "cosmetic_purchased";

        public const string ChatSent = "chat_sent";
        public const string PlayerDied = "player_died";
        public const string BossPhaseComplete = "boss_phase_complete";
        public const string FrameDropDetected = "frame_drop_detected";
        public const string CrashReported = "crash_reported";
    }
}
