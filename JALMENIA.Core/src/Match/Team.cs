namespace JALMENIA.Core.Match {
    /// <summary>
    /// Team affiliation for red-vs-blue play.
    /// </summary>
    public enum Team {
        /// <summary>
        /// None is zero, so an unset team is neither red nor blue.
        /// </summary>
        None = 0,
        Red = 1,
        Blue = 2,
    }
}
