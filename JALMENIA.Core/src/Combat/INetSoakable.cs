namespace JALMENIA.Core.Combat {
    /// <summary>
    /// Delivery contract for remote clients. When a client splashes a REMOTE
    /// (non-local) target it does not call Splash locally — it calls
    /// RequestRemoteSoak on the authority instead, which applies the splash to
    /// its local instance and replicates the result back to every peer.
    /// </summary>
    public interface INetSoakable {
        /// <summary>
        /// Only a proxy routes through RequestRemoteSoak; the local instance is splashed directly.
        /// </summary>
        bool IsRemoteProxy { get; }
        void RequestRemoteSoak(float amount, bool headshot, int attackerId);
    }
}
