/*
 * Ties one player avatar to the match in one of two modes: offline, it registers with an
 * IMatchService resolved from the scene's VContainer scope and reports score and soaking there;
 * online, an INetMatchAgent on the same object supplies team, nick, out state and scoring. Start
 * caches sibling components and the follow camera, hooks the wetness soaked event and builds a
 * nameplate, which RefreshNameplate updates only when name or team change. The local player is
 * eliminated and revived through SetEliminated, which toggles movement, throwing, physics,
 * renderers, solid colliders and the spectator camera. Remote online players only get
 * SetProxyOut's visual and collider toggle.
 */
using UnityEngine;
using JALMENIA.Core.Match;
using JALMENIA.Services.Movement;
using JALMENIA.Presentation.Camera;
using VContainer;

namespace JALMENIA.Presentation.Combat
{
    [DisallowMultipleComponent]
    public sealed class MatchParticipant : MonoBehaviour
    {
        [SerializeField] private string displayName = "Player";

        /// <summary>
        /// Null or empty names are ignored. The match registration made in Start keeps the name it
        /// had then. Online, DisplayName reads the agent's nick, so this field is not shown.
        /// </summary>
        public void SetName(string n)
        {
            if (!string.IsNullOrEmpty(n))
            {
                displayName = n;
                RefreshNameplate();
            }
        }

        [SerializeField] private Team team;

        private TeamNameplate _nameplate;
        /// <summary>
        /// _shownName and _shownTeam hold the last values pushed to the nameplate; _shownName
        /// starts null and _shownTeam starts at a cast of -1, and RefreshNameplate skips SetInfo
        /// while both still match.
        /// </summary>
        private string _shownName;
        private Team _shownTeam = (Team)(-1);

        private IMatchService _match;
        /// <summary>
        /// Handle returned by Register; it stays -1 when no registration happened, either online or
        /// when no match service was resolved.
        /// </summary>
        private int _id = -1;

        private PlayerWetness _wetness;
        private MovementService _move;
        private UnityEngine.Rigidbody _rb;
        private ThrowController _throw;
        private SimpleFollowCamera _camera;
        private SpectatorController _spectator;

        private INetMatchAgent _agent;
        /// <summary>
        /// Last seen value of the agent's IsOut, so Update reacts only when it flips.
        /// </summary>
        private bool _onlineOut;

        private bool Online => _agent != null;
        public bool IsOnline => Online;

        public void SetTeam(Team t)
        {
            team = t;
            RefreshNameplate();
        }

        /// <summary>
        /// Online, team and name come from the network agent and the serialized fields are ignored.
        /// </summary>
        public Team Team => Online ? _agent.Team : team;

        public string DisplayName => Online ? _agent.Nick : displayName;

        /// <summary>
        /// Never friendly with itself or with null, and Team.None is friendly with no one,
        /// including another None.
        /// </summary>
        public static bool AreFriendly(MatchParticipant a, MatchParticipant b)
        {
            if (a == null || b == null || a == b) return false;
            var ta = a.Team;
            return ta != Team.None && ta == b.Team;
        }

        /// <summary>
        /// Offline, a participant without PlayerWetness counts as inactive.
        /// </summary>
        public bool IsActivePlayer =>
            Online ? !_agent.IsOut : (_wetness != null && !_wetness.IsSoaked);

        private void Start()
        {
            _wetness = GetComponent<PlayerWetness>();
            _move = GetComponent<MovementService>();
            _rb = GetComponent<UnityEngine.Rigidbody>();
            _throw = GetComponentInChildren<ThrowController>(true);
            // If no camera targets this avatar yet, IsLocallyViewed and SetEliminated retry the
            // lookup later.
            _camera = FindCameraForThisAvatar();
            _agent = GetComponent<INetMatchAgent>();

            var scope = FindFirstObjectByType<VContainer.Unity.LifetimeScope>();
            if (scope != null)
            {
                // A failed resolve is swallowed; with no match service the participant skips
                // registration and offline scoring.
                try { _match = scope.Container.Resolve<IMatchService>(); }
                catch { _match = null; }
            }

            // Only offline participants register and subscribe to state changes.
            if (_match != null && !Online)
            {
                _id = _match.Register(displayName, team);
                _match.OnStateChanged += OnStateChanged;
            }

            if (_wetness != null)
            {
                // Auto-recovery is off, so a soaked player stays soaked until OnStateChanged or
                // PrepareForRound calls ResetDry.
                _wetness.SetAutoRecover(false);
                _wetness.OnSoaked += OnSoaked;
            }

            EnsureNameplate();
            RefreshNameplate();
        }

        /// <summary>
        /// True only when some follow camera targets this avatar and it is either offline or the
        /// agent's local player.
        /// </summary>
        private bool IsLocallyViewed()
        {
            if (_camera == null) _camera = FindCameraForThisAvatar();
            if (_camera == null) return false;
            return !Online || _agent.IsLocalPlayer;
        }

        private void EnsureNameplate()
        {
            if (_nameplate != null) return;
            _nameplate = GetComponentInChildren<TeamNameplate>(true);
            if (_nameplate == null)
            {
                var go = new GameObject("TeamNameplate");
                go.transform.SetParent(transform, false);
                _nameplate = go.AddComponent<TeamNameplate>();
            }

            _nameplate.SetAnchor(transform);
        }

        private void RefreshNameplate()
        {
            if (_nameplate == null) return;

            string name = DisplayName;
            Team t = Team;

            // Runs before the change check, so the static LocalTeam is rewritten on every refresh
            // even when this nameplate's text is unchanged.
            if (IsLocallyViewed()) TeamNameplate.LocalTeam = t;

            if (name == _shownName && t == _shownTeam) return;
            _shownName = name;
            _shownTeam = t;
            _nameplate.SetInfo(name, t);
        }

        private void Update()
        {
            // Offline changes arrive through SetName, SetTeam and events; online, the agent's
            // nick, team and out flag are polled every frame.
            if (!Online) return;

            RefreshNameplate();

            bool isOut = _agent.IsOut;
            if (isOut == _onlineOut) return;
            _onlineOut = isOut;
            // Only the local player's avatar gets full elimination with the spectator camera;
            // remote copies are just hidden and made non-solid.
            if (_agent.IsLocalPlayer) SetEliminated(isOut);
            else SetProxyOut(isOut);
        }

        /// <summary>
        /// Attacker registers hit on victim. Eliminated blows count as +1 for the shooter.
        /// </summary>
        public void RegisterHit(MatchParticipant victim, bool eliminated)
        {
            // Self-eliminations score nothing, and online the call has no effect; otherwise 1
            // point goes to this participant's _id.
            if (!eliminated || victim == this) return;
            if (Online) return;
            if (_match != null) _match.AddScore(_id, 1);
        }

        public void AwardBonus(int points)
        {
            // Negative points pass through unchanged. Online, only a local agent that is not out
            // scores; offline, a soaked participant earns nothing.
            if (points == 0) return;
            if (Online)
            {
                if (_agent.IsLocalPlayer && !_agent.IsOut) _agent.AddScore(points);
                return;
            }
            if (_match == null) return;
            if (_wetness != null && _wetness.IsSoaked) return;
            _match.AddScore(_id, points);
        }

        private void OnSoaked()
        {
            // Online, the agent is only marked out; hiding and spectating are left to Update,
            // which acts when the agent's IsOut changes.
            if (Online)
            {
                _agent.MarkOut();
                return;
            }
            _match?.ReportSoaked(_id);
            SetEliminated(true);
        }

        private void OnStateChanged(MatchState state)
        {
            // Only a change into Active revives: the player is dried and restored for the new
            // round.
            if (state != MatchState.Active) return;
            _wetness?.ResetDry();
            SetEliminated(false);
        }

        public void PrepareForRound(UnityEngine.Vector3 position, UnityEngine.Quaternion rotation)
        {
            // Revives and places the player, then disables movement and throwing, so it stays
            // frozen at the spawn until a later SetEliminated(false), such as the one
            // OnStateChanged runs when the match turns Active.
            if (Online) return;
            _wetness?.ResetDry();
            SetEliminated(false);

            TeleportTo(position, rotation);

            if (_move != null) _move.enabled = false;
            var tc = ResolveThrow();
            if (tc != null) tc.enabled = false;
        }

        /// <summary>
        /// Sets both the rigidbody and the transform so the two agree within the current frame.
        /// Velocities are cleared only on a non-kinematic body, and locomotion state is reset
        /// afterwards.
        /// </summary>
        private void TeleportTo(UnityEngine.Vector3 position, UnityEngine.Quaternion rotation)
        {
            if (_rb != null)
            {
                _rb.position = position;
                _rb.rotation = rotation;
                if (!_rb.isKinematic)
                {
                    _rb.linearVelocity = UnityEngine.Vector3.zero;
                    _rb.angularVelocity = UnityEngine.Vector3.zero;
                }
            }

            transform.SetPositionAndRotation(position, rotation);
            _move?.ResetLocomotionState();
        }

        private void SetProxyOut(bool isOut)
        {
            if (isOut) _wetness?.ClearSafeZones();

            bool show = !isOut;
            foreach (var r in GetComponentsInChildren<UnityEngine.Renderer>(true))
                if (r != null) r.enabled = show;
            _nameplate?.SetVisible(show);
            SetSolidCollidersEnabled(show);
        }

        private void SetEliminated(bool eliminated)
        {
            if (eliminated) _wetness?.ClearSafeZones();

            if (_move != null) _move.enabled = !eliminated;
            var tc = ResolveThrow();
            if (tc != null) tc.enabled = !eliminated;

            if (_rb != null)
            {
                // An eliminated body is made kinematic so physics stops moving it. On revival its
                // velocities are zeroed so no earlier momentum carries over.
                _rb.isKinematic = eliminated;
                if (!eliminated)
                {
                    _rb.linearVelocity = UnityEngine.Vector3.zero;
                    _rb.angularVelocity = UnityEngine.Vector3.zero;
                }
            }

            if (!eliminated) _move?.ResetLocomotionState();

            // Renderers are gathered on each call, inactive ones included, so parts added after
            // Start are covered too.
            foreach (var r in GetComponentsInChildren<UnityEngine.Renderer>(true))
                if (r != null) r.enabled = !eliminated;
            _nameplate?.SetVisible(!eliminated);

            SetSolidCollidersEnabled(!eliminated);

            if (_camera == null) _camera = FindCameraForThisAvatar();
            if (_camera != null)
            {
                if (eliminated)
                {
                    // The spectator component is created on demand and handed the match service,
                    // which may be null.
                    var spec = EnsureSpectator();
                    spec.Begin(_camera, _match);
                }
                else
                {
                    if (_spectator != null) _spectator.Stop();
                    _camera.SetSpectator(false);
                    _camera.SetTarget(transform);
                }
            }
        }

        private void SetSolidCollidersEnabled(bool enabled)
        {
            // Trigger colliders and any collider under a child named Visuals are left alone; only
            // the remaining solid colliders are toggled.
            var visuals = transform.Find("Visuals");
            foreach (var c in GetComponentsInChildren<Collider>(true))
            {
                if (c == null || c.isTrigger) continue;
                bool inVisuals = visuals != null && c.transform.IsChildOf(visuals);
                if (inVisuals) continue;
                c.enabled = enabled;
            }
        }

        private ThrowController ResolveThrow()
        {
            // Prefers the ThrowController found among the children at Start. Otherwise it scans
            // the scene unsorted for one whose BoundPlayer is this transform, a descendant or an
            // ancestor, and caches the first hit.
            if (_throw != null) return _throw;
            var all = UnityEngine.Object.FindObjectsByType<ThrowController>(
                UnityEngine.FindObjectsSortMode.None);
            foreach (var t in all)
            {
                Transform b = t.BoundPlayer;
                if (b != null && (b == transform || b.IsChildOf(transform) || transform.IsChildOf(b)))
                {
                    _throw = t;
                    break;
                }
            }

            return _throw;
        }

        private SpectatorController EnsureSpectator()
        {
            if (_spectator == null)
            {
                _spectator = GetComponent<SpectatorController>();
                if (_spectator == null)
                    _spectator = gameObject.AddComponent<SpectatorController>();
            }

            return _spectator;
        }

        private SimpleFollowCamera FindCameraForThisAvatar()
        {
            // Same relationship test as ResolveThrow but on each camera's Target; the result is
            // not cached here, callers store it.
            var all = UnityEngine.Object.FindObjectsByType<SimpleFollowCamera>(
                UnityEngine.FindObjectsSortMode.None);
            foreach (var cam in all)
            {
                Transform t = cam.Target;
                if (t != null && (t == transform || t.IsChildOf(transform) || transform.IsChildOf(t)))
                    return cam;
            }

            return null;
        }

        private void OnDestroy()
        {
            // Removes both event handlers added in Start and the match registration.
            if (_wetness != null) _wetness.OnSoaked -= OnSoaked;
            if (_match != null)
            {
                _match.OnStateChanged -= OnStateChanged;
                _match.Unregister(_id);
            }
        }
    }
}
