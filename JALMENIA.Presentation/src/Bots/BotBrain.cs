/*
 * Runs an AI opponent by writing moves, heading and jumps into a BotInputService that the
 * MovementService reads, and by firing a BotWaterGun. Start wires these parts, and Update then
 * runs one decision per frame. If the match isn't active or the bot isn't an active player, input
 * goes neutral. Otherwise a running escape takes priority, and failing that the bot picks the
 * nearest hostile and fights it, chases it or wanders. All behaviour is driven by Time.time
 * deadlines kept in fields. A stuck detector samples progress every 0.6 s and triggers a short
 * randomized reverse escape.
 */
using JALMENIA.Core.Bots;
using JALMENIA.Core.Input;
using JALMENIA.Core.Match;
using JALMENIA.Domain.Bots;
using JALMENIA.Presentation.Combat;
using JALMENIA.Presentation.Level;
using JALMENIA.Services.Movement;
using JALMENIA.Services.Weapons;
using VContainer;
using UnityEngine;

namespace JALMENIA.Presentation.Bots
{
    [DisallowMultipleComponent]
    public sealed class BotBrain : MonoBehaviour
    {
        const float EyeHeight = 1.55f;
        const float ScanInterval = 0.4f;
        const float WhiskerDist = 2.2f;
        const float ArriveRadius = 2.0f;
        /// <summary>
        /// A bot counts as stuck if its flat position moves less than StuckMinProgress within one
        /// StuckSampleTime window while its input asks it to move.
        /// </summary>
        const float StuckSampleTime = 0.6f;
        const float StuckMinProgress = 0.6f;
        /// <summary>
        /// A target more than this many units above the bot is given up and ignored for
        /// TargetAvoidSeconds.
        /// </summary>
        const float ReachableHeight = 6.0f;
        const float TargetAvoidSeconds = 4f;
        const float ClimbHopInterval = 0.7f;

        BotProfile _profile;
        BotInputService _input;
        BotWaterGun _gun;
        MatchParticipant _self;
        MovementService _move;
        Rigidbody _rb;
        INetMatchAgent _agent;
        IMatchService _match;
        /// <summary>
        /// Set even when resolving throws, so the lookup stops once a scope has been found; a null
        /// _match is then treated as an always-active match.
        /// </summary>
        bool _matchResolved;

        MatchParticipant _target;
        float _nextScan;
        float _openFireAt;
        /// <summary>
        /// _burstUntil stays 0 until the first burst starts, and TryShoot uses that to tell the
        /// first burst from later ones.
        /// </summary>
        float _burstUntil;
        float _burstRestUntil;
        float _nextStrafeFlip;
        float _strafeSign = 1f;
        /// <summary>
        /// Yaw in degrees sent to the input; it is eased toward each desired yaw at the profile's
        /// turn speed rather than snapped.
        /// </summary>
        float _heading;

        Vector3 _wanderPoint;
        float _nextWanderPick;

        bool _parkedOut;

        Vector3 _stuckAnchor;
        float _nextStuckSample;
        float _escapeUntil;
        float _escapeYaw;
        /// <summary>
        /// A value of -1 means the bot is not currently fully blocked.
        /// </summary>
        float _blockedSince = -1f;
        float _nextClimbHop;

        bool _fighting;
        MatchParticipant _avoidTarget;
        float _avoidUntil;

        /// <summary>
        /// The profile is read only in Start, which falls back to the Medium preset and hands the
        /// profile to the gun.
        /// </summary>
        public void Configure(BotProfile profile) => _profile = profile;

        void Start()
        {
            if (_profile == null) _profile = BotProfile.Preset(BotDifficulty.Medium);
            _self = GetComponent<MatchParticipant>();
            _rb = GetComponent<Rigidbody>();
            _agent = GetComponent<INetMatchAgent>();
            _move = GetComponentInChildren<MovementService>(true);
            _input = new BotInputService();
            // The movement service is fed by the bot's input object instead of a player's.
            if (_move != null)
            {
                _move.SetInput(_input);
                _move.enabled = true;
            }

            _gun = GetComponent<BotWaterGun>();
            if (_gun == null) _gun = gameObject.AddComponent<BotWaterGun>();
            _gun.Configure(_profile, _self);

            _heading = transform.eulerAngles.y;
            _input.SetHeading(_heading);
            _stuckAnchor = transform.position;
            // The first stuck sample is taken one window after spawning.
            _nextStuckSample = Time.time + StuckSampleTime;
        }

        void Update()
        {
            if (!ResolveMatch()) return;

            // A missing match service or participant counts as playing and active.
            bool playing = _match == null || _match.State == MatchState.Active;
            bool active = _self == null || _self.IsActivePlayer;

            if (!playing || !active)
            {
                _input.Neutral();
                _target = null;
                // The bot is parked only when it is itself out, not when the match is paused; the
                // call below unparks it once it plays again.
                ParkWhileOut(!active);
                return;
            }
            ParkWhileOut(false);

            // During an escape, target acquisition and stuck detection are both skipped until the
            // escape timer ends.
            if (Time.time < _escapeUntil)
            {
                StuckEscape();
                return;
            }

            AcquireTarget();

            if (_target == null)
            {
                _fighting = false;
                Wander();
            }
            else
            {
                EngageOrChase();
            }

            UpdateStuckDetector();
        }

        void ParkWhileOut(bool parked)
        {
            // Acts only for networked agents with a rigidbody, and only when the state changes, so
            // velocities are reset once per return to play.
            if (_agent == null || _rb == null || parked == _parkedOut) return;
            _parkedOut = parked;
            _rb.isKinematic = parked;
            if (!parked)
            {
                _rb.linearVelocity = Vector3.zero;
                _rb.angularVelocity = Vector3.zero;
                _move?.ResetLocomotionState();
            }
        }

        void AcquireTarget()
        {
            // A target that stops being an active player is dropped at once, even between scans.
            if (_target != null && !_target.IsActivePlayer) _target = null;
            if (Time.time >= _avoidUntil) _avoidTarget = null;
            if (Time.time < _nextScan) return;
            _nextScan = Time.time + ScanInterval;

            MatchParticipant best = null;
            // Starting at SightRange means nothing farther is ever picked; if no one qualifies,
            // best stays null and the target is cleared.
            float bestD = _profile.SightRange;
            var all = Object.FindObjectsByType<MatchParticipant>(FindObjectsSortMode.None);
            foreach (var p in all)
            {
                if (p == null || p == _self) continue;
                if (!p.IsActivePlayer) continue;
                if (MatchParticipant.AreFriendly(_self, p)) continue;
                if (p == _avoidTarget && Time.time < _avoidUntil) continue;
                float d = Vector3.Distance(transform.position, p.transform.position);
                if (d < bestD)
                {
                    bestD = d;
                    best = p;
                }
            }

            // The reaction delay restarts only when the target changes. With ReactionSeconds 0.3,
            // the first shot comes at least 0.3 s after a switch.
            if (best != _target)
            {
                _target = best;
                _openFireAt = Time.time + _profile.ReactionSeconds;
            }
        }

        bool TargetVisible(out Vector3 aimPoint)
        {
            aimPoint = default;
            if (_target == null) return false;
            Vector3 eye = transform.position + Vector3.up * EyeHeight;
            // The aim point sits 1.1 units above the target's pivot.
            aimPoint = _target.transform.position + Vector3.up * 1.1f;
            Vector3 d = aimPoint - eye;
            float dist = d.magnitude;
            if (dist < 0.5f) return true;
            // Any non-trigger hit on a collider outside the target's root hierarchy blocks sight.
            // No hit, or a hit on any part of the target, counts as visible.
            if (Physics.Raycast(eye, d / dist, out var hit, dist, ~0, QueryTriggerInteraction.Ignore)
                && hit.collider.transform.root != _target.transform.root)
                return false;
            return true;
        }

        void Wander()
        {
            // A new point is picked when the 4–8 s timer runs out or when the bot is within
            // ArriveRadius of the point horizontally.
            if (Time.time >= _nextWanderPick || Flat(transform.position - _wanderPoint).magnitude < ArriveRadius)
            {
                _wanderPoint = PickWanderPoint();
                _nextWanderPick = Time.time + Random.Range(4f, 8f);
            }
            SteerToward(_wanderPoint, forward: 0.75f, strafe: 0f);
        }

        void EngageOrChase()
        {
            bool visible = TargetVisible(out var aimPoint);
            float dist = Flat(_target.transform.position - transform.position).magnitude;

            if (!visible || dist > _profile.FireRange)
            {
                _fighting = false;
                float height = _target.transform.position.y - transform.position.y;
                // If the target is unreachably high, it is dropped for a while and the bot wanders
                // this frame.
                if (height > ReachableHeight)
                {
                    Avoid(_target);
                    Wander();
                    return;
                }

                SteerToward(_target.transform.position, forward: 1f, strafe: 0f);
                // When the target is more than 1.2 units higher, the bot hops at most once every
                // ClimbHopInterval to climb toward it.
                if (height > 1.2f && Time.time >= _nextClimbHop)
                {
                    _input.PressJump();
                    _nextClimbHop = Time.time + ClimbHopInterval;
                }
                // Losing sight pushes the first shot to at least half the reaction time from now,
                // so regaining sight doesn't fire instantly.
                if (!visible)
                    _openFireAt = Mathf.Max(_openFireAt, Time.time + _profile.ReactionSeconds * 0.5f);
                return;
            }

            _fighting = true;
            Vector3 eye = transform.position + Vector3.up * EyeHeight;
            Vector3 toTarget = aimPoint - eye;
            // Atan2(x, z) gives yaw with 0 along +Z; a target offset of (1, 0, 1) gives 45
            // degrees.
            float desiredYaw = Mathf.Atan2(toTarget.x, toTarget.z) * Mathf.Rad2Deg;
            _heading = Mathf.MoveTowardsAngle(_heading, desiredYaw, _profile.TurnSpeedDegPerSec * Time.deltaTime);
            _input.SetHeading(_heading);

            if (Time.time >= _nextStrafeFlip)
            {
                _strafeSign = -_strafeSign;
                // With StrafeFlipSeconds 2, the next flip falls 1.4–2.6 s later. On each flip the
                // chance of a jump is half of StrafeIntensity.
                _nextStrafeFlip = Time.time + _profile.StrafeFlipSeconds * Random.Range(0.7f, 1.3f);
                if (Random.value < _profile.StrafeIntensity * 0.5f) _input.PressJump();
            }

            // The bot advances at 0.8 beyond EngageDistance, backs off at -0.7 inside
            // PersonalSpace and holds its range in between.
            float zMove = dist > _profile.EngageDistance ? 0.8f : (dist < _profile.PersonalSpace ? -0.7f : 0f);
            _input.SetMove(_strafeSign * _profile.StrafeIntensity, zMove);

            TryShoot(eye, toTarget, desiredYaw);
        }

        void TryShoot(Vector3 eye, Vector3 toTarget, float desiredYaw)
        {
            if (Time.time < _openFireAt) return;
            if (Time.time < _burstRestUntil) return;
            // The bot fires in bursts. The first burst starts now; when a burst ends, a rest is
            // set and the next burst follows right after it. With BurstSeconds 1 and
            // BurstPauseSeconds 0.5, a burst ending at t=1 rests until 1.5 and then fires until
            // 2.5.
            if (Time.time >= _burstUntil)
            {
                if (_burstUntil > 0f)
                {
                    _burstRestUntil = Time.time + _profile.BurstPauseSeconds;
                    _burstUntil = _burstRestUntil + _profile.BurstSeconds;
                    return;
                }
                _burstUntil = Time.time + _profile.BurstSeconds;
            }

            // The bot only fires once its eased heading is within 10 degrees of the target yaw.
            if (Mathf.Abs(Mathf.DeltaAngle(_heading, desiredYaw)) > 10f) return;

            Vector3 dir = toTarget.normalized;
            float j = _profile.AimJitterDegrees;
            // Pitch and yaw offsets are each drawn uniformly from ±AimJitterDegrees and applied in
            // the aim direction's own frame.
            Quaternion jitter = Quaternion.Euler(Random.Range(-j, j), Random.Range(-j, j), 0f);
            dir = (Quaternion.LookRotation(dir) * jitter * Vector3.forward).normalized;

            _gun.TryFire(dir);
        }

        void UpdateStuckDetector()
        {
            if (Time.time < _nextStuckSample) return;
            _nextStuckSample = Time.time + StuckSampleTime;

            // The anchor moves on every sample, so progress is measured per window, not from a
            // fixed spot.
            float moved = Flat(transform.position - _stuckAnchor).magnitude;
            _stuckAnchor = transform.position;

            // Slow movement is expected while fighting, so it never triggers an escape; the anchor
            // is still refreshed.
            if (_fighting) return;

            var input = _input.Current;
            bool wantsToMove = Mathf.Abs(input.MoveZ) > 0.1f || Mathf.Abs(input.MoveX) > 0.1f;
            if (wantsToMove && moved < StuckMinProgress)
            {
                BeginEscape();
                if (_target != null) Avoid(_target);
            }
        }

        void BeginEscape()
        {
            // The escape heads roughly backwards, within ±55 degrees of reverse, for 0.7–1.2 s.
            _escapeYaw = _heading + 180f + Random.Range(-55f, 55f);
            _escapeUntil = Time.time + Random.Range(0.7f, 1.2f);
            _input.PressJump();
        }

        void StuckEscape()
        {
            _heading = Mathf.MoveTowardsAngle(_heading, _escapeYaw, _profile.TurnSpeedDegPerSec * Time.deltaTime);
            _input.SetHeading(_heading);
            _input.SetMove(0f, 1f);
            // Pushing the anchor and the sample time forward each frame gives the detector a fresh
            // window when the escape ends.
            _stuckAnchor = transform.position;
            _nextStuckSample = Time.time + StuckSampleTime;
        }

        void Avoid(MatchParticipant p)
        {
            _avoidTarget = p;
            // The avoided participant is skipped by AcquireTarget scans until this time.
            _avoidUntil = Time.time + TargetAvoidSeconds;
            _target = null;
        }

        void SteerToward(Vector3 point, float forward, float strafe)
        {
            Vector3 to = Flat(point - transform.position);
            // When the bot is within 0.1 units of the point, it stops instead of turning toward a
            // meaningless direction.
            if (to.sqrMagnitude < 0.01f)
            {
                _input.SetMove(0f, 0f);
                return;
            }

            float desiredYaw = Mathf.Atan2(to.x, to.z) * Mathf.Rad2Deg;
            float chosen = desiredYaw;
            bool blocked = WhiskerBlocked(desiredYaw);
            // Alternatives are tried in order, +45, -45, +90 and -90 degrees, and the first clear
            // one is used.
            if (blocked)
            {
                if (!WhiskerBlocked(desiredYaw + 45f)) chosen = desiredYaw + 45f;
                else if (!WhiskerBlocked(desiredYaw - 45f)) chosen = desiredYaw - 45f;
                else if (!WhiskerBlocked(desiredYaw + 90f)) chosen = desiredYaw + 90f;
                else if (!WhiskerBlocked(desiredYaw - 90f)) chosen = desiredYaw - 90f;
            }

            // If all five directions are blocked, the bot jumps after more than 0.5 s and restarts
            // the timer, so it keeps hopping about every half second.
            if (blocked && chosen == desiredYaw)
            {
                if (_blockedSince < 0f) _blockedSince = Time.time;
                else if (Time.time - _blockedSince > 0.5f)
                {
                    _input.PressJump();
                    _blockedSince = Time.time;
                }
            }
            else
            {
                _blockedSince = -1f;
            }

            _heading = Mathf.MoveTowardsAngle(_heading, chosen, _profile.TurnSpeedDegPerSec * Time.deltaTime);
            _input.SetHeading(_heading);
            _input.SetMove(strafe, forward);
        }

        bool WhiskerBlocked(float yawDeg)
        {
            Vector3 dir = Quaternion.Euler(0f, yawDeg, 0f) * Vector3.forward;
            // A 0.3-radius sphere is cast from 0.7 units above the pivot out to WhiskerDist
            // against all layers, ignoring triggers.
            return Physics.SphereCast(
                transform.position + Vector3.up * 0.7f, 0.3f, dir, out _, WhiskerDist,
                ~0, QueryTriggerInteraction.Ignore);
        }

        Vector3 PickWanderPoint()
        {
            // Points fall in the inner 70% of the arena bounds at the bot's current height;
            // without bounds, a random point within 10 units is used.
            if (ArenaRoot.TryGetArenaBounds(out var b))
            {
                return new Vector3(
                    Random.Range(b.center.x - b.extents.x * 0.7f, b.center.x + b.extents.x * 0.7f),
                    transform.position.y,
                    Random.Range(b.center.z - b.extents.z * 0.7f, b.center.z + b.extents.z * 0.7f));
            }
            Vector2 c = Random.insideUnitCircle * 10f;
            return transform.position + new Vector3(c.x, 0f, c.y);
        }

        static Vector3 Flat(Vector3 v) { v.y = 0f; return v; }

        bool ResolveMatch()
        {
            if (_matchResolved) return true;
            // Returns false, and so stalls Update, until some LifetimeScope exists in the scene.
            var scope = Object.FindFirstObjectByType<VContainer.Unity.LifetimeScope>();
            if (scope == null) return false;
            try { _match = scope.Container.Resolve<IMatchService>(); }
            catch { _match = null; }
            _matchResolved = true;
            return true;
        }
    }
}
