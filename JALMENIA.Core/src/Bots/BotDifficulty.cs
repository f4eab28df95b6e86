namespace JALMENIA.Core.Bots {
    /// <summary>
    /// Deterministic bot skill profile.
    /// </summary>
    public enum BotDifficulty {
        /// <summary>
        /// Off is zero, so a default-initialized value means no bot rather than the easiest one.
        /// </summary>
        Off = 0,
        Easy = 1,
        Medium = 2,
        Hard = 3,
    }
}
