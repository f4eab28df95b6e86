/*
 * Keeps ammo and a regen accumulator per weapon id, filled from the catalog at construction; null
 * entries are skipped and the first catalog entry becomes the current weapon. Throw spends one
 * charge of the current weapon. Tick runs each frame and counts the throw cooldown down. For every
 * weapon below its maximum, Tick also accumulates delta time until RegenSeconds is reached, then
 * adds one charge and keeps the remainder. The cooldown is a single field shared by all weapons,
 * so switching weapons does not skip it.
 */
using System;
using System.Collections.Generic;
using JALMENIA.Core.Combat;
using JALMENIA.Core.Time;
using JALMENIA.Domain.Combat;
using VContainer.Unity;

namespace JALMENIA.Services.Combat {
    /// <summary>
    /// The throwables from the ThrowableCatalog: each weapon has its own ammo pool, starting full
    /// and regaining one charge per RegenSeconds while below its maximum; a throw uses one charge
    /// and starts a short cooldown. Ticked every frame on the game clock.
    /// </summary>
    public sealed class ThrowableService : IThrowableService, ITickable {
        public const float ThrowCooldownSeconds = 0.35f;

        private readonly ThrowableCatalog _catalog;
        private readonly IGameClock _clock;
        private readonly Dictionary<ThrowableId, int> _ammo = new Dictionary<ThrowableId, int>();
        private readonly Dictionary<ThrowableId, float> _regen = new Dictionary<ThrowableId, float>();
        private float _cooldown;

        public ThrowableService(ThrowableCatalog catalog, IGameClock clock) {
            _catalog = catalog;
            _clock = clock;
            foreach (var def in catalog.Weapons) {
                // The first definition of an id sets its starting ammo; later entries with the
                // same id do not reset it.
                if (def == null || _ammo.ContainsKey(def.Id)) continue;
                _ammo[def.Id] = def.MaxAmmo;
                _regen[def.Id] = 0f;
            }
            if (catalog.Weapons.Count > 0 && catalog.Weapons[0] != null) Current = catalog.Weapons[0].Id;
        }

        public ThrowableId Current { get; private set; }
        public int CurrentAmmo => AmmoOf(Current);
        public int CurrentMaxAmmo => MaxAmmoOf(Current);
        public bool CanThrow => CurrentAmmo > 0 && _cooldown <= 0f;

        public event Action<ThrowableId> OnWeaponChanged;
        public event Action<ThrowableId, int> OnAmmoChanged;

        public int AmmoOf(ThrowableId id) => _ammo.TryGetValue(id, out var n) ? n : 0;

        /// <summary>
        /// Reads the catalog, not the pool, so an id the catalog lacks gives 0.
        /// </summary>
        public int MaxAmmoOf(ThrowableId id) => _catalog.Get(id)?.MaxAmmo ?? 0;

        public string DisplayNameOf(ThrowableId id) => _catalog.Get(id)?.DisplayName ?? id.ToString();

        public void Throw() {
            if (!CanThrow) return;
            _ammo[Current] = CurrentAmmo - 1;
            _cooldown = ThrowCooldownSeconds;
            OnAmmoChanged?.Invoke(Current, _ammo[Current]);
        }

        /// <summary>Moves to the next catalog weapon, wrapping after the last.</summary>
        public void CycleWeapon() {
            var weapons = _catalog.Weapons;
            if (weapons.Count == 0) return;
            int at = 0;
            for (int i = 0; i < weapons.Count; i++) {
                // If the current id is not found, at stays 0 and the search starts after the first
                // weapon.
                if (weapons[i] != null && weapons[i].Id == Current) at = i;
            }
            for (int step = 1; step <= weapons.Count; step++) {
                // The modulo wraps the index; e.g. with 3 weapons and the current one at index 2,
                // step 1 gives index 0. Null entries are skipped, and after a full lap the current
                // weapon itself comes up, which Select ignores.
                var next = weapons[(at + step) % weapons.Count];
                if (next == null) continue;
                Select(next.Id);
                return;
            }
        }

        /// <summary>Ids the catalog does not hold are ignored.</summary>
        public void Select(ThrowableId id) {
            if (!_ammo.ContainsKey(id) || id == Current) return;
            Current = id;
            OnWeaponChanged?.Invoke(id);
        }

        public void Tick() {
            float dt = _clock.DeltaTime;
            if (_cooldown > 0f) _cooldown -= dt;
            foreach (var def in _catalog.Weapons) {
                if (def == null || !_ammo.ContainsKey(def.Id)) continue;
                int ammo = _ammo[def.Id];
                // A full pool holds its timer at zero, so a charge spent later waits a full
                // RegenSeconds instead of using time banked while full.
                if (ammo >= def.MaxAmmo) {
                    _regen[def.Id] = 0f;
                    continue;
                }
                float t = _regen[def.Id] + dt;
                if (t >= def.RegenSeconds) {
                    // At most one charge is added per tick even if dt spans several periods; the
                    // extra time carries over in t to the next tick.
                    t -= def.RegenSeconds;
                    _ammo[def.Id] = ammo + 1;
                    OnAmmoChanged?.Invoke(def.Id, ammo + 1);
                }
                _regen[def.Id] = t;
            }
        }
    }
}
