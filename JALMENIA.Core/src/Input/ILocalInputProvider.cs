namespace JALMENIA.Core.Input {
    public enum PlayerInputScheme {
        SinglePlayer,
        CoopPlayer1,
        CoopPlayer2,
    }

    /// <summary>
    /// Per-player local input source for split-screen. Kept alongside IInputService
    /// so existing single-player consumers never depend on provider details.
    /// </summary>
    public interface ILocalInputProvider {
        /// <summary>
        /// Each split-screen player gets its own IInputService, so the single-player contract stays
        /// unchanged.
        /// </summary>
        IInputService Input { get; }
        PlayerInputScheme Scheme { get; }
    }
}
