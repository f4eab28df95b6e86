using System;
using JALMENIA.Core.Combat;

namespace JALMENIA.Services.Combat {
    /// <summary>Offline projectile seam: throws are not sent anywhere and none arrive.</summary>
    public sealed class NullProjectileNetSync : IProjectileNetSync {
        public Action<ThrowPayload> RemoteThrowReceived { get; set; }

        public void BroadcastThrow(in ThrowPayload payload) { }
    }
}
