using JALMENIA.Core.Audio;
using JALMENIA.Core.Combat;
using JALMENIA.Core.Input;
using JALMENIA.Core.Match;
using JALMENIA.Domain.Combat;
using JALMENIA.Presentation.Camera;
using JALMENIA.Presentation.HUD;
using JALMENIA.Presentation.Level;
using UnityEngine;
using UnityEngine.Rendering;
using VContainer;

namespace JALMENIA.Presentation.Combat
{
    /// <summary>
    /// Owns the local player's weapons: throwables (balloon / water bomb) thrown along a predicted
    /// ballistic arc, and a water gun that fires hitscan shots while held. The switch-weapon button
    /// toggles between them; the secondary button toggles the scope on guns that can zoom. Throws are
    /// broadcast over the projectile net sync and replayed cosmetically on remote clients.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class ThrowController : MonoBehaviour
    {
        // Aim-ray origin: the throw leaves from the local player's body, not a fixed world point.
        [Header("Aim"), Tooltip("Throw origin height above the player's feet.")]
        [SerializeField] private float originHeight = 1.4f;
        [Tooltip("Push the origin this far forward so the arc clears the player's own body.")]
        [SerializeField] private float originForward = 0.5f;
        [Tooltip("Layers the aim ray and projectiles treat as solid ground/walls.")]
        [SerializeField] private LayerMask aimMask = ~0;

        private const int MaxSteps = 80;   // 3.2s at 0.04 — covers the longest throw
        private const float StepTime = 0.04f;

        private static readonly Vector3 FpGunLocal = new Vector3(0.22f, -0.18f, 0.45f);
        private static readonly Color ReticleRed = new Color(1f, 0.13f, 0.13f, 1f);

        private IInputService _input;
        private IThrowableService _weapons;
        private IProjectileNetSync _net;
        private IAudioService _audio;
        private Transform _playerTransform;
        private bool _ownerAssigned;
        private bool _fireArmed;
        private ThrowableProjectile[] _pool;
        private ThrowableProjectile _inFlight;
        private AimReticle _reticle;
        private HeldThrowable _held;
        private ThrowableId _heldWeapon = (ThrowableId)(-1);
        private SimpleFollowCamera _camera;

        // Water gun combat (primary hold-fire; select via switch-weapon)
        [Tooltip("Tank refilled per second while standing in the pool.")]
        [SerializeField] private float waterGunRefillPerSecond = 30f;

        // Water gun state; the gun kind picks its stats via StatsFor.
        private readonly RaycastHit[] _hitBuf = new RaycastHit[8];
        private float _offerTime = -100f;   // time of the latest ground-pickup offer

        private bool _hasGun;
        private WaterGunKind _gunKind;
        private GunStats _gun;
        private bool _gunSelected;
        private float _waterAmmo;
        private float _nextWaterFire;
        private bool _zoomed;
        private PlayerWetness _ownerWetness;
        private bool _wasRefilling;
        private GameObject _gunModel;     // held-gun viewmodel (kind-specific), built lazily
        private LineRenderer _tracer;
        private float _tracerFade;
        private float _recoilT;                 // gun kick on fire
        private const float RecoilDur = 0.09f;
        private float _wallTuck;                // 0..1 gun pulled in when near a wall
        private const float GunClearDist = 1.05f;
        private WaterGunVisualProfile _visualProfile;
        private bool _visualResolved;
        private WaterGunKind _offerKind;
        private WaterGunPickup _offerPickup;

        // Match state gate: no firing, throwing or zooming while the match is in one of its UI phases.
        private IMatchService _match;
        private bool _matchResolved;

        // Boot character-select phase: weapons are hidden and the primary button is swallowed while
        // the co-op menu is up. Once the menu has been seen and is gone, it is never checked again.
        private bool _bootMenuSeen;
        private bool _bootMenuGone;            // one-way: true forever once menu handed off
        /// <summary>
        /// One-way latch: the menu must be seen at least once before its absence counts, so a frame
        /// before the canvas spawns doesn't end the boot phase early.
        /// </summary>
        private bool BootMenuUp()
        {
            if (_bootMenuGone) return false;
            if (GameObject.Find("CoopMenuCanvas") != null) { _bootMenuSeen = true; return true; }
            // First frame after the menu disappears; from here on the scene search is skipped for
            // good.
            if (_bootMenuSeen) _bootMenuGone = true;
            return false;
        }
        private bool InUiPhase()
        {
            // The match service is looked up only once; if no scope exists or resolution throws,
            // the gate stays open for the rest of this component's life.
            if (!_matchResolved)
            {
                _matchResolved = true;
                var scope = Object.FindFirstObjectByType<VContainer.Unity.LifetimeScope>();
                if (scope != null) { try { _match = scope.Container.Resolve<IMatchService>(); } catch { _match = null; } }
            }
            if (_match == null) return false;
            MatchState s = _match.State;
            // Only Countdown and Lobby block weapons; any other state, including one added later,
            // allows firing.
            return s == MatchState.Countdown || s == MatchState.Lobby;
        }

        private struct GunStats
        {
            public int MaxAmmo;
            public float Range;            // hitscan range (m)
            public float Soak;             // wetness added per hit
            public float FireInterval;     // seconds between shots
            public float SplatScale;
            public bool CanZoom;
            public float ZoomFov;
            public Color BodyTint;
            public Color Tint;             // hit splat + tracer color
            public float MuzzleZ;          // forward offset of the muzzle/tracer origin
        }

        private static GunStats StatsFor(WaterGunKind k)
        {
            switch (k)
            {
                case WaterGunKind.Pistol:
                    // Balanced: moderate range and soak, fast fire, green water.
                    return new GunStats
                    {
                        MaxAmmo = 24, Range = 22f, Soak = 12f, FireInterval = 0.16f, SplatScale = 0.55f,
                        CanZoom = false, ZoomFov = 0f,
                        BodyTint = new Color(0.2f, 0.78f, 0.45f), Tint = new Color(0.45f, 0.98f, 0.6f, 1f),
                        MuzzleZ = 0.8f,
                    };
                case WaterGunKind.Sniper:
                    // Long-range, slow rate, heavy drenching, scope zoom, purple water.
                    return new GunStats
                    {
                        MaxAmmo = 10, Range = 90f, Soak = 55f, FireInterval = 0.5f, SplatScale = 0.95f,
                        CanZoom = true, ZoomFov = 30f,
                        BodyTint = new Color(0.58f, 0.32f, 0.9f), Tint = new Color(0.74f, 0.5f, 1f, 1f),
                        MuzzleZ = 1.5f,
                    };
                default:
                    // Large tank, fast fire, medium range and soak, blue water.
                    return new GunStats
                    {
                        MaxAmmo = 40, Range = 45f, Soak = 20f, FireInterval = 0.11f, SplatScale = 0.7f,
                        CanZoom = false, ZoomFov = 0f,
                        BodyTint = new Color(0.2f, 0.55f, 0.95f), Tint = new Color(0.45f, 0.75f, 1f, 1f),
                        MuzzleZ = GunClearDist,
                    };
            }
        }

        /// <summary>Local player transform; the aim ray and the viewmodel are placed relative to it.</summary>
        public Transform BoundPlayer => _playerTransform;
        public bool HasWaterGun => _hasGun;
        public WaterGunKind CurrentGunKind => _gunKind;
        public bool WaterGunActive => GunMode;                 // the gun is the equipped viewmodel
        public int WaterAmmo => Mathf.FloorToInt(_waterAmmo);
        public int WaterAmmoMax => _hasGun ? _gun.MaxAmmo : 0;

        /// <summary>
        /// Arms the given water gun with a full tank and selects it; the held model rebuilds only
        /// when the kind actually changed.
        /// </summary>
        public void EquipWaterGun(WaterGunKind kind)
        {
            bool reskinned = !_hasGun || _gunKind != kind;
            _hasGun = true;
            _gunKind = kind;
            _gun = StatsFor(kind);
            _waterAmmo = _gun.MaxAmmo;
            _gunSelected = true;     // re-arm with it
            ClearZoom();
            if (reskinned && _gunModel != null) { Destroy(_gunModel); _gunModel = null; }
        }

        /// <summary>
        /// Offers a pickup the player is touching; ProcessGroundOffer resolves it on the next update:
        /// it is equipped automatically without a gun or for the same kind (refilling the tank), and
        /// a different kind is taken with the interact button.
        /// </summary>
        public void OfferGroundGun(WaterGunKind kind, WaterGunPickup pickup)
        {
            _offerKind = kind;
            _offerPickup = pickup;
            _offerTime = Time.time;
        }

        // True while the gun is the equipped viewmodel.
        private bool GunMode => _gunSelected && _hasGun;

        [Inject]
        public void Construct(IInputService input, IThrowableService weapons, IProjectileNetSync net, IAudioService audio)
        {
            _input = input;
            _weapons = weapons;
            _audio = audio;
            SetNetSync(net);
        }

        /// <summary>
        /// Explicit owner assignment after construction. Firing is disarmed until the primary button
        /// has been released with the new input.
        /// </summary>
        public void SetOwner(Transform playerTransform, IInputService input)
        {
            if (playerTransform != null) _playerTransform = playerTransform;
            if (input != null) _input = input;
            _ownerAssigned = true;
            _fireArmed = false;   // wait for button release before firing/zooming with this input
        }

        /// <summary>
        /// Swaps the projectile net sync (null is ignored) and moves the remote-throw subscription
        /// onto the new one.
        /// </summary>
        public void SetNetSync(IProjectileNetSync net)
        {
            if (net == null) return;
            if (_net != null) _net.RemoteThrowReceived = null;
            _net = net;
            _net.RemoteThrowReceived = ReceiveRemoteThrow;
        }

        private void Start()
        {
            // Fallback only — normal flow calls SetOwner after spawn.
            if (!_ownerAssigned)
            {
                GameObject player = GameObject.FindWithTag("Player");
                if (player != null) _playerTransform = player.transform;
            }

            // Includes inactive projectiles: they sit inactive until thrown.
            _pool = Object.FindObjectsByType<ThrowableProjectile>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            if (_audio != null) foreach (var p in _pool) p.SetAudio(_audio);
            _held = new GameObject("HeldThrowable").AddComponent<HeldThrowable>();       // display only
            _reticle = new GameObject("AimReticle").AddComponent<AimReticle>();
        }

        private void Update()
        {
            if (_input == null || _weapons == null || _playerTransform == null) return;

            // While the boot menu is up the weapon visuals are hidden and the primary press is
            // eaten, so selecting a character never throws or fires.
            if (BootMenuUp())
            {
                if (_gunModel != null && _gunModel.activeSelf) _gunModel.SetActive(false);
                if (_held != null && _held.gameObject.activeSelf) _held.gameObject.SetActive(false);
                if (_input.Current.Action1Pressed) _input.ConsumeAction1Press();
                // Disarming here means the release after closing the menu is needed before the
                // first shot.
                _fireArmed = false;
                return;
            }

            // Must run before GunMode is read below, so a gun picked up this frame is already used
            // for aim and fire.
            ProcessGroundOffer();   // walking over a weapon may equip it
            TickWaterGun();   // tank refill and tracer fade

            // Mode is sampled once; a weapon switch later in this frame takes effect on the next
            // frame's aim, viewmodel and fire.
            bool gun = GunMode;
            // Both aim paths move the same reticle, so only one may run per frame.
            if (gun) UpdateAimHitscan(); else UpdateAim();
            UpdateHeld(gun);
            UpdateLookSensitivity(gun);

            InputSnapshot snap = _input.Current;
            if (InUiPhase())
            {
                // UI phase: swallow primary presses and disarm until released.
                if (snap.Action1Pressed) _input.ConsumeAction1Press();
                _fireArmed = false;
                return;
            }
            if (!_fireArmed)
            {
                // Swallow presses until the primary button has been released once.
                if (snap.Action1Pressed) _input.ConsumeAction1Press();

                // Arming needs a frame where the button is neither held nor freshly pressed, so a
                // press carried over from a menu, a respawn or a new owner never fires on its own.
                if (!snap.Action1Held && !snap.Action1Pressed) _fireArmed = true;   // first clean release arms
            }

            // Switch-weapon button: gun ↔ throwables.
            if (snap.SwitchWeaponPressed)
            {
                CycleWeaponSelection();
                _input.ConsumeSwitchWeaponPress();
            }

            // Uses the mode sampled before the switch, so pressing switch and fire together fires
            // the weapon that was out at the start of the frame.
            if (gun)
            {
                // Hold to fire the gun.
                if (_fireArmed && (snap.Action1Held || snap.Action1Pressed)) FireWaterGun();
                // The press is eaten even when disarmed or empty, so it can't leak to other
                // listeners of the primary button.
                if (snap.Action1Pressed) _input.ConsumeAction1Press();
            }
            else if (snap.Action1Pressed)
            {
                // A throw needs a fresh press, unlike the gun, so holding the button never repeats
                // throws.
                if (_fireArmed && _weapons.CanThrow) ThrowCurrent();
                _input.ConsumeAction1Press();
            }

            // Scope: secondary button toggles zoom on guns that can zoom.
            if (snap.Action2Pressed)
            {
                // Only consumed here; on throwables or non-zoom guns the press does nothing.
                if (gun && _gun.CanZoom) ToggleZoom();
                _input.ConsumeAction2Press();
            }
        }

        private void CycleWeaponSelection()
        {
            _audio?.Play(AudioCue.UiClick);

            // With a gun: throwables → gun, gun → throwables (cycling to the next throwable).
            if (_hasGun)
            {
                // Switching in either direction drops the scope, so the zoomed FOV never survives
                // on throwables.
                if (!_gunSelected) { _gunSelected = true; ClearZoom(); }                         // throwables → gun
                else { _gunSelected = false; ClearZoom(); _weapons.CycleWeapon(); }              // gun → next throwable
                return;
            }

            // No gun: throwable cycle only.
            _weapons.CycleWeapon();
        }

        // Press-based scope toggle.
        private void ToggleZoom()
        {
            _zoomed = !_zoomed;
            ResolveCamera();
            _camera?.SetZoomFov(_zoomed ? _gun.ZoomFov : 0f);
        }

        // Look speed: full unless zoomed with the gun; slowed while zoomed, most while standing still.
        private void UpdateLookSensitivity(bool gun)
        {
            float scale = 1f;
            if (gun && _zoomed)
            {
                var sc = _input.Current;
                // Sum of absolute axes, so a diagonal 0.06/0.06 counts as moving while 0.05 on one
                // axis does not.
                bool moving = System.Math.Abs(sc.MoveX) + System.Math.Abs(sc.MoveZ) > 0.1f;
                // Zoomed scale: 0.6 while moving, 0.32 standing still, so careful sniping gets the
                // finest look control.
                scale = moving ? 0.6f : 0.32f;
            }
            _input.SetLookSensitivityScale(scale);
        }

        private void ClearZoom()
        {
            if (!_zoomed) return;
            _zoomed = false;
            ResolveCamera();
            _camera?.SetZoomFov(0f);
        }

        // Resolves a fresh pickup offer: same weapon → ammo refill; no gun → equip;
        // different weapon → swap on the interact button.
        private void ProcessGroundOffer()
        {
            // An offer is fresh for 0.1 s after the last OfferGroundGun call; the pickup must keep
            // touching to stay offered.
            if (_offerPickup == null || Time.time - _offerTime > 0.1f) return; // no fresh touch
            bool equip = false;
            if (!_hasGun) equip = true;                  // no gun yet → grab anything
            else if (_gunKind == _offerKind) equip = true; // same kind → touch refills ammo
            else if (_input.Current.InteractPressed)     // different weapon → take it on purpose
            {
                equip = true;
                _input.ConsumeInteractPress();
            }
            if (equip)
            {
                _audio?.Play(AudioCue.GunPickup);
                EquipWaterGun(_offerKind);               // swap + refill
                // Offer is cleared after use so one touch equips only once, even if OfferGroundGun
                // isn't called again.
                _offerPickup.Consume();
                _offerPickup = null;
                _offerTime = -100f;
            }
        }

        private (Vector3, Vector3) AimRay()
        {
            InputSnapshot snap = _input.Current;
            float yaw = snap.CameraYaw * Mathf.Deg2Rad;
            // Yaw-only direction: the origin push stays horizontal, so looking up or down doesn't
            // move the throw origin vertically.
            Vector3 flat = new Vector3(Mathf.Sin(yaw), 0f, Mathf.Cos(yaw));
            Vector3 dir = Quaternion.Euler(snap.CameraPitch, snap.CameraYaw, 0f) * Vector3.forward;
            // Fallback to the flat direction if the rotated vector degenerates.
            if (dir.sqrMagnitude < 0.0001f) dir = flat;
            // Example: originHeight 1.4, originForward 0.5, yaw 0 → origin is 1.4 m above and 0.5
            // m in +Z of the player's position.
            return (_playerTransform.position + Vector3.up * originHeight + flat * originForward, dir.normalized);
        }

        // Throwable aim: predict the arc and show the red landing reticle.
        private void UpdateAim()
        {
            ThrowableDefinition def = DefinitionFor(_weapons.Current);
            if (def == null || _reticle == null) return;
            // The reticle hides while the last throw is airborne, so only one predicted landing
            // shows at a time.
            if (_inFlight != null && _inFlight.IsActive) { _reticle.Hide(); return; }

            (Vector3 origin, Vector3 dir) = AimRay();
            if (PredictLanding(def, origin, dir, out Vector3 hitPoint, out Vector3 hitNormal))
                _reticle.Show(hitPoint, hitNormal, ReticleRed, Mathf.Clamp(def.SplatScale * 0.5f, 0.3f, 0.5f));
            else
                _reticle.Hide();
        }

        private SimpleFollowCamera ResolveCamera()
        {
            // Cached once found; a null result is retried on later calls.
            if (_camera != null) return _camera;
            if (_playerTransform == null) return null;

            // Prefer the camera that actually targets this owner, not just any follow camera.
            var cams = Object.FindObjectsByType<SimpleFollowCamera>(FindObjectsSortMode.None);
            for (int i = 0; i < cams.Length; i++)
            {
                Transform ct = cams[i].Target;
                // Matches either direction of parenting, so a camera targeting a child bone or a
                // parent rig of the player still counts.
                if (ct != null && (ct == _playerTransform || ct.IsChildOf(_playerTransform) ||
                                   _playerTransform.IsChildOf(ct)))
                {
                    _camera = cams[i];
                    break;
                }
            }
            return _camera;
        }

        // Held throwable, hidden while the water gun is the viewmodel.
        private void UpdateHeld(bool gunActive)
        {
            ResolveCamera();
            bool fp = _camera != null && _camera.FirstPerson;
            if (gunActive)
            {
                if (_gunModel == null) BuildGunModel();
                // Held model while the gun is out; recoil kick + wall-tuck layered onto the pose.
                if (_held != null && _held.gameObject.activeSelf) _held.gameObject.SetActive(false);
                if (_recoilT > 0f) _recoilT -= Time.deltaTime;
                // Recoil weight runs from 1 right after a shot to 0 over RecoilDur (0.09 s);
                // halfway gives 0.5 and a 4.25 cm pull back.
                float k = _recoilT > 0f ? Mathf.Clamp01(_recoilT / RecoilDur) : 0f;          // 1 → 0
                Vector3 kick = new Vector3(0f, -0.004f * k, -0.085f * k);                    // sharp, no bobble
                Quaternion kickRot = Quaternion.identity;
                if (fp && _camera != null)
                {
                    // First person: child of the camera, kick + wall-tuck applied locally.
                    if (_gunModel.transform.parent != _camera.transform)
                        _gunModel.transform.SetParent(_camera.transform, false);
                    UpdateWallTuck(_camera.transform);
                    // At full tuck the gun drops 10 cm, pulls back 26 cm and tilts up 16°.
                    Vector3 tuck = new Vector3(0f, -0.1f, -0.26f) * _wallTuck;
                    Quaternion tuckRot = Quaternion.Euler(16f * _wallTuck, 0f, 0f);
                    _gunModel.transform.localPosition = FpGunLocal + kick + tuck;
                    _gunModel.transform.localRotation = kickRot * tuckRot;
                }
                else
                {
                    // Third person must un-parent, or the camera's movement would be added to the
                    // world pose set next.
                    if (_gunModel.transform.parent != null) _gunModel.transform.SetParent(null, false);   // un-parent from camera
                    PlaceViewmodel(_gunModel.transform, fp);                 // world-space, pointed along the aim
                    Transform gt = _gunModel.transform;
                    gt.position += gt.rotation * kick;
                    gt.rotation = gt.rotation * kickRot;
                }
                _gunModel.SetActive(true);
                return;
            }
            if (_gunModel != null && _gunModel.activeSelf) _gunModel.SetActive(false);   // throwable mode: gun hidden
            if (_held == null) return;
            if (!_held.gameObject.activeSelf) _held.gameObject.SetActive(true);
            ThrowableId current = _weapons.Current;
            // The held throwable is recolored only when the current weapon changes; the -1 start
            // value forces the first set.
            if (current != _heldWeapon)
            {
                ThrowableDefinition def = DefinitionFor(current);
                if (def != null) { _held.SetWeapon(def.ProjectileColor, def.IsBalloon); _heldWeapon = current; }
            }
            Transform cam = _camera != null ? _camera.transform : null;
            _held.Tick(_playerTransform, cam, fp, Time.deltaTime);
        }

        // Wall proximity: tuck and tilt the gun when a surface is close in front of the camera (so a
        // wall can't eat the barrel). Ignores the player's own body; eases in and out.
        private void UpdateWallTuck(Transform camT)
        {
            float target = 0f;
            // Hits tagged Player are ignored so the player's own collider never tucks the gun.
            if (Physics.SphereCast(camT.position, 0.1f, camT.forward, out RaycastHit hit, GunClearDist, aimMask, QueryTriggerInteraction.Ignore) && !hit.collider.CompareTag("Player"))
                target = 1f - Mathf.Clamp01(hit.distance / GunClearDist);
            // Eases at 7 units/s, so a full tuck takes about 0.14 s.
            _wallTuck = Mathf.MoveTowards(_wallTuck, target, Time.deltaTime * 7f);
        }

        // Places the viewmodel: camera-relative in first person, otherwise beside the player pointed along the aim.
        private void PlaceViewmodel(Transform t, bool fp)
        {
            if (fp && _camera != null)
            {
                Transform cam = _camera.transform;
                t.SetPositionAndRotation(cam.position + cam.rotation * FpGunLocal, cam.rotation);
                return;
            }
            InputSnapshot snap = _input.Current;
            Quaternion look = Quaternion.Euler(snap.CameraPitch, snap.CameraYaw, 0f);
            Quaternion flat = Quaternion.Euler(0f, snap.CameraYaw, 0f);
            // Third person: 1.25 m up and offset right/forward by the yaw only, while rotation
            // follows full pitch.
            t.SetPositionAndRotation(_playerTransform.position + Vector3.up * 1.25f + flat * new Vector3(0.35f, 0f, 0.3f), look);
        }

        // Fixed-step arc sim, first hit = red reticle location.
        private bool PredictLanding(ThrowableDefinition def, Vector3 origin, Vector3 dir, out Vector3 hitPoint, out Vector3 hitNormal)
        {
            // Uses the same launch velocity and gravity as the real projectile, so the reticle
            // matches where it lands.
            Vector3 velocity = ThrowableProjectile.LaunchVelocity(def, dir);
            float gravityY = ThrowableProjectile.GravityY(def);
            Vector3 prev = origin;
            // Positions are closed-form per step, so no error builds up; 80 steps of 0.04 s cover
            // 3.2 s of flight.
            for (int i = 1; i <= MaxSteps; i++)
            {
                float t = i * StepTime;
                Vector3 p = origin + velocity * t + new Vector3(0f, 0.5f * gravityY * t * t, 0f);
                Vector3 seg = p - prev;
                float len = seg.magnitude;
                // Each step's chord is raycast, so thin colliders between samples are still
                // caught.
                if (len > 0.0001f && Physics.Raycast(prev, seg / len, out RaycastHit hit, len, aimMask, QueryTriggerInteraction.Ignore) && !hit.collider.CompareTag("Player"))
                {
                    hitPoint = hit.point;
                    hitNormal = hit.normal;
                    return true;
                }
                prev = p;
            }
            // No hit within 3.2 s: the caller hides the reticle and ignores these outputs.
            hitPoint = prev;
            hitNormal = Vector3.up;
            return false;
        }

        private void ThrowCurrent()
        {
            _audio?.Play(AudioCue.ThrowLob);
            (Vector3 origin, Vector3 dir) = AimRay();
            ThrowableId id = _weapons.Current;
            // No free pooled projectile of this kind means no throw, and no ammo is spent.
            ThrowableProjectile proj = AcquireFree(id);
            if (proj == null) return;

            _weapons.Throw();   // consume one only once a projectile is committed
            // The seed goes to both the local launch and the payload, so remote replays can
            // reproduce the same random behaviour.
            int seed = Random.Range(int.MinValue, int.MaxValue);
            // cosmeticOnly false and a thrower: only the local throw can soak, and never its own
            // thrower.
            proj.Launch(origin, dir, seed, cosmeticOnly: false, thrower: _playerTransform);   // launcher != victim
            _inFlight = proj;
            _held?.PlayThrow();
            var payload = new ThrowPayload((int)id, origin.x, origin.y, origin.z, dir.x, dir.y, dir.z, seed);
            // Sent after the local launch; the payload carries only id, origin, direction and
            // seed.
            _net?.BroadcastThrow(ref payload);
        }

        // Called by the sync layer when a remote throw payload arrives for this client.
        public void ReceiveRemoteThrow(ThrowPayload payload)
        {
            ThrowableId id = (ThrowableId)payload.WeaponId;
            ThrowableProjectile proj = AcquireFree(id);
            // A remote throw with no free matching projectile is dropped, with no effect on shared
            // state.
            if (proj == null) return;
            proj.Launch(
                new Vector3(payload.OriginX, payload.OriginY, payload.OriginZ),
                new Vector3(payload.DirX, payload.DirY, payload.DirZ),
                payload.Seed,
                cosmeticOnly: true);   // no thrower on the cosmetic replay
        }

        private ThrowableProjectile AcquireFree(ThrowableId id)
        {
            if (_pool == null) return null;
            for (int i = 0; i < _pool.Length; i++)
            {
                ThrowableProjectile p = _pool[i];
                // The pool holds every projectile of all kinds; the first inactive one of the
                // matching kind is used.
                if (p != null && p.Definition != null && p.Definition.Id == id && !p.IsActive)
                    return p;
            }
            return null;
        }

        private ThrowableDefinition DefinitionFor(ThrowableId id)
        {
            if (_pool == null) return null;
            for (int i = 0; i < _pool.Length; i++)
            {
                ThrowableProjectile p = _pool[i];
                if (p != null && p.Definition != null && p.Definition.Id == id)
                    return p.Definition;
            }
            return null;
        }

        /// <summary>
        /// Resets zoom, sensitivity and arming on every enable, so a respawned player needs a
        /// release before firing.
        /// </summary>
        private void OnEnable() { _zoomed = false; ResolveCamera(); _camera?.SetZoomFov(0f); _input?.SetLookSensitivityScale(1f); _fireArmed = false; }   // clean state every (re)spawn; sensitivity full
        private void OnDisable()
        {
            // Gun model, held throwable and reticle are not children of the player: hide them, stop the
            // refill loop, reset zoom and look speed.
            if (_gunModel != null) _gunModel.SetActive(false);
            if (_held != null && _held.gameObject.activeSelf) _held.gameObject.SetActive(false);
            if (_reticle != null) _reticle.Hide();
            _audio?.StopLoop(AudioCue.WaterRefill);
            _wasRefilling = false;
            ClearZoom();
            _input?.SetLookSensitivityScale(1f);
        }
        private void OnDestroy()
        {
            ClearZoom();
            _audio?.StopLoop(AudioCue.WaterRefill);
            if (_net != null) _net.RemoteThrowReceived = null;
            if (_reticle != null) Destroy(_reticle.gameObject);
            if (_held != null) Destroy(_held.gameObject);
            if (_gunModel != null) Destroy(_gunModel);
            if (_tracer != null) Destroy(_tracer.gameObject);
        }

        // ---- water gun (hold-fire) -------------------------------------------

        /// <summary>Refills the tank while the owning player is protected in the pool and fades the tracer.</summary>
        private void TickWaterGun()
        {
            bool refilling = false;
            if (_hasGun)
            {
                if (_ownerWetness == null && _playerTransform != null)
                {
                    // Wetness is looked up lazily on the player or its parents and cached once
                    // found.
                    _ownerWetness = _playerTransform.GetComponentInParent<PlayerWetness>();
                    _ownerWetness?.SetAudio(_audio);
                }
                // Refill needs the pool protection flag and a tank below max; it stops at MaxAmmo.
                refilling = _ownerWetness != null && _ownerWetness.IsProtected && _waterAmmo < _gun.MaxAmmo;
                // At 30/s a Pistol (24) refills from empty in 0.8 s, a Sniper (10) in about 0.33
                // s.
                if (refilling) _waterAmmo = Mathf.Min(_gun.MaxAmmo, _waterAmmo + waterGunRefillPerSecond * Time.deltaTime);
            }
            // Loop starts and stops only on edges, so the refill sound isn't restarted every
            // frame.
            if (refilling && !_wasRefilling) _audio?.PlayLoop(AudioCue.WaterRefill);
            else if (!refilling && _wasRefilling) _audio?.StopLoop(AudioCue.WaterRefill);
            _wasRefilling = refilling;

            // Decay tracer.
            if (_tracer != null && _tracerFade > 0f)
            {
                // Fades at 4/s, so a tracer is visible for 0.25 s.
                _tracerFade -= Time.deltaTime * 4f;
                if (_tracerFade <= 0f) _tracer.enabled = false;
                else { Color c = _gun.Tint; c.a = _tracerFade; _tracer.startColor = c; _tracer.endColor = c; }
            }
        }

        // Gun aim: reticle at the first hit along the aim ray, or at full range; smaller while zoomed.
        private void UpdateAimHitscan()
        {
            if (_reticle == null) return;
            (Vector3 origin, Vector3 dir) = AimRay();
            float reticleDiameter = _zoomed ? 0.22f : 0.35f;
            // With no hit the reticle sits at full range facing back along the ray.
            if (WaterGunRay(origin, dir, out RaycastHit hit)) _reticle.Show(hit.point, hit.normal, ReticleRed, reticleDiameter);
            else _reticle.Show(origin + dir * _gun.Range, -dir, ReticleRed, reticleDiameter);
        }

        // Closest hit within range, ignoring the shooter's own hierarchy.
        private bool WaterGunRay(Vector3 origin, Vector3 dir, out RaycastHit best)
        {
            best = default;
            bool found = false;
            // Only the first 8 hits are kept, with no ordering; the closest is picked below.
            int n = Physics.RaycastNonAlloc(origin, dir, _hitBuf, _gun.Range, aimMask, QueryTriggerInteraction.Ignore);
            float bestDist = float.MaxValue;
            for (int i = 0; i < n; i++)
            {
                var h = _hitBuf[i];
                // Any collider under the shooter's root is skipped, so the ray never hits the
                // shooter.
                if (_playerTransform != null && h.collider.transform.root == _playerTransform.root) continue;
                if (h.distance < bestDist) { bestDist = h.distance; best = h; found = true; }
            }
            return found;
        }

        private void FireWaterGun()
        {
            // An empty tank plays the denied sound at most every 0.4 s while the button is held.
            if (_waterAmmo < 1f)
            {
                if (Time.time >= _nextWaterFire) { _audio?.Play(AudioCue.WaterDryFire); _nextWaterFire = Time.time + 0.4f; }
                return;
            }
            if (Time.time < _nextWaterFire) return;
            _nextWaterFire = Time.time + _gun.FireInterval;
            // Ammo is fractional from refill; a shot needs at least 1 and spends exactly 1.
            _waterAmmo = Mathf.Max(0f, _waterAmmo - 1f);
            _audio?.Play(AudioCue.WaterFire);

            (Vector3 origin, Vector3 dir) = AimRay();
            Vector3 endPoint = origin + dir * _gun.Range;

            if (WaterGunRay(origin, dir, out RaycastHit hit))
            {
                endPoint = hit.point;
                var wet = hit.collider.GetComponentInParent<IWettable>();
                // Friendly fire off: never drench a teammate.
                var shooter = _playerTransform != null ? _playerTransform.GetComponent<MatchParticipant>() : null;
                var wetParticipant = hit.collider.GetComponentInParent<MatchParticipant>();
                // Friendly hits skip the soak but still splat and bob below.
                bool ffSame = MatchParticipant.AreFriendly(shooter, wetParticipant);
                if (wet != null && !ffSame)
                {
                    // Head shot when the hit lands in the upper part of the collider bounds.
                    var b = hit.collider.bounds;
                    // Head zone: at or above 35% of the half-height over the bounds center; a 2 m
                    // tall collider gives 0.35 m above center.
                    bool head = hit.point.y >= b.center.y + b.extents.y * 0.35f;
                    // Remote proxy: the soak is requested on the owner's simulation instead of
                    // soaking the local mirror.
                    var remoteSoak = hit.collider.GetComponentInParent<JALMENIA.Core.Combat.INetSoakable>();
                    // A remote proxy isn't soaked locally; its owner applies the soak, so the
                    // local hit marker can't know about a down and always reports false.
                    if (remoteSoak != null && remoteSoak.IsRemoteProxy)
                    {
                        remoteSoak.RequestRemoteSoak(_gun.Soak, head, AttackerId());
                        GameHUD.NotifyLocalHit(false);
                    }
                    else
                    {
                        bool wasDry = !wet.IsSoaked;
                        wet.Splash(_gun.Soak, head);
                        // A down counts only on the shot that took the target from dry to soaked,
                        // so later hits on a soaked target don't re-register.
                        bool downed = wasDry && wet.IsSoaked;
                        if (shooter != null && wetParticipant != null) shooter.RegisterHit(wetParticipant, downed);
                        GameHUD.NotifyLocalHit(downed);
                        if (downed && wetParticipant != null)
                            GameHUD.PushKillFeed(shooter != null ? shooter.DisplayName : null,
                                shooter != null ? shooter.Team : Team.None,
                                wetParticipant.DisplayName, wetParticipant.Team);
                    }
                }
                Component wetComponent = wet as Component;
                SplatPool.Splat(hit.point, hit.normal, _gun.Tint, wetComponent != null ? wetComponent.transform : null, _gun.SplatScale);
                // float bobbing (splash reaction)
                var bob = hit.collider.GetComponentInParent<PoolFloatBob>();
                if (bob != null) bob.Hit(dir);
            }

            // Tracer + kick — from the gun's own muzzle (first-person, else world estimate).
            Vector3 muzzle = _camera != null && _camera.FirstPerson
                ? _camera.transform.TransformPoint(new Vector3(0.18f, -0.13f, _gun.MuzzleZ))
                : origin + dir * 0.4f;
            ShowTracer(muzzle, endPoint);
            _recoilT = RecoilDur;
            _held?.PlayThrow();
        }

        /// <summary>Player id of the shooter stamped on a remote-proxy water hit; 0 when the player
        /// has no net match agent.</summary>
        private int AttackerId()
        {
            if (_attackerAgent == null && _playerTransform != null)
                _attackerAgent = _playerTransform.GetComponent<JALMENIA.Core.Match.INetMatchAgent>();
            return _attackerAgent != null ? _attackerAgent.PlayerId : 0;
        }
        private JALMENIA.Core.Match.INetMatchAgent _attackerAgent;

        private void ShowTracer(Vector3 a, Vector3 b)
        {
            if (_tracer == null)
            {
                var go = new GameObject("WaterTracer");
                _tracer = go.AddComponent<LineRenderer>();
                _tracer.widthMultiplier = 0.06f;
                _tracer.numCapVertices = 2;
                _tracer.positionCount = 2;
                var sh = Shader.Find("Sprites/Default");
                if (sh != null) _tracer.material = new Material(sh);
            }
            _tracer.SetPosition(0, a);
            _tracer.SetPosition(1, b);
            // Wider for bigger splats: Pistol 0.0665, Sniper 0.0785.
            _tracer.widthMultiplier = 0.05f + _gun.SplatScale * 0.03f;
            _tracer.startColor = _gun.Tint;
            _tracer.endColor = _gun.Tint;
            _tracer.enabled = true;
            _tracerFade = 1f;
        }

        // Held gun viewmodel: the visual profile's model when one is configured, otherwise a
        // per-kind model built from primitives.
        private void BuildGunModel()
        {
            _gunModel = new GameObject("HeldWaterGun");
            // A configured profile model replaces the primitive build entirely.
            if (TryAttachModel(_gunModel.transform, held: true))
            {
                EnableShadows(_gunModel);
                // Built hidden; UpdateHeld activates it after placing it.
                _gunModel.SetActive(false);
                return;
            }

            Color c = _gun.BodyTint;
            Material body = MakeLit(c);
            Material dark = MakeLit(new Color(c.r * 0.75f, c.g * 0.75f, c.b * 0.75f));
            Material tip = MakeLit(new Color(0.95f, 0.85f, 0.2f));
            Material tank = MakeLit(new Color(0.1f, 0.1f, 0.12f));

            switch (_gunKind)
            {
                case WaterGunKind.Pistol:
                    // Handgun: slide, grip frame, pump on top, pump handle below.
                    Part(new Vector3(0f, 0f, 0.18f), new Vector3(0.07f, 0.07f, 0.28f), body);            // slide
                    Part(new Vector3(0f, -0.02f, 0f), new Vector3(0.11f, 0.13f, 0.2f), dark);             // grip frame
                    Part(new Vector3(0f, 0.1f, -0.03f), new Vector3(0.09f, 0.1f, 0.14f), tip);            // pump
                    Part(new Vector3(0f, -0.15f, -0.05f), new Vector3(0.07f, 0.18f, 0.09f), body);        // pump handle
                    break;
                case WaterGunKind.Sniper:
                    // Long barrel, receiver, scope on top, stock below.
                    Part(new Vector3(0f, 0f, 0.55f), new Vector3(0.07f, 0.07f, 0.95f), body);             // barrel
                    Part(new Vector3(0f, -0.02f, 0.05f), new Vector3(0.13f, 0.15f, 0.45f), dark);         // receiver
                    Part(new Vector3(0f, 0.16f, 0.1f), new Vector3(0.06f, 0.42f, 0.06f), tank, PrimitiveType.Cylinder); // scope tube
                    Part(new Vector3(0f, 0.14f, -0.05f), new Vector3(0.1f, 0.14f, 0.22f), tip);             // scope lens
                    Part(new Vector3(0f, -0.18f, -0.1f), new Vector3(0.08f, 0.22f, 0.11f), body);          // stock
                    // Child index 2 is the scope tube, the third Part added above; reordering the
                    // parts breaks this.
                    _gunModel.transform.GetChild(2).localRotation = Quaternion.Euler(90f, 0f, 0f);        // scope tube along the barrel
                    break;
                default:
                    Part(new Vector3(0f, 0f, 0.3f), new Vector3(0.08f, 0.08f, 0.55f), body);            // tube
                    Part(new Vector3(0f, -0.02f, 0.02f), new Vector3(0.14f, 0.16f, 0.34f), dark);         // body
                    Part(new Vector3(0f, 0.13f, -0.04f), new Vector3(0.1f, 0.14f, 0.22f), tip);          // cap
                    Part(new Vector3(0f, -0.17f, -0.08f), new Vector3(0.08f, 0.2f, 0.1f), body);         // grip
                    break;
            }
            EnableShadows(_gunModel);
            _gunModel.SetActive(false);
        }

        // One collider-free primitive part of the procedural gun model.
        private void Part(Vector3 localPos, Vector3 localScale, Material mat, PrimitiveType prim = PrimitiveType.Cube)
        {
            GameObject go = GameObject.CreatePrimitive(prim);
            go.transform.SetParent(_gunModel.transform, false);
            go.transform.localPosition = localPos;
            go.transform.localScale = localScale;
            go.GetComponent<MeshRenderer>().sharedMaterial = mat;
            Collider col = go.GetComponent<Collider>();
            // Colliders are removed so the viewmodel can't block the aim rays or the player.
            if (col != null) Destroy(col);
        }

        private static void EnableShadows(GameObject go)
        {
            foreach (Renderer r in go.GetComponentsInChildren<Renderer>(true))
                if (r != null) r.shadowCastingMode = ShadowCastingMode.TwoSided;
        }

        private bool TryAttachModel(Transform parent, bool held)
        {
            WaterGunVisualProfile profile = ResolveProfile();
            WaterGunVisualProfile.Entry entry = profile != null ? profile.Find(_gunKind) : null;
            if (entry == null || entry.Model == null) return false;
            GameObject model = Object.Instantiate(entry.Model);
            model.name = "Model";
            Transform t = model.transform;
            t.SetParent(parent, false);
            t.localPosition = held ? entry.HeldPosition : entry.PickupPosition;
            t.localRotation = Quaternion.Euler(held ? entry.HeldEuler : entry.PickupEuler);
            t.localScale = Vector3.one * (held ? entry.HeldScale : entry.PickupScale);
            // Colliders on the profile model are stripped for the same reason as on primitive
            // parts.
            foreach (Collider c in model.GetComponentsInChildren<Collider>(true)) Destroy(c);
            return true;
        }

        private WaterGunVisualProfile ResolveProfile()
        {
            // The profile is resolved once; if no provider exists at that time, primitive models
            // are used from then on.
            if (_visualResolved) return _visualProfile;
            _visualResolved = true;
            WaterGunVisualProvider provider = FindFirstObjectByType<WaterGunVisualProvider>();
            _visualProfile = provider != null ? provider.Profile : null;
            return _visualProfile;
        }

        private static Material MakeUnlit(Color c)
        {
            // Unlit sprite material, Standard as fallback.
            return new Material(Shader.Find("Sprites/Default") ?? Shader.Find("Standard")) { color = c };
        }

        // Lit Standard material, legacy diffuse as fallback.
        private static Material MakeLit(Color c)
        {
            return new Material(Shader.Find("Standard") ?? Shader.Find("Legacy Shaders/Diffuse")) { color = c };
        }
    }
}
