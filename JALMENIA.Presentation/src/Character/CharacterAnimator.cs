/*
 * Drives the procedural look of a physics-moved character each frame from the rigidbody velocity
 * and the sibling MovementService state. It produces walk bob, boot swing, a jump-charge crouch,
 * landing squash, takeoff stretch, and three code-built particle emitters for footfalls, jumps and
 * dashes. Awake caches the child transforms and their rest poses and builds the emitters.
 * LateUpdate then compares this frame's grounded and dashing flags with the stored previous values
 * to detect transitions. Most motion eases toward a target with a Lerp factor of dt times a rate,
 * so poses settle over a few frames rather than snapping.
 */
using UnityEngine;
using JALMENIA.Services.Movement;
using JALMENIA.Domain.Movement;

namespace JALMENIA.Presentation.Character
{
    [RequireComponent(typeof(Rigidbody))]
    public sealed class CharacterAnimator : MonoBehaviour
    {
        private MovementService _movement;
        private Rigidbody _rb;
        private Transform _visuals;

        private Transform _bootL, _bootR;

        private ParticleSystem _footDust, _jumpBurst, _dashStreak;
        private ParticleSystem.EmissionModule _dashEmission;

        private bool _wasGrounded = true;
        private bool _wasDashing;
        /// <summary>
        /// Index of the half-cycle of _stepPhase seen last frame. A change of index marks one
        /// footfall.
        /// </summary>
        private float _lastFootfallPhaseBucket;

        private Vector3 _visPosRest;
        private Vector3 _visScaleRest;

        private Quaternion _bootLRest, _bootRRest;
        private float _stepPhase;
        private float _squashT;
        private float _stretchT;
        /// <summary>
        /// Charge level sampled on the last grounded frame. It survives into the takeoff frame,
        /// when grounded is already false.
        /// </summary>
        private float _chargeAtTakeoff;

        private const float StepFreq = 3.7f;
        private const float MaxSpeed = 5.5f;
        private const float BobAmp = 0.05f;
        private const float BootSwingDeg = 30f;
        private const float SquashY = 0.72f;
        private const float SquashXZ = 1.22f;
        private const float StretchY = 1.18f;
        private const float StretchXZ = 0.86f;
        private const float SquashDur = 0.2f;
        private const float StretchDur = 0.18f;
        private const float SettleSpeed = 12f;

        private const float ChargeCrouchY = 0.8f;
        private const float ChargeCrouchXZ = 1.12f;
        private const float ChargeDip = -0.1f;

        private void Awake()
        {
            _rb        = GetComponent<Rigidbody>();
            _movement  = GetComponent<MovementService>();
            _visuals   = transform.Find("Visuals");
            // Without the Visuals child there is nothing to animate, so the component turns itself
            // off. LateUpdate repeats the null guard.
            if (_visuals == null) { enabled = false; return; }
            _bootL = _visuals.Find("BootL");
            _bootR = _visuals.Find("BootR");
            _visPosRest   = _visuals.localPosition;
            _visScaleRest = _visuals.localScale;
            _bootLRest    = _bootL != null ? _bootL.localRotation : Quaternion.identity;
            _bootRRest    = _bootR != null ? _bootR.localRotation : Quaternion.identity;
            BuildVfx();
        }

        private Material _particleMat;
        private Material ParticleMaterial
        {
            get
            {
                // Created once on first use and shared by all three emitters. The first shader is
                // tried, and the second is the fallback if it is not found.
                if (_particleMat == null)
                {
                    var shader = Shader.Find("Sprites/Default")
                              ?? Shader.Find("Legacy Shaders/Particles/Alpha Blended Premultiply");
                    _particleMat = new Material(shader) { name = "M_LocomotionDust" };
                }
                return _particleMat;
            }
        }

        private void BuildVfx()
        {
            _footDust = CreateEmitter("FX_FootDust", new Vector3(0f, BobAmp, 0f),
                                      new Color(0.97f, 0.97f, 0.98f, 0.6f),
                                      startSize: 0.16f, startSpeed: 0f, lifetime: 0.3f,
                                      gravityModifier: 0.08f, coneAngle: 18f);
            _jumpBurst = CreateEmitter("FX_JumpBurst", new Vector3(0f, BobAmp, 0f),
                                      new Color(0.9f, 0.88f, 0.8f, 0.7f),
                                      startSize: 0.32f, startSpeed: 1.6f, lifetime: 0.4f,
                                      gravityModifier: -0.02f, coneAngle: 70f);
            _dashStreak = CreateEmitter("FX_DashStreak", new Vector3(0f, 1.0f, 0f),
                                      new Color(0.7f, 0.92f, 1f, 0.85f),
                                      startSize: SquashDur, startSpeed: SquashDur, lifetime: 0.28f,
                                      gravityModifier: 0f, coneAngle: SettleSpeed);
            _dashEmission = _dashStreak.emission;
            // The dash emitter's continuous rate is kept here and toggled from LateUpdate. The
            // other two emitters only fire through explicit Emit calls.
            _dashEmission.rateOverTime = 0f;
        }

        private ParticleSystem CreateEmitter(string goName, Vector3 localPos, Color startColor,
                                             float startSize, float startSpeed, float lifetime,
                                             float gravityModifier, float coneAngle)
        {
            var go = new GameObject(goName);
            go.transform.SetParent(transform, false);
            go.transform.localPosition = localPos;
            var ps = go.AddComponent<ParticleSystem>();
            // A ParticleSystem must be stopped before main.duration can be set. Clearing it also
            // discards anything emitted on creation.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.duration = 1.0f;
            main.loop = true;
            main.playOnAwake = false;
            main.startLifetime = lifetime;
            main.startSpeed = startSpeed;
            main.startSize = startSize;
            main.startColor = startColor;
            main.gravityModifier = gravityModifier;
            // World space leaves emitted particles where they spawned instead of dragging them
            // along with the moving character.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.maxParticles = 64;
            var emission = ps.emission;
            // A rate of zero means the system plays but emits nothing on its own. Particles come
            // only from Emit or from a later rate change.
            emission.rateOverTime = 0f;
            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Cone;
            shape.angle = coneAngle;
            shape.radius = 0.15f;
            shape.rotation = new Vector3(-90f, 0f, 0f);
            var col = ps.colorOverLifetime;
            col.enabled = true;
            var grad = new Gradient();
            // Colour stays white while alpha goes from 1 to 0. Each particle keeps its start
            // colour and fades out over its lifetime.
            grad.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) });
            col.color = grad;
            var sol = ps.sizeOverLifetime;
            sol.enabled = true;
            // Size eases from full to 40% by the end of the lifetime.
            sol.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.EaseInOut(0f, 1f, 1f, 0.4f));
            var psr = go.GetComponent<ParticleSystemRenderer>();
            psr.material = ParticleMaterial;
            psr.renderMode = ParticleSystemRenderMode.Billboard;
            psr.sortingOrder = 5;
            ps.Play();
            return ps;
        }

        private void LateUpdate()
        {
            if (_visuals == null) return;
            float dt = Time.deltaTime;

            bool grounded = _movement != null && _movement.IsGrounded;
            Vector3 vel = _rb.linearVelocity;
            float planarSpeed = new Vector2(vel.x, vel.z).magnitude;
            // Normalised ground speed. For example, a planar speed of 2.75 gives 0.5, and anything
            // at or above MaxSpeed gives 1.
            float speed01 = Mathf.Clamp01(planarSpeed / MaxSpeed);
            float charge01 = _movement != null ? _movement.JumpCharge01 : 0f;

            // Updated only while grounded, so on the frame the character leaves the ground it
            // still holds the charge from the frame before.
            if (grounded) _chargeAtTakeoff = charge01;
            // The crouch applies only while grounded with a real charge and no landing squash in
            // progress. SmoothStep eases both ends, so charge 0.5 gives 0.5 and charge 0.25 gives
            // about 0.16.
            float chargeBlend = grounded && charge01 > 0.01f && _squashT <= 0f ? Mathf.SmoothStep(0f, 1f, charge01) : 0f;

            // Both edges compare against last frame's value, so they must be computed before
            // _wasGrounded is overwritten below.
            bool touchedDown = !_wasGrounded &&  grounded;
            bool leftGround  =  _wasGrounded && !grounded;

            if (touchedDown) { _squashT = SquashDur; _stretchT = 0f; }
            if (leftGround)  { _stretchT = StretchDur; _squashT = 0f; }

            if (leftGround && _jumpBurst != null)
                _jumpBurst.Emit(10 + Mathf.RoundToInt(_chargeAtTakeoff * 14f));

            if (touchedDown && _jumpBurst != null)
            {
                // Only downward velocity counts. A landing at vel.y = -8 gives round(9.6) = 10, so
                // 18 particles, capped at 8 + 16 = 24.
                float impactSpeed = Mathf.Abs(Mathf.Min(vel.y, 0f));
                int count = 8 + Mathf.Clamp(Mathf.RoundToInt(impactSpeed * 1.2f), 0, 16);
                _jumpBurst.Emit(count);
            }

            _wasGrounded = grounded;

            if (grounded && speed01 > 0.08f)
            {
                // The phase advances StepFreq times speed01 cycles per second. At speed01 0.5 that
                // is 1.85 cycles, or about 11.6 rad, per second.
                _stepPhase += dt * StepFreq * speed01 * Mathf.PI * 2f;
                // A new bucket starts every π radians, which is two footfalls per cycle. At
                // speed01 0.5 that gives about 3.7 dust puffs per second.
                float bucket = Mathf.Floor(_stepPhase / Mathf.PI);
                if (!Mathf.Approximately(bucket, _lastFootfallPhaseBucket) && _footDust != null)
                {
                    var planarVel = new Vector3(vel.x, 0f, vel.z);
                    // Dust is pushed opposite to travel. When nearly still it is pushed behind the
                    // facing direction instead.
                    var dustDir = planarVel.sqrMagnitude > 0.01f ? -planarVel.normalized : -transform.forward;
                    var emitParams = new ParticleSystem.EmitParams { velocity = dustDir * 1.1f + Vector3.up * 0.3f };
                    _footDust.Emit(emitParams, speed01 > 0.55f ? 3 : 2);
                }
                _lastFootfallPhaseBucket = bucket;
            }
            else
            {
                // When not walking, the phase eases toward the nearest multiple of π, where the
                // sine is zero, so the bob and boot swing die out smoothly.
                _stepPhase = Mathf.LerpAngle(_stepPhase * Mathf.Rad2Deg, Mathf.Round(_stepPhase / Mathf.PI) * Mathf.PI * Mathf.Rad2Deg, dt * SettleSpeed) * Mathf.Deg2Rad;
                // Resyncs the bucket to the settled phase, so the first walking frame does not
                // compare against a stale bucket and fire an extra puff.
                _lastFootfallPhaseBucket = Mathf.Floor(_stepPhase / Mathf.PI);
            }

            bool isDashing = _movement != null && _movement.CurrentState == MovementState.Dashing;
            _dashEmission.rateOverTime = isDashing ? 120f : 0f;
            // On the first dashing frame an immediate burst is added on top of the continuous
            // 120-per-second stream.
            if (isDashing && !_wasDashing && _dashStreak != null) _dashStreak.Emit(14);
            _wasDashing = isDashing;

            float bob = 0f;
            // The absolute sine gives one upward bump per footfall, scaled by speed. At full speed
            // it peaks at BobAmp (0.05).
            if (grounded && speed01 > 0.08f) bob = Mathf.Abs(Mathf.Sin(_stepPhase)) * BobAmp * speed01;
            Vector3 targetPos = _visPosRest + new Vector3(0f, bob + ChargeDip * chargeBlend, 0f);
            // In the air the visuals snap straight to the rest position. On the ground they ease
            // toward the bob and crouch target.
            _visuals.localPosition = grounded ? Vector3.Lerp(_visuals.localPosition, targetPos, dt * SettleSpeed) : _visPosRest;

            if (_bootL != null && _bootR != null)
            {
                // The boots swing in opposite directions, up to ±30° at full speed.
                float swing = Mathf.Sin(_stepPhase) * BootSwingDeg * speed01;
                var strideL = Quaternion.Euler(swing, 0f, 0f);
                var strideR = Quaternion.Euler(-swing, 0f, 0f);
                if (grounded && speed01 > 0.08f)
                {
                    _bootL.localRotation = strideL;
                    _bootR.localRotation = strideR;
                }
                else if (isDashing)
                {
                    var dashLean = Quaternion.Euler(38f, 0f, 0f);
                    _bootL.localRotation = Quaternion.Lerp(_bootL.localRotation, dashLean, dt * SettleSpeed * 2.5f);
                    _bootR.localRotation = Quaternion.Lerp(_bootR.localRotation, dashLean, dt * SettleSpeed * 2.5f);
                }
                else
                {
                    var rest = Quaternion.Euler(grounded ? 0f : SettleSpeed, 0f, 0f);
                    _bootL.localRotation = Quaternion.Lerp(_bootL.localRotation, rest, dt * SettleSpeed);
                    _bootR.localRotation = Quaternion.Lerp(_bootR.localRotation, rest, dt * SettleSpeed);
                }
            }

            var target = _visScaleRest;
            // Priority order is charge crouch first, then landing squash, then takeoff stretch.
            // While charging, the squash and stretch timers are not counted down.
            if (chargeBlend > 0f)
            {
                float y = Mathf.Lerp(1f, ChargeCrouchY, chargeBlend);
                float xz = Mathf.Lerp(1f, ChargeCrouchXZ, chargeBlend);
                target = new Vector3(_visScaleRest.x * xz, _visScaleRest.y * y, _visScaleRest.z * xz);
            }
            else if (_squashT > 0f)
            {
                _squashT -= dt;
                // n runs from 1 to 0 as the timer expires. Scale therefore starts at the full
                // squash (y 0.72, xz 1.22) and eases back to rest.
                float n = Mathf.Clamp01(_squashT / SquashDur);
                float smooth = Mathf.SmoothStep(0f, 1f, n);
                float y = Mathf.Lerp(1f, SquashY, smooth);
                float xz = Mathf.Lerp(1f, SquashXZ, smooth);
                target = new Vector3(_visScaleRest.x * xz, _visScaleRest.y * y, _visScaleRest.z * xz);
            }
            else if (_stretchT > 0f)
            {
                _stretchT -= dt;
                float n = Mathf.Clamp01(_stretchT / StretchDur);
                float smooth = Mathf.SmoothStep(0f, 1f, n);
                float y = Mathf.Lerp(1f, StretchY, smooth);
                float xz = Mathf.Lerp(1f, StretchXZ, smooth);
                target = new Vector3(_visScaleRest.x * xz, _visScaleRest.y * y, _visScaleRest.z * xz);
            }
            _visuals.localScale = Vector3.Lerp(_visuals.localScale, target, dt * BootSwingDeg);
        }
    }
}
