/*
 * Runs all player locomotion in FixedUpdate. Each step reads and consumes the button presses,
 * probes the ground with a sphere cast, then hands the velocity to exactly one of swim, dash,
 * ground pound or run-and-jump. The body is then turned and the velocity written back. Arena speed
 * scale and push are one-step requests taken and reset at the start of each step. Gravity is
 * handled by adding world gravity back and subtracting the profile's own, so the body falls at the
 * profile's rate whether or not the Rigidbody uses gravity.
 */
using JALMENIA.Core.Audio;
using JALMENIA.Core.Input;
using JALMENIA.Domain.Movement;
using UnityEngine;
using VContainer;

namespace JALMENIA.Services.Movement {
    /// <summary>
    /// Player locomotion on the player root, beside its Rigidbody. Each physics step it reads its
    /// <see cref="IInputService"/> and drives the body with <see cref="MovementProfileData.Canonical"/>:
    /// camera-relative running with acceleration and air control, jump with coyote time and a jump
    /// buffer, charge jump (when the profile gives it a hold time), double jump, dash, ground pound,
    /// and swimming while inside water. The profile's gravity replaces the world's for the body.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Rigidbody))]
    public sealed class MovementService : MonoBehaviour {
        /// <summary>
        /// Lifts the probe sphere this far above the collider's base, and the cast distance adds it
        /// back, so the cast reaches groundProbeDistance below the feet.
        /// </summary>
        private const float ProbeLift = 0.05f;
        private const int MaxJumps = 2;

        [Tooltip("Degrees per second the body turns toward the move direction.")]
        [SerializeField] private float turnDegPerSec = 720f;
        [Tooltip("How far below the feet the ground still counts as under them.")]
        [SerializeField] private float groundProbeDistance = 0.08f;
        [SerializeField] private LayerMask groundMask = Physics.DefaultRaycastLayers;

        private readonly MovementProfileData _profile = MovementProfileData.Canonical;
        private IInputService _input;
        private IAudioService _audio;
        private Rigidbody _rb;
        private Collider _collider;

        private float _lastGroundedTime = float.NegativeInfinity;
        private float _lastJumpTime = float.NegativeInfinity;
        private float _jumpBufferedUntil = float.NegativeInfinity;
        private bool _charging;
        private float _chargeTime;
        private bool _dashRequested;
        private bool _poundRequested;
        private bool _airDashUsed;
        private float _dashEndTime;
        private Vector3 _dashDir;
        /// <summary>
        /// A count, not a flag, so overlapping water volumes keep the body swimming until it has
        /// left all of them.
        /// </summary>
        private int _waterCount;
        private float _arenaSpeedScale = 1f;
        private Vector3 _arenaPush;
        /// <summary>
        /// The push written into the last step's velocity, taken back out before the next step so a
        /// current carries the body without building up speed.
        /// </summary>
        private Vector3 _appliedPush;

        public MovementState CurrentState { get; private set; } = MovementState.Airborne;
        public bool IsGrounded { get; private set; }
        /// <summary>0 on the ground, 1 after the ground jump (or once coyote time ran out), 2 after the double jump.</summary>
        public int JumpsUsedSinceGrounded { get; private set; }
        /// <summary>0..1 share of the charge-jump hold while charging on the ground.</summary>
        public float JumpCharge01 => _profile.ChargeJumpMaxHoldTime > 0f ? Mathf.Clamp01(_chargeTime / _profile.ChargeJumpMaxHoldTime) : 0f;
        private bool InWater => _waterCount > 0;

        [Inject]
        public void Construct(IInputService input, IAudioService audio) {
            _input = input;
            _audio = audio;
        }

        /// <summary>Drives this body from another input source (a second local player, a bot).</summary>
        public void SetInput(IInputService input) => _input = input;

        /// <summary>Scales run speed for the next physics step only (speed strips re-apply it every step).</summary>
        public void SetArenaSpeedScale(float scale) => _arenaSpeedScale = scale;

        /// <summary>Adds a carrying velocity for the next physics step only (water currents re-apply it every step).</summary>
        public void AddArenaPush(Vector3 velocity) => _arenaPush += velocity;

        public void EnterWater() => _waterCount++;

        public void ExitWater() {
            if (_waterCount == 0) return;
            if (--_waterCount == 0 && CurrentState == MovementState.Swimming) CurrentState = MovementState.Airborne;
        }

        /// <summary>Drops jumps, charge, dash, ground pound and buffered presses, e.g. after a teleport.</summary>
        public void ResetLocomotionState() {
            _jumpBufferedUntil = float.NegativeInfinity;
            _lastJumpTime = float.NegativeInfinity;
            _charging = false;
            _chargeTime = 0f;
            _dashRequested = _poundRequested = _airDashUsed = false;
            _arenaSpeedScale = 1f;
            _arenaPush = _appliedPush = Vector3.zero;
            JumpsUsedSinceGrounded = 0;
            // _rb is null before Awake, so a reset at that point counts the body as airborne.
            IsGrounded = _rb != null && ProbeGround();
            _lastGroundedTime = IsGrounded ? Time.time : float.NegativeInfinity;
            CurrentState = InWater ? MovementState.Swimming : IsGrounded ? MovementState.Grounded : MovementState.Airborne;
        }

        private void Awake() {
            _rb = GetComponent<Rigidbody>();
            _collider = GetComponent<CapsuleCollider>();
            if (_collider == null) _collider = GetComponent<Collider>();
        }

        // A push from before the pause must not be taken back out of the velocity later.
        private void OnDisable() => _appliedPush = Vector3.zero;

        private void FixedUpdate() {
            // Taken and cleared first, even on a kinematic step, so a request never outlives the
            // step it was made for.
            float scale = _arenaSpeedScale;
            Vector3 push = _arenaPush;
            _arenaSpeedScale = 1f;
            _arenaPush = Vector3.zero;
            if (_rb == null || _rb.isKinematic) {
                _appliedPush = Vector3.zero;
                return;
            }

            float dt = Time.fixedDeltaTime, now = Time.time;
            InputSnapshot inp = _input != null ? _input.Current : default;
            ReadPresses(inp, now);

            bool wasGrounded = IsGrounded;
            // Removing last step's push leaves the body's own velocity; e.g. a run speed of 6 plus
            // a push of 2 along x reads back as 6, and this step's push is added again at the end.
            Vector3 v = _rb.linearVelocity - _appliedPush;
            // A body still moving up faster than 0.01 is never grounded, so a jump's first steps
            // don't snap back to Grounded.
            IsGrounded = v.y <= 0.01f && ProbeGround();
            if (IsGrounded) {
                _lastGroundedTime = now;
                if (!wasGrounded) _audio?.Play(AudioCue.Land);
                JumpsUsedSinceGrounded = 0;
                _airDashUsed = false;
                if (CurrentState != MovementState.Dashing) CurrentState = MovementState.Grounded;
            } else if (JumpsUsedSinceGrounded == 0 && now - _lastGroundedTime > _profile.CoyoteTime) {
                JumpsUsedSinceGrounded = 1;
            }

            Vector3 move = MoveDirection(inp);
            if (InWater) {
                Swim(ref v, move, inp, scale, now, dt);
            } else if (CurrentState == MovementState.Dashing || StartDash(move, now)) {
                Dash(ref v, move, inp, scale, now, dt);
            } else if (CurrentState == MovementState.GroundPounding || StartGroundPound()) {
                // The pound replaces all velocity with a straight drop at the profile speed.
                // Adding world gravity back cancels the physics step's own gravity, so the drop
                // speed stays fixed until the ground check sets Grounded.
                v = new Vector3(0f, -_profile.GroundPoundDownVelocity, 0f);
                v.y += WorldGravity() * dt;
            } else {
                if (!IsGrounded) CurrentState = MovementState.Airborne;
                Run(ref v, move, scale, dt);
                Jump(ref v, inp, now);
                // Falling uses the multiplied gravity; e.g. with gravity 30 and multiplier 2, a
                // falling body gains 60 units per second downward.
                float g = v.y < 0f ? _profile.Gravity * _profile.FallGravityMultiplier : _profile.Gravity;
                v.y -= (g - WorldGravity()) * dt;
            }

            Face(move, dt);
            _appliedPush = push;
            _rb.linearVelocity = v + push;
        }

        private void ReadPresses(InputSnapshot inp, float now) {
            // Returns early when nothing was pressed, so presses are consumed only on steps that
            // record one.
            if (!inp.JumpPressed && !inp.DivePressed && !inp.GroundPoundPressed) return;
            // A press is kept for JumpBuffer seconds, so one made just before landing still jumps
            // on touchdown.
            if (inp.JumpPressed) _jumpBufferedUntil = now + _profile.JumpBuffer;
            if (inp.DivePressed) _dashRequested = true;
            if (inp.GroundPoundPressed) _poundRequested = true;
            // Presses are taken once, so no other system acts on the same press.
            _input.ConsumeMovementPresses();
        }

        private Vector3 MoveDirection(InputSnapshot inp) {
            var stick = new Vector3(inp.MoveX, 0f, inp.MoveZ);
            // Stick input inside the deadzone counts as none. Outside it, the length is capped at
            // 1 so diagonals are not faster, and the direction is turned by the camera yaw.
            if (stick.magnitude <= _profile.InputDeadzone) return Vector3.zero;
            return Quaternion.Euler(0f, inp.CameraYaw, 0f) * Vector3.ClampMagnitude(stick, 1f);
        }

        private void Run(ref Vector3 v, Vector3 move, float scale, float dt) {
            var flat = new Vector3(v.x, 0f, v.z);
            Vector3 target = move * (_profile.RunSpeed * scale);
            // Acceleration that reaches RunSpeed from rest in TimeToTopSpeed; the floor on the
            // divisor avoids dividing by zero.
            float accel = _profile.RunSpeed / Mathf.Max(0.0001f, _profile.TimeToTopSpeed);
            // Pushing against the current motion uses TurnAccelMultiplier, and in the air
            // AirControlMultiplier scales the result too; the two stack.
            if (Vector3.Dot(flat, target) < 0f) accel *= _profile.TurnAccelMultiplier;
            if (!IsGrounded) accel *= _profile.AirControlMultiplier;
            flat = Vector3.MoveTowards(flat, target, accel * dt);
            v = new Vector3(flat.x, v.y, flat.z);
        }

        private void Jump(ref Vector3 v, InputSnapshot inp, float now) {
            bool buffered = now <= _jumpBufferedUntil;
            // Coyote time: for CoyoteTime seconds after leaving the ground, with no jump used, a
            // jump still counts as a ground jump.
            bool canGroundJump = IsGrounded || (JumpsUsedSinceGrounded == 0 && now - _lastGroundedTime <= _profile.CoyoteTime);

            if (_profile.ChargeJumpMaxHoldTime > 0f) {
                // A charge starts with a press on the ground and launches when the button is let go.
                if (!_charging && buffered && canGroundJump) {
                    _charging = true;
                    _chargeTime = 0f;
                    _jumpBufferedUntil = float.NegativeInfinity;
                    buffered = false;
                }
                if (_charging) {
                    // Losing the ground or the coyote window cancels the charge without jumping.
                    if (!canGroundJump) {
                        _charging = false;
                        _chargeTime = 0f;
                    } else if (inp.JumpHeld) {
                        // Returns so no other jump can fire while the button is held.
                        _chargeTime = Mathf.Min(_chargeTime + Time.fixedDeltaTime, _profile.ChargeJumpMaxHoldTime);
                        return;
                    } else {
                        // Height grows linearly with the charge share, and the launch speed is
                        // sqrt(2 g h); e.g. gravity 30 and a height of 2.4 give 12.
                        float height = _profile.JumpHeight + JumpCharge01 * _profile.ChargeJumpBonusHeight;
                        _charging = false;
                        _chargeTime = 0f;
                        Launch(ref v, Mathf.Sqrt(2f * _profile.Gravity * height), 1, now);
                        return;
                    }
                }
            }

            if (!buffered) return;
            if (canGroundJump) {
                Launch(ref v, _profile.JumpInitialVelocity, 1, now);
            } else if (JumpsUsedSinceGrounded < MaxJumps && now - _lastJumpTime >= _profile.DoubleJumpLockout) {
                Launch(ref v, _profile.DoubleJumpKickVelocity, 2, now);
            }
        }

        private void Launch(ref Vector3 v, float upSpeed, int jumpsUsed, float now) {
            bool doubleJump = jumpsUsed == 2;
            v.y = upSpeed;
            JumpsUsedSinceGrounded = jumpsUsed;
            IsGrounded = false;
            CurrentState = MovementState.Airborne;
            _jumpBufferedUntil = float.NegativeInfinity;
            _lastJumpTime = now;
            _audio?.Play(doubleJump ? AudioCue.DoubleJump : AudioCue.Jump);
        }

        private bool StartDash(Vector3 move, float now) {
            if (!_dashRequested) return false;
            _dashRequested = false;
            // One dash per stretch of air time; landing clears _airDashUsed, and a refused request
            // is dropped, not kept.
            if (!IsGrounded && _airDashUsed) return false;
            if (!IsGrounded) _airDashUsed = true;
            Vector3 fwd = transform.forward;
            // Without stick input the dash follows the body's facing, flattened to the ground
            // plane.
            _dashDir = move.sqrMagnitude > 1e-4f ? move.normalized : new Vector3(fwd.x, 0f, fwd.z).normalized;
            _dashEndTime = now + _profile.DashDuration;
            CurrentState = MovementState.Dashing;
            _audio?.Play(AudioCue.Dash);
            return true;
        }

        private void Dash(ref Vector3 v, Vector3 move, InputSnapshot inp, float scale, float now, float dt) {
            // Holding the dash button stretches it up to the profile's hold limit.
            bool held = _profile.DashMaxHoldDuration > 0f && inp.DiveHeld && now < _dashEndTime - _profile.DashDuration + _profile.DashMaxHoldDuration;
            if (now >= _dashEndTime && !held) {
                CurrentState = IsGrounded ? MovementState.Grounded : MovementState.Airborne;
                // On ending, horizontal speed is capped at run speed and vertical speed is zeroed,
                // so the body does not keep its dash speed.
                var flat = Vector3.ClampMagnitude(new Vector3(v.x, 0f, v.z), _profile.RunSpeed * scale);
                v = new Vector3(flat.x, 0f, flat.z);
                return;
            }
            if (move.sqrMagnitude > 1e-4f) {
                // Steering turns the dash at most DashTurnDegPerSec degrees per second toward the
                // stick.
                Quaternion toward = Quaternion.RotateTowards(Quaternion.LookRotation(_dashDir), Quaternion.LookRotation(move), _profile.DashTurnDegPerSec * dt);
                _dashDir = toward * Vector3.forward;
            }
            v = _dashDir * _profile.DashSpeed;
            // Vertical velocity is set to cancel this step's world gravity, so a dash holds its
            // height.
            v.y = WorldGravity() * dt;
        }

        private bool StartGroundPound() {
            if (!_poundRequested) return false;
            _poundRequested = false;
            if (IsGrounded) return false;
            CurrentState = MovementState.GroundPounding;
            return true;
        }

        private void Swim(ref Vector3 v, Vector3 move, InputSnapshot inp, float scale, float now, float dt) {
            CurrentState = MovementState.Swimming;
            // Dash and pound requests made in water are dropped, so they don't fire on leaving it.
            _dashRequested = _poundRequested = false;
            var flat = Vector3.MoveTowards(new Vector3(v.x, 0f, v.z), move * (_profile.SwimMaxSpeed * scale), _profile.SwimAccel * dt);
            float vy = v.y;
            // A buffered jump gives a fixed upward burst; holding jump rises and holding pound or
            // dive sinks, each eased by SwimAccel.
            if (now <= _jumpBufferedUntil) {
                vy = _profile.SwimSurfaceJumpBoost;
                _jumpBufferedUntil = float.NegativeInfinity;
            } else if (inp.JumpHeld) {
                vy = Mathf.MoveTowards(vy, _profile.SwimAscendSpeed, _profile.SwimAccel * dt);
            } else if (inp.GroundPoundHeld || inp.DiveHeld) {
                vy = Mathf.MoveTowards(vy, -_profile.SwimDescendSpeed, _profile.SwimAccel * dt);
            } else {
                vy += _profile.SwimBuoyancy * dt;
                // With no vertical input, buoyancy lifts and drag pulls vertical speed toward
                // zero; the drag factor is capped at 1, so a long step cannot reverse the motion.
                vy -= vy * Mathf.Min(1f, _profile.SwimVerticalDrag * dt);
            }
            // The water carries the body: the world's gravity is cancelled while swimming.
            v = new Vector3(flat.x, vy + WorldGravity() * dt, flat.z);
        }

        private void Face(Vector3 move, float dt) {
            Vector3 dir = CurrentState == MovementState.Dashing ? _dashDir : move;
            if (dir.sqrMagnitude < 1e-4f) return;
            Quaternion target = Quaternion.LookRotation(new Vector3(dir.x, 0f, dir.z));
            // Turns at most turnDegPerSec per second; e.g. at 720 with a 0.02 s step, 14.4 degrees
            // per step.
            _rb.MoveRotation(Quaternion.RotateTowards(_rb.rotation, target, turnDegPerSec * dt));
        }

        /// <summary>The downward speed the physics step adds per second when the body uses world gravity.</summary>
        private float WorldGravity() => _rb.useGravity ? -Physics.gravity.y : 0f;

        private bool ProbeGround() {
            Bounds b = _collider != null ? _collider.bounds : new Bounds(transform.position, Vector3.zero);
            // The probe radius is 90% of the narrower horizontal half-width, with a minimum of
            // 0.05, so the sphere stays inside the collider's footprint.
            float radius = Mathf.Max(0.05f, Mathf.Min(b.extents.x, b.extents.z) * 0.9f);
            var origin = new Vector3(b.center.x, b.min.y + radius + ProbeLift, b.center.z);
            foreach (RaycastHit hit in Physics.SphereCastAll(origin, radius, Vector3.down, ProbeLift + groundProbeDistance, groundMask, QueryTriggerInteraction.Ignore)) {
                // Hits on the body's own Rigidbody and on surfaces steeper than 60 degrees
                // (normal.y below 0.5) don't count as ground.
                if (hit.collider.attachedRigidbody == _rb || hit.normal.y < 0.5f) continue;
                return true;
            }
            return false;
        }
    }
}
