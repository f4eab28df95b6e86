namespace JALMENIA.Core.Combat {
    /// <summary>
    /// Soak hedefi: projectile önce
    /// GetComponent&lt;IWettable&gt;()?.Splash(...) sorar.
    /// </summary>
    public interface IWettable {
        void Splash(float amount, bool headshot);
        /// <summary>
        /// Expected in 0 to 1; IsSoaked marks the soaked state, and IsProtected shields the target.
        /// </summary>
        float Wetness01 { get; }
        bool IsSoaked { get; }
        bool IsProtected { get; }
    }
}
