namespace JALMENIA.Core.Input {
    /// <summary>
    /// Static flags for disabling game input while a text UI is focused.
    /// Phone clipboard paste must not trigger gameplay W/A/S/D/Space or
    /// mouse-look while the pasted text is still being inserted.
    /// </summary>
    public static class InputGate {
        /// <summary>
        /// Plain static flag with no locking, shared by every player and scene; whoever sets it
        /// true must clear it, or gameplay input stays blocked.
        /// </summary>
        public static bool TextCaptureActive { get; set; }
    }
}
