namespace JALMENIA.Core.Combat {
    /// <summary>
    /// Netcode transport payload - carried by the network seam when a remote
    /// client throws a projectile. Only authority-agreed facts (origin, direction,
    /// weapon id, seed) travel over the wire; the remote clone simulates the
    /// projectile locally instead of syncing per-frame transform data.
    /// </summary>
    public readonly struct ThrowPayload {
        public readonly int WeaponId;
        public readonly float OriginX, OriginY, OriginZ;
        /// <summary>
        /// The direction is sent as given; nothing here normalizes it, so senders and receivers
        /// must agree on whether it is unit length.
        /// </summary>
        public readonly float DirX, DirY, DirZ;
        public readonly int Seed;

        /// <summary>
        /// The same seed on every peer lets each clone reproduce one random spread, so only these
        /// eight values need to cross the wire.
        /// </summary>
        public ThrowPayload(
            int weaponId,
            float originX, float originY, float originZ,
            float dirX, float dirY, float dirZ,
            int seed) {
            WeaponId = weaponId;
            OriginX = originX; OriginY = originY; OriginZ = originZ;
            DirX = dirX; DirY = dirY; DirZ = dirZ;
            Seed = seed;
        }
    }
}
