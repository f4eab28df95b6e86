using System;

namespace JALMENIA.Core.Combat {
    /// <summary>
    /// Netcode seam for projectile/toss weapons. A client that throws locally
    /// broadcasts a ThrowPayload (origin + direction + weapon id + seed) through
    /// this service; a remote client invokes RemoteThrowReceived and spawns a
    /// purely VISUAL clone from that data — the host remains the only place that
    /// mutates shared game state (wetness, health, win conditions).
    /// </summary>
    public interface IProjectileNetSync {
        /// <summary>
        /// Passed with in to avoid copying the struct; the visual clone on receivers never changes
        /// shared state.
        /// </summary>
        void BroadcastThrow(in ThrowPayload payload);
        /// <summary>
        /// A settable delegate rather than an event, so assigning it replaces any earlier handler.
        /// </summary>
        Action<ThrowPayload> RemoteThrowReceived { get; set; }
    }
}
