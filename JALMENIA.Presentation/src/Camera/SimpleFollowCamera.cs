using JALMENIA.Core.Input;
using VContainer;
using JALMENIA.Presentation.Character;
using UnityEngine;

namespace JALMENIA.Presentation.Camera
{
    /// <summary>
    /// Order 100 makes this LateUpdate run after default-order scripts have moved the target this
    /// frame, and before SpeedFeedback (order 120), so the speed bonus it sets reaches the FOV used
    /// by the next ApplyFov.
    /// </summary>
    [DefaultExecutionOrder(100)]
    public sealed class SimpleFollowCamera : MonoBehaviour
    {
        [SerializeField] private UnityEngine.Transform target;
        [SerializeField] private float camDistance = 6.0f;
        [SerializeField] private float camHeight = 3.2f;
        [SerializeField] private float lookAtHeight = 1.0f;
        [SerializeField] private float positionDamping = 8.0f;

        [Header("Auto-follow (swing behind on the move)")]
        [Tooltip("Lazily orbit the camera behind the player's heading while moving — SBA-style, so you rarely need to touch the look control.")]
        [SerializeField] private bool autoFollow = true;

        [Tooltip("How fast the camera trails into place behind the player (higher = snappier).")]
        [SerializeField] private float followYawSpeed = 3.2f;

        [Tooltip("Heading error (deg) below which auto-follow stays still — kills micro-jitter while running dead straight.")]
        [SerializeField] private float followDeadzone = 6.0f;

        [Tooltip("Stick magnitude below which auto-follow ignores the input (dead, drifting stick).")]
        [SerializeField] private float followMinInput = 0.2f;

        [Header("Obstruction Probe")]
        [SerializeField] private float obstructionRadius = 0.3f;
        [SerializeField] private float obstructionPadding = 0.25f;
        [SerializeField] private float minDistance = 1.5f;
        [SerializeField] private LayerMask obstructionMask = ~0;

        [Header("First-person (\"through the eyes\" / kid-CS view)")]
        [Tooltip("Eye height above the player's feet for the first-person camera.")]
        [SerializeField] private float eyeHeight = 1.55f;

        [Tooltip("Push the eye forward past the head so the player's own body never blocks the view (clears the head radius; body stays behind the near plane).")]
        [SerializeField] private float eyeForward = 0.45f;

        [Tooltip("Wider FOV in first person — snappier, more action-shooter feel.")]
        [SerializeField] private float firstPersonFov = 78f;

        // Overlap buffer for the eye wall nudge (no per-frame allocation).
        private static readonly Collider[] EyeOverlapBuf = new Collider[8];

        [Header("Spectator (watch a survivor once you're soaked out)")]
        [Tooltip("How quickly the spectator camera glides to the watched player / between players (higher = snappier).")]
        [SerializeField] private float spectatorFollowSharpness = 9f;

        public bool FirstPerson => _firstPerson;

        // FOV state: cached third-person FOV, optional absolute scope zoom and an additive speed bonus.
        private float _thirdPersonFov = 60f;
        private bool _fovCached;
        private float _zoomFov;     // <=0 = no scope zoom; else an absolute FOV override (independent of look/FirstPerson)
        private float _speedFovBonus;   // Additive degrees from SpeedFeedback while running/dashing.

        // Spectator follow: frame a chosen player's character from behind, read-only (nothing is fed back into movement).
        private bool _spectator;
        private Transform _spectateTarget;

        private FirstPersonHeadHider _headHider;   // Cached per viewed body.
        private Transform _headHiderBody;

        public void SetZoomFov(float fov)
        {
            // Zero or negative clears the scope zoom; any positive value overrides every other
            // FOV, including the speed bonus.
            _zoomFov = fov > 0f ? fov : 0f;
            ApplyFov();
        }

        public void SetSpeedFovBonus(float deg)
        {
            // Skips the FOV write when the bonus is unchanged, since SpeedFeedback calls this
            // every frame.
            if (UnityEngine.Mathf.Approximately(_speedFovBonus, deg)) return;
            _speedFovBonus = deg;
            ApplyFov();
        }

        // Expose what's being framed and whether the camera is spectating.
        public Transform Target => target;
        public bool IsSpectating => _spectator;

        public void SetSpectator(bool on)
        {
            if (_spectator == on) return;
            _spectator = on;
            if (!on)
            {
                _spectateTarget = null;
                // Leaving spectator mode also drops any scope zoom so the player's own view starts
                // at the normal FOV.
                _zoomFov = 0f;
                ApplyFov();
            }
        }

        public void SetSpectateTarget(Transform survivor)
        {
            _spectateTarget = survivor;
            // Assigning a non-null target switches on spectator mode by itself; assigning null
            // does not switch it off.
            if (survivor != null && !_spectator)
            {
                _spectator = true;
                ApplyFov();
            }
        }

        public void SetFirstPerson(bool value)
        {
            _firstPerson = value;
            ApplyFov();
        }

        private bool _firstPerson = true;

        [Inject]
        public void Construct(IInputService service)
        {
            inputService = service;
        }

        private IInputService inputService;

        private const float minPitchOffset = -45f;
        private const float maxPitchOffset = 50f;

        public void SetTarget(UnityEngine.Transform t) { target = t; }

        public void SetInput(IInputService service)
        {
            if (service != null) inputService = service;
        }

        private UnityEngine.Camera _cam;

        void Awake()
        {
            _cam = GetComponent<UnityEngine.Camera>();
            // A near plane of at most 0.01 keeps the player's own body from being clipped when the
            // eye is pushed just past the head.
            if (_cam != null) _cam.nearClipPlane = UnityEngine.Mathf.Min(_cam.nearClipPlane, 0.01f);
            ApplyFov();
        }

        // Precedence: scope zoom (absolute) > first-person wide FOV > cached third-person FOV, then the additive speed bonus.
        // The third-person FOV is cached on first use; the Camera component is re-acquired if it wasn't available yet.
        private void ApplyFov()
        {
            if (_cam == null)
            {
                _cam = GetComponent<UnityEngine.Camera>();
            }

            if (_cam == null)
            {
                return;
            }

            if (!_fovCached)
            {
                // The FOV set on the Camera component when this first runs becomes the
                // third-person base; changes made to it later are not picked up.
                _thirdPersonFov = _cam.fieldOfView;
                _fovCached = true;
            }

            if (_zoomFov > 0f)
            {
                _cam.fieldOfView = _zoomFov;
                return;
            }

            float baseFov = _firstPerson ? firstPersonFov : _thirdPersonFov;
            _cam.fieldOfView = baseFov + _speedFovBonus;
        }

        void LateUpdate()
        {
            if (_spectator)
            {
                // Watching a survivor: only glide toward them — no look input, no first-person, no view toggle.
                if (_spectateTarget != null)
                {
                    // Eye placed at the watched player's head, looking along their flat facing.
                    Vector3 survFwd = _spectateTarget.forward;
                    Vector3 flatFwd = new Vector3(survFwd.x, 0f, survFwd.z);
                    // A near-vertical facing has no usable horizontal part, so world forward is
                    // used to keep LookRotation valid.
                    flatFwd = flatFwd.sqrMagnitude > 1e-4f ? flatFwd.normalized : Vector3.forward;

                    Quaternion desiredRot = Quaternion.LookRotation(flatFwd, Vector3.up);
                    Vector3 head = _spectateTarget.position + Vector3.up * eyeHeight;

                    Vector3 desiredPos = ResolveEyePosition(head, flatFwd, desiredRot);

                    // Exponential smoothing (frame-rate independent) so switching between players is a quick glide, not an instant cut.
                    float blend = 1f - Mathf.Exp(-spectatorFollowSharpness * Time.deltaTime);
                    transform.position = NudgeEyeOutOfWalls(Vector3.Lerp(transform.position, desiredPos, blend), _spectateTarget, head);
                    transform.rotation = Quaternion.Slerp(transform.rotation, desiredRot, blend);
                }
                return;
            }

            if (target == null)
            {
                return;
            }

            var inputSnap = inputService?.Current ?? default;
            float yaw = inputSnap.CameraYaw;

            // Drain the toggle press once it has been seen here so it isn't reported again next frame.
            if (inputService != null && inputSnap.ToggleViewPressed)
            {
                inputService.ConsumeToggleViewPress();
                SetFirstPerson(!_firstPerson);
            }

            // First person: stand at the head and look along the full (yaw + pitch) view, keeping the eye clear of the body and walls.
            if (_firstPerson)
            {
                float fpPitch = Mathf.Clamp(inputSnap.CameraPitch, minPitchOffset, maxPitchOffset);
                float yawRad = yaw * Mathf.Deg2Rad;
                Vector3 flatFwd = new Vector3(Mathf.Sin(yawRad), 0f, Mathf.Cos(yawRad));   // horizontal facing, same yaw convention as the rest of the game.

                Vector3 head = target.position + Vector3.up * eyeHeight;
                Quaternion viewRot = Quaternion.Euler(fpPitch, yaw, 0f);

                transform.position = NudgeEyeOutOfWalls(ResolveEyePosition(head, flatFwd, viewRot), target, head);
                transform.rotation = viewRot;
                return;
            }

            // Auto-follow: lazily swing the camera yaw behind the character's heading while steering forward,
            // outside a dead zone and only when manual look isn't active. Set `autoFollow` false to keep pure manual camera.
            if (autoFollow && inputService != null)
            {
                float stickMag = Mathf.Sqrt(inputSnap.MoveX * inputSnap.MoveX + inputSnap.MoveZ * inputSnap.MoveZ);
                if (stickMag > followMinInput && !inputService.ManualLookActive)
                {
                    // Forward share of the stick: 1 for straight ahead, about 0.71 at 45°, 0 for
                    // strafing or backing up, which scales the swing speed and stops it entirely
                    // at 0.
                    float steeringForward = Mathf.Clamp01(inputSnap.MoveZ / stickMag);   // only swing behind while running FORWARD (no orbit while strafing/backpedaling)
                    if (steeringForward > 0f)
                    {
                        Vector3 charFwd = target.forward;
                        if (charFwd.x * charFwd.x + charFwd.z * charFwd.z > 1e-4f)
                        {
                            float desiredYaw = Mathf.Atan2(charFwd.x, charFwd.z) * Mathf.Rad2Deg;
                            float error = Mathf.Abs(Mathf.DeltaAngle(yaw, desiredYaw));
                            // Inside the dead zone (6° by default) the yaw is left alone, so small
                            // heading wobble while running straight does not shake the camera.
                            if (error > followDeadzone)
                            {
                                yaw = Mathf.LerpAngle(yaw, desiredYaw, Mathf.Clamp01(followYawSpeed * steeringForward * Time.deltaTime));
                                // The new yaw is written back to the input service so manual look
                                // continues from the swung angle next frame instead of snapping
                                // back.
                                inputService.SetCameraYaw(yaw);
                            }
                        }
                    }
                }
            }

            // Orbit: base pitch from the height/distance offset plus the clamped look pitch, at the offset's length behind the look-at point.
            float camLookDiff = camHeight - lookAtHeight;
            // The orbit radius is the length of the height/distance offset; with the defaults
            // sqrt(2.2² + 6²) ≈ 6.39.
            float orbitRadius = Mathf.Sqrt(camLookDiff * camLookDiff + camDistance * camDistance);

            // Base pitch atan2(2.2, 6) ≈ 20.1° plus the look pitch clamped to -45..50, so the
            // total pitch ranges about -25° to 70°.
            var camRot = Quaternion.Euler(
                (Mathf.Atan2(camLookDiff, camDistance) * Mathf.Rad2Deg) + Mathf.Clamp(inputSnap.CameraPitch, minPitchOffset, maxPitchOffset),
                yaw,
                0);

            var lookAtPos = target.position + Vector3.up * lookAtHeight;

            Vector3 desiredDir = camRot * new Vector3(0f, 0f, -orbitRadius);
            float desiredMag = desiredDir.magnitude;
            Vector3 dirNormalized = desiredMag > 0.0001f ? desiredDir / desiredMag : Vector3.back;
            float finalMaxDist = desiredMag;

            // Probe from the lookAtPos back to the desired camera position to detect obstructions
            if (Physics.SphereCast(lookAtPos, obstructionRadius, dirNormalized, out var hit, desiredMag, obstructionMask, QueryTriggerInteraction.Ignore))
            {
                // Never pulls closer than minDistance, even when the hit is nearer, so in a tight
                // corner the camera can stay inside the obstruction rather than sit on the head.
                finalMaxDist = Mathf.Max(minDistance, hit.distance - obstructionPadding);
            }

            Vector3 desiredTargetPos = lookAtPos + dirNormalized * finalMaxDist;

            // Dynamic Speed: Pull in closer Faster to push seamlessly, but lag-behind slowly
            float currentDistance = Vector3.Distance(transform.position, lookAtPos);
            float desiredDistance = Vector3.Distance(desiredTargetPos, lookAtPos);
            // Pulling in uses 4x damping so walls are cleared quickly, while easing back out uses
            // the normal rate; with the default 8 and 60 fps that is t ≈ 0.53 inward versus 0.13
            // outward.
            float activeDamping = desiredDistance < currentDistance ? positionDamping * 4f : positionDamping;
            float t = Mathf.Clamp01(activeDamping * Time.deltaTime);
            transform.position = Vector3.Lerp(transform.position, desiredTargetPos, t);
            transform.LookAt(lookAtPos);
        }

        /// <summary>
        /// First-person eye placement. Starts from the <see cref="eyeForward"/> push, then sweeps a sphere along the flat forward direction
        /// and along the actual view direction; whichever hits geometry sooner pulls the eye back to keep a clearance in front of it
        /// (never further back than a fixed floor behind the head). No hit ⇒ the full forward push.
        /// </summary>
        private Vector3 ResolveEyePosition(Vector3 head, Vector3 flatFwd, Quaternion viewRot)
        {
            const float pad = 0.7f;     // Sweep start pulled this far behind the head so the player's own facing/head collider can't "hit" at distance ~0.
            const float clearance = 0.55f;   // Final distance clearance from a sweep hit (covers the near plane even at wide FOVs).
            const float backFloor = -0.5f;   // Furthest behind the raw head the eye may go.
            const float sphereR = 0.26f;
            float maxDist = pad + eyeForward + clearance;

            float dist = eyeForward;

            // Body-forward push first …
            if (Physics.SphereCast(head - flatFwd * pad, sphereR, flatFwd, out RaycastHit fwdHit, maxDist, ~0, QueryTriggerInteraction.Ignore))
            {
                // Example with the defaults: a hit at sweep distance 1.2 gives 1.2 - 0.7 - 0.55 =
                // -0.05, so the eye sits just behind the head; a hit at 0.2 gives -1.05, held at
                // the -0.5 floor.
                dist = Mathf.Min(dist, Mathf.Clamp(fwdHit.distance - pad - clearance, backFloor, eyeForward));
            }

            // … then the actual view direction, so looking at a wall ahead can't push the eye through it.
            Vector3 viewFwd = viewRot * Vector3.forward;
            if (Physics.SphereCast(head - viewFwd * pad, sphereR, viewFwd, out RaycastHit viewHit, maxDist, ~0, QueryTriggerInteraction.Ignore))
            {
                dist = Mathf.Min(dist, Mathf.Clamp(viewHit.distance - pad - clearance, backFloor, eyeForward));
            }

            // The eye moves along the flat facing only, never along the view direction, so looking
            // up or down changes the pull-back but not the eye height.
            return head + flatFwd * dist;
        }

        // One pass over the colliders overlapping the eye (the viewed body's own colliders excluded): an eye close to a surface is moved
        // out to the skin distance from the collider's closest point; an eye inside a collider is stepped toward the safe point. Zero-alloc.
        private static Vector3 NudgeEyeOutOfWalls(Vector3 pos, Transform viewedBody, Vector3 safePoint)
        {
            const float skin = 0.3f;    // Eye sphere radius / clearance from the obstructing surface.
            const float pushStep = 0.4f;

            int n = Physics.OverlapSphereNonAlloc(pos, skin, EyeOverlapBuf, ~0, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < n; i++)
            {
                Collider c = EyeOverlapBuf[i];
                // The viewed body's own colliders share its root and are skipped, otherwise the
                // eye would be pushed out of the player's own capsule every frame.
                if (c == null || (viewedBody != null && c.transform.root == viewedBody.root))
                {
                    continue;
                }

                Vector3 closest = c.ClosestPoint(pos);   // Real surface of the colliding shape.
                Vector3 delta = pos - closest;
                float dd = delta.magnitude;
                if (dd > 1e-4f)
                {
                    if (dd < skin)
                    {
                        // Rescales the offset so the eye ends exactly skin (0.3) from the surface;
                        // one pass only, so a later collider can push it back into an earlier one.
                        pos = closest + delta * (skin / dd);
                    }
                }
                else
                {
                    // ClosestPoint returned the eye itself ⇒ the eye is inside the collider: step toward the safe point.
                    Vector3 toSafePoint = safePoint - pos;
                    float dm = toSafePoint.magnitude;
                    if (dm > 1e-4f)
                    {
                        // Moves at most pushStep (0.4) per call toward the head; an eye deep
                        // inside a wall may take several frames to come out.
                        pos += toSafePoint * (Mathf.Min(dm, pushStep) / dm);
                    }
                }
            }

            return pos;
        }

        // Body whose head the camera hides: the watched player while spectating, the own body in first person, none in third person.
        private Transform ViewedHeadBody()
        {
            if (_spectator)
            {
                return _spectateTarget;
            }
            if (_firstPerson)
            {
                return target;
            }
            return null;
        }

        private FirstPersonHeadHider ResolveHeadHider(Transform body)
        {
            if (body == null)
            {
                _headHider = null;
                _headHiderBody = null;
                return null;
            }

            if (_headHiderBody == body && _headHider != null)
            {
                return _headHider;
            }

            _headHiderBody = body;
            // Includes inactive children so a disabled hider is found and reused rather than a
            // second one being added.
            _headHider = body.GetComponentInChildren<FirstPersonHeadHider>(true);
            if (_headHider == null)
            {
                // Character without a hider: attach one on the body.
                _headHider = body.gameObject.AddComponent<FirstPersonHeadHider>();
            }

            return _headHider;
        }

        // Hide ONLY this camera's render of the head — physics/gameplay colliders stay.
        private void OnPreCull()
        {
            // Hidden just before this camera culls and shown again after it renders, so other
            // cameras still draw the head.
            ResolveHeadHider(ViewedHeadBody())?.SetRenderHidden(true);
        }

        private void OnPostRender()
        {
            // Restores the cached hider, which is the same one hidden in OnPreCull for this frame.
            _headHider?.SetRenderHidden(false);
        }
    }
}
