using JALMENIA.Services.Movement;
using UnityEngine;

namespace JALMENIA.Presentation.Character
{
    /// <summary>
    /// Locomotion reaction for a Humanoid character: drives the Animator's locomotion
    /// parameters off the character's actual movement, and spawns lightweight
    /// particle VFX (footstep dust, jump burst, dash streak).
    ///
    /// Lives on the player persona so it survives <see cref="CharacterModelBinder"/> swapping
    /// the Visuals child — bind calls <see cref="SetAnimator"/> instead of re-adding this
    /// component per character.
    ///
    /// Parameters missing on a given controller are skipped via cached flags.
    /// </summary>
    [RequireComponent(typeof(Rigidbody))]
    public sealed class HumanoidCharacterAnimator : MonoBehaviour
    {
        // Parameter names: Speed / Grounded / Vert / Hor / IsJump.
        private static readonly int SpeedHash    = Animator.StringToHash("Speed");
        private static readonly int GroundedHash = Animator.StringToHash("Grounded");
        private static readonly int VertHash     = Animator.StringToHash("Vert");
        private static readonly int HorHash      = Animator.StringToHash("Hor");
        private static readonly int IsJumpHash   = Animator.StringToHash("IsJump");

        [Tooltip("Run speed (m/s) that maps Vert/Hor to ±1. Match MovementProfile's run speed.")]
        [SerializeField] private float runSpeed  = 5.5f;
        [Tooltip("Blend smoothing time for the locomotion parameters (s).")]
        [SerializeField] private float blendDamp = 0.1f;

        private MovementService _movement;
        private Rigidbody       _rb;
        private Animator        _animator;

        // Resolved once per SetAnimator — safe against controllers missing a parameter.
        private bool _hasSpeed, _hasGrounded, _hasVert, _hasHor, _hasJump;

        private Vector3 _lastPos;
        private bool    _hasLastPos;

        private ParticleSystem _footDust;
        private ParticleSystem _jumpBurst;
        private ParticleSystem _dashStreak;
        private ParticleSystem.EmissionModule _dashEmission;

        // Edge-detection / phase state.
        private bool  _wasGrounded = true;
        private bool  _wasDashing;
        private float _stepPhase;
        private float _lastFootfallPhaseBucket;
        private float _chargeAtTakeoff;
        private Material _particleMat;

        private const float StepFreq = 3.7f;   // strides per second at max |Speed| 1
        private const float MaxSpeed = 5.5f;   // horizontal m/s mapped to Speed param 1

        private void Awake()
        {
            _rb = GetComponent<Rigidbody>();
            _movement = GetComponent<MovementService>();
            Rebind();
            BuildVfx();
        }

        /// <summary>Find the Animator on the current Visuals child (if any). Cheap no-op with no animator.</summary>
        public void Rebind() => SetAnimator(GetComponentInChildren<Animator>(true));

        public void SetAnimator(Animator animator)
        {
            _animator = animator;
            _hasSpeed = _hasGrounded = _hasVert = _hasHor = _hasJump = false;
            if (_animator != null)
            {
                // The Rigidbody and movement service move the body, so root motion would add a
                // second displacement.
                _animator.applyRootMotion = false; // we drive the transform; root motion would double it
                CacheParameters();
            }
        }

        private void CacheParameters()
        {
            // Parameters are matched by hash once per bind, so Update never sets a parameter the
            // controller lacks.
            foreach (var param in _animator.parameters)
            {
                var h = param.nameHash;
                if      (h == SpeedHash)    _hasSpeed    = true;
                else if (h == GroundedHash) _hasGrounded = true;
                else if (h == VertHash)     _hasVert     = true;
                else if (h == HorHash)      _hasHor      = true;
                else if (h == IsJumpHash)   _hasJump     = true;
            }
        }

        private void Update()
        {
            float dt = Time.deltaTime;

            // A kinematic body or disabled movement service means something else moves this
            // transform, so the body's velocity cannot be trusted.
            bool live = _movement != null && _movement.enabled && _rb != null && !_rb.isKinematic;

            // Velocity: physics body when authoritative, else finite difference of our own transform.
            Vector3 vel;
            if (live)
            {
                vel = _rb.linearVelocity;
                // Position is tracked even while live so switching to the fallback does not
                // produce a velocity spike.
                _lastPos = transform.position;
                _hasLastPos = true;
            }
            else
            {
                var pos = transform.position;
                // The first frame, or a zero timestep, yields zero velocity instead of a divide by
                // near zero.
                vel = (_hasLastPos && dt > 1e-5f) ? (pos - _lastPos) / dt : Vector3.zero;
                _lastPos = pos;
                _hasLastPos = true;
            }

            // Without live physics, grounded is guessed: vertical speed under 1.5 m/s counts as on
            // the ground.
            bool grounded = live ? (_movement == null || _movement.IsGrounded) : Mathf.Abs(vel.y) < 1.5f;
            // The live check comes first, so the movement service is only read when it exists.
            bool dashing  = live && _movement.CurrentState == JALMENIA.Domain.Movement.MovementState.Dashing;

            // Charge is sampled every grounded frame, so the value in effect at take-off is the
            // last one before leaving the ground.
            if (grounded && _movement != null) _chargeAtTakeoff = _movement.JumpCharge01;

            if (_animator != null)
            {
                // Example: 2.75 m/s horizontal with runSpeed 5.5 gives Speed 0.5.
                float inv = 1f / Mathf.Max(0.01f, runSpeed);
                float horiz = new Vector2(vel.x, vel.z).magnitude;

                if (_hasSpeed)    _animator.SetFloat(SpeedHash, Mathf.Clamp01(horiz * inv), blendDamp, dt);
                if (_hasGrounded) _animator.SetBool(GroundedHash, grounded);

                if (_hasVert || _hasHor)
                {
                    // Local-space flat velocity so strafe/backpedal blends line up with facing.
                    var local = transform.InverseTransformDirection(new Vector3(vel.x, 0f, vel.z));
                    if (_hasVert) _animator.SetFloat(VertHash, Mathf.Clamp(local.z * inv, -1f, 1f), blendDamp, dt);
                    if (_hasHor)  _animator.SetFloat(HorHash,  Mathf.Clamp(local.x * inv, -1f, 1f), blendDamp, dt);
                }

                // Fire IsJump exactly once per take-off...
                if (_hasJump && _wasGrounded && !grounded) _animator.SetTrigger(IsJumpHash);
            }

            DriveVfx(dt, grounded, dashing, vel);

            // Updated after DriveVfx, which also reads the previous grounded state for its edges.
            _wasGrounded = grounded;
        }

        // ---- Shared particle material --------------------------------------------------------

        private Material ParticleMaterial
        {
            get
            {
                if (_particleMat == null)
                {
                    // Falls back to a legacy particle shader when the sprite shader is not in the
                    // build.
                    var shader = Shader.Find("Sprites/Default")
                                 ?? Shader.Find("Legacy Shaders/Particles/Alpha Blended Premultiply");
                    _particleMat = new Material(shader) { name = "M_LocomotionDust" };
                }
                return _particleMat;
            }
        }

        // ---- VFX construction ----------------------------------------------------------------

        private void BuildVfx()
        {
            _footDust   = CreateEmitter("FX_FootDust",
                new Vector3(0f, 0.05f, 0f), new Color(0.97f, 0.97f, 0.98f, 0.6f),
                startSize: 0.16f, startSpeed: 0f, lifetime: 0.3f, gravityModifier: 0.08f, coneAngle: 18f);
            _jumpBurst  = CreateEmitter("FX_JumpBurst",
                new Vector3(0f, 0.05f, 0f), new Color(0.9f, 0.88f, 0.8f, 0.7f),
                startSize: 0.32f, startSpeed: 1.6f, lifetime: 0.4f, gravityModifier: -0.02f, coneAngle: 70f);
            _dashStreak = CreateEmitter("FX_DashStreak",
                new Vector3(0f, 1f, 0f), new Color(0.7f, 0.92f, 1f, 0.85f),
                startSize: 0.2f, startSpeed: 0.2f, lifetime: 0.28f, gravityModifier: 0.0f, coneAngle: 12f);
            _dashEmission = _dashStreak.emission;
            // Emission module is a struct handle; caching it still writes through to the particle
            // system.
            _dashEmission.rateOverTime = 0f; // streams only while dashing (set in DriveVfx)
        }

        private void DriveVfx(float dt, bool grounded, bool dashing, Vector3 vel)
        {
            // Uses the fixed MaxSpeed, not runSpeed, so dust rate stays the same if runSpeed is
            // tuned.
            float speed01 = Mathf.Clamp01(new Vector2(vel.x, vel.z).magnitude / MaxSpeed);

            // Jump burst on both ends of an airtime interval (take-off gets a bonus for held charge).
            bool takeoff = _wasGrounded && !grounded;
            bool landing = !_wasGrounded &&  grounded;
            // Example: full charge emits 10 + 14 = 24 particles; no charge emits 10.
            if (takeoff && _jumpBurst != null) _jumpBurst.Emit(10 + Mathf.RoundToInt(_chargeAtTakeoff * 14f));
            if (landing && _jumpBurst != null)
            {
                // Small landing thump scales with impact speed downward.
                float impact = Mathf.Abs(Mathf.Min(vel.y, 0f));
                // Example: landing at -10 m/s gives 12 extra, capped at 16, for up to 24
                // particles.
                _jumpBurst.Emit(8 + Mathf.Clamp(Mathf.RoundToInt(impact * 1.2f), 0, 16));
            }

            // Footfall dust: one burst per phase tick. Rate tracks stride speed.
            if (grounded && speed01 > 0.08f)
            {
                // Example: at full speed the phase advances 3.7 full turns a second, giving 7.4
                // dust bursts per second.
                _stepPhase += dt * StepFreq * speed01 * Mathf.PI * 2f;
                const float period = Mathf.PI; // sin crests every half-turn → two bursts per cycle
                float bucket = Mathf.Floor(_stepPhase / period);
                // A new half-turn bucket means a footfall; each bucket change emits exactly one
                // burst.
                if (!Mathf.Approximately(bucket, _lastFootfallPhaseBucket) && _footDust != null)
                {
                    // Dust kicks OPPOSITE to forward velocity, low-angle.
                    var flatVel = new Vector3(vel.x, 0f, vel.z);
                    // Near-zero flat velocity would normalise badly, so the dust falls back to
                    // behind the facing.
                    Vector3 backAlongStep = flatVel.sqrMagnitude > 0.01f
                        ? -flatVel.normalized
                        : -transform.forward;
                    var burst = new ParticleSystem.EmitParams
                    {
                        velocity = backAlongStep * 1.1f + Vector3.up * 0.3f,
                    };
                    _footDust.Emit(burst, speed01 > 0.55f ? 3 : 2);
                }
                _lastFootfallPhaseBucket = bucket;
            }
            else
            {
                // While idle or airborne the bucket tracks the current phase, so resuming does not
                // fire a stale burst.
                _lastFootfallPhaseBucket = Mathf.Floor(_stepPhase / Mathf.PI);
            }

            // Dash streak: continuous stream while dashing, plus a burst at the rising edge.
            _dashEmission.rateOverTime = dashing ? 120f : 0f;
            if (dashing && !_wasDashing && _dashStreak != null) _dashStreak.Emit(14);
            _wasDashing = dashing;
        }

        private ParticleSystem CreateEmitter(string goName, Vector3 localPos, Color startColor,
            float startSize, float startSpeed, float lifetime, float gravityModifier, float coneAngle)
        {
            var go = new GameObject(goName);
            go.transform.SetParent(transform, false);
            go.transform.localPosition = localPos;

            var ps = go.AddComponent<ParticleSystem>();
            // Cleared and stopped before configuring, because some main-module settings can only
            // change while stopped.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            var main = ps.main;
            main.duration           = 1f;
            main.loop               = true;
            main.playOnAwake        = false;
            main.startLifetime      = lifetime;
            main.startSpeed         = startSpeed;
            main.startSize          = startSize;
            main.startColor         = startColor;
            main.gravityModifier    = gravityModifier;
            // World simulation leaves dust where it was kicked instead of trailing with the
            // player.
            main.simulationSpace    = ParticleSystemSimulationSpace.World;
            // Caps each emitter at 64 live particles, bounding bursts that overlap.
            main.maxParticles       = 64;

            var emission = ps.emission;
            emission.rateOverTime   = 0f;

            var shape = ps.shape;
            shape.shapeType   = ParticleSystemShapeType.Cone;
            shape.angle       = coneAngle;
            shape.radius      = 0.15f;
            shape.rotation    = new Vector3(-90f, 0f, 0f); // cone axis along local +Y

            var colOverLife = ps.colorOverLifetime;
            colOverLife.enabled = true;
            var grad = new Gradient();
            grad.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) });
            colOverLife.color = grad;

            var sizeOverLife = ps.sizeOverLifetime;
            sizeOverLife.enabled = true;
            sizeOverLife.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.EaseInOut(0f, 1f, 1f, 0.4f));

            var renderer = go.GetComponent<ParticleSystemRenderer>();
            renderer.material      = ParticleMaterial;
            renderer.renderMode    = ParticleSystemRenderMode.Billboard;
            renderer.sortingOrder  = 5; // above world decals, below HUD overlays

            // Plays with zero rate over time, so particles appear only from Emit calls or the dash
            // rate.
            ps.Play();
            return ps;
        }
    }
}
