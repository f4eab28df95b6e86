namespace JALMENIA.Core.Localization {
    /// <summary>
    /// Supported UI language options.
    /// </summary>
    public enum LocaleCode {
        /// <summary>
        /// TR is zero, so a default LocaleCode is Turkish.
        /// </summary>
        TR = 0,  // Turkish (varsayılan)
        EN = 1,  // English
    }
}
