using System;

namespace JALMENIA.Core.Combat {
    public enum ThrowableId {
        Snowball,
        WaterBalloon,
        WaterGun,
    }

    /// <summary>
    /// Snowball launcher with cycleable Snowball/WaterBalloon types
    /// (oyun-tasarim.md §10.1, §14.2). Owns ammo count, the active throwable id,
    /// and throw-cooldown/cadence.
    /// </summary>
    public interface IThrowableService {
        ThrowableId Current { get; }
        int CurrentAmmo { get; }
        int CurrentMaxAmmo { get; }
        /// <summary>
        /// False when ammo is empty or the throw cooldown has not elapsed.
        /// </summary>
        bool CanThrow { get; }
        int AmmoOf(ThrowableId id);
        int MaxAmmoOf(ThrowableId id);
        string DisplayNameOf(ThrowableId id); // HUD/log label

        void Throw();
        void CycleWeapon();
        void Select(ThrowableId id);

        event Action<ThrowableId> OnWeaponChanged; // current pack id
        /// <summary>
        /// Reports ammo per throwable id, which may differ from the active one after a refill.
        /// </summary>
        event Action<ThrowableId, int> OnAmmoChanged; // (id, ammo)
    }
}
