/*
 * Drives one networked character, for either a human player or a bot, through spawn setup,
 * match-round state and the RPCs that carry combat and chat between peers. Spawned splits by
 * authority: the input-authority copy gets the camera, chat, throw sync and local movement; a
 * bot's state-authority copy gets a physics-driven bot driver; every other copy becomes a
 * kinematic proxy. FixedUpdateNetwork runs only on the state authority. It follows
 * NetworkMatchController's set and round indices to reset score, clear the out flag and respawn at
 * the team base, with an out-of-bounds failsafe. Render runs on every peer to rebind appearance
 * when networked ids change, and freezes the local player during countdown. Soaks, eliminations
 * and round wins are sent by RPC to whichever peer holds state authority over the affected avatar.
 */
using System;
using System.Collections.Generic;
using Fusion;
using JALMENIA.Core.Characters;
using JALMENIA.Core.Combat;
using JALMENIA.Core.Match;
using JALMENIA.Core.Net;
using JALMENIA.Services.Movement;
using JALMENIA.Presentation.Character;
using JALMENIA.Domain.Characters;
using JALMENIA.Presentation.Camera;
using JALMENIA.Presentation.Combat;
using JALMENIA.Presentation.HUD;
using JALMENIA.Presentation.Level;
using UnityEngine;
using VContainer;

namespace JALMENIA.Net.Fusion
{
    [RequireComponent(typeof(NetworkObject))]
    public sealed class NetworkedPlayerAvatar : NetworkBehaviour, IProjectileNetSync, INetMatchAgent, INetSoakable
    {
        /// <summary>
        /// Static registry of live avatars, shared by every runner in the process. Spawned adds
        /// each avatar at most once, Despawned removes it, and CreditElimination scans it to find
        /// an attacker by PlayerId.
        /// </summary>
        public static readonly System.Collections.Generic.List<NetworkedPlayerAvatar> All =
            new System.Collections.Generic.List<NetworkedPlayerAvatar>();

        /// <summary>
        /// Both sentinels are overwritten on the first state-authority tick that sees a match
        /// controller, so they never trigger a set or round reset on their own.
        /// </summary>
        private int _lastRoundIndex = int.MinValue;
        private int _lastSetIndex = int.MinValue;
        /// <summary>
        /// Both failsafe values are passed unchanged to SafeReseat.IsOutOfBounds in FailsafeCheck.
        /// </summary>
        [SerializeField] private float _failsafeMinY = -8f;
        [SerializeField] private float _failsafeMargin = 8f;

        /// <summary>
        /// Set on the first tick with a match controller. That tick only records the current
        /// indices and, if the match is already mid-round, marks this avatar out.
        /// </summary>
        private bool _roundJoinResolved;

        private PlayerWetness _wetness;

        /// <summary>
        /// These ids are networked so that Render on every peer can compare them with what was last
        /// applied and rebind when they differ.
        /// </summary>
        [Networked] public int CharacterId { get; set; }
        [Networked] public int HatId { get; set; }
        [Networked] public int GlassesId { get; set; }

        [Networked]
        private int NetScore { get; set; }

        [Networked]
        private int NetRoundWins { get; set; }

        [Networked]
        private NetworkBool NetIsOut { get; set; }

        [Networked]
        private NetworkString<_16> NetNick { get; set; }

        [Networked]
        private int NetTeam { get; set; }

        [Networked]
        private NetworkBool NetIsBot { get; set; }

        /// <summary>
        /// A bot's PlayerId is 1000 plus this slot, so slot 2 reports 1002.
        /// </summary>
        [Networked]
        private int NetBotSlot { get; set; }

        [Networked]
        private int NetBotDifficulty { get; set; }

        public Action<ThrowPayload> RemoteThrowReceived { get; set; }

        private ICharacterSelectionService _selection;
        private ICosmeticService _cosmetics;
        private CharacterAppearance _appearance;
        private CharacterRoster _roster;
        private bool _rosterResolved;
        /// <summary>
        /// Starts at int.MinValue so that the first ApplyAppearance or Render always sees a
        /// difference and binds a model.
        /// </summary>
        private int _appliedCharacterId = int.MinValue;
        private ThrowController _localThrow;
        private bool _botDriverReady;
        /// <summary>
        /// Holds the last freeze state applied, so Render touches components only when it changes.
        /// Despawned reads it to re-enable the scene's ThrowController if this avatar is removed
        /// while frozen.
        /// </summary>
        private bool _frozenForCountdown;

        /// <summary>
        /// The spawn pose is captured once on the first Spawned. RespawnAtTeamBase falls back to it
        /// when no team spawn can be picked.
        /// </summary>
        private Vector3 _homeSpawnPos;
        private Quaternion _homeSpawnRot;
        private bool _homeSpawnCaptured;

        public override void Spawned()
        {
            if (!_homeSpawnCaptured)
            {
                _homeSpawnPos = transform.position;
                _homeSpawnRot = transform.rotation;
                _homeSpawnCaptured = true;
            }

            // The true argument includes inactive children, so a MovementService that starts
            // disabled is still found.
            var movement = GetComponentInChildren<MovementService>(true);
            ResolveSelection();
            // ThrowController is looked up scene-wide, not on this object, so every avatar
            // references the same first instance found.
            _localThrow = FindFirstObjectByType<ThrowController>();

            if (HasInputAuthority)
            {
                var scope = FindFirstObjectByType<VContainer.Unity.LifetimeScope>();
                if (scope != null)
                {
                    // Only the local player's object and the bot driver get injected from the
                    // container; remote proxies never do.
                    scope.Container.InjectGameObject(gameObject);
                }

                var cam = FindFirstObjectByType<SimpleFollowCamera>();
                if (cam != null)
                {
                    cam.SetTarget(transform);
                }

                GameHUD.SetChatSender(SendChatLocal);

                if (_localThrow != null)
                {
                    // Routes local throws through this avatar, so ThrowController calls
                    // BroadcastThrow to replicate them.
                    _localThrow.SetOwner(transform, null);
                    _localThrow.SetNetSync(this);
                }

                if (movement != null)
                {
                    movement.enabled = true;
                }

                gameObject.tag = "Player";

                // Every DeathPlaneZone in the scene is disabled once the local avatar spawns;
                // falling out is handled by FailsafeCheck on the state authority.
                foreach (var zone in FindObjectsByType<DeathPlaneZone>(FindObjectsSortMode.None))
                {
                    zone.enabled = false;
                }

                var nt = GetComponent<NetworkTransform>();
                if (nt != null)
                {
                    nt.DisableSharedModeInterpolation = true;
                }

                // Slot 0 of the selection service holding 0 means no choice was made, so a
                // character in 1..n-1 is derived from the player id. With n = 4 and pid = 5, 1 +
                // (4 % 3) gives 2; pid = 1 gives 1. If Options is null, n is taken as 4; if n is 1
                // or less, pick stays 0.
                if (HasStateAuthority && _selection != null)
                {
                    int pick = _selection.GetSelectedId(0);
                    if (pick == 0)
                    {
                        int n = _selection.Options != null ? _selection.Options.Count : 4;
                        if (n > 1)
                        {
                            int pid = Object != null ? Object.InputAuthority.PlayerId : 1;
                            pick = 1 + (Mathf.Abs(pid - 1) % (n - 1));
                        }
                    }

                    CharacterId = pick;

                    ResolveCosmetics();
                    if (_cosmetics != null)
                    {
                        HatId = _cosmetics.GetHatId(0);
                        GlassesId = _cosmetics.GetGlassesId(0);
                    }
                }
            }
            else
            {
                // A bot whose state authority is here gets the driver. Every other non-input copy
                // is a proxy: movement is off and the rigidbody is kinematic with no
                // interpolation, so only the replicated transform moves it.
                if (NetIsBot && HasStateAuthority)
                {
                    SetupBotDriver();
                }
                else
                {
                    if (movement != null)
                    {
                        movement.enabled = false;
                    }

                    var rb = GetComponent<Rigidbody>();
                    if (rb != null)
                    {
                        rb.interpolation = RigidbodyInterpolation.None;
                        rb.collisionDetectionMode = CollisionDetectionMode.Discrete;
                        rb.isKinematic = true;
                    }
                }
            }

            _wetness = GetComponent<PlayerWetness>();
            if (!All.Contains(this))
            {
                All.Add(this);
            }

            if (GetComponent<MatchParticipant>() == null)
            {
                gameObject.AddComponent<JALMENIA.Presentation.Combat.MatchParticipant>();
            }

            if (HasStateAuthority)
            {
                // A nick already set, for example by InitAsBot, is kept. Otherwise the sanitized
                // saved "player.nick" is used, or "P" plus the player id, such as "P3", when
                // nothing is saved.
                if (string.IsNullOrEmpty(NetNick.ToString()))
                {
                    string savedNick =
                        PlayerIdentity.SanitizeNick(PlayerPrefs.GetString("player.nick", string.Empty));
                    NetNick = string.IsNullOrEmpty(savedNick) ? $"P{Object.InputAuthority.PlayerId}" : savedNick;
                }
            }

            // A default team is assigned only while the team is None, so values from InitAsBot or
            // SetTeam persist. Odd player ids go Red and even go Blue: pid 3 is Red, pid 4 is
            // Blue.
            if (HasStateAuthority && NetTeam == (int)Team.None)
            {
                int pid = Object != null ? Object.InputAuthority.PlayerId : 1;
                NetTeam = (pid % 2 == 1) ? (int)Team.Red : (int)Team.Blue;
            }

            // Runs on every peer, since each one renders its own copy of the model.
            ApplyAppearance();
        }

        /// <summary>
        /// Writes networked state directly, without the NetStateReady and HasStateAuthority checks
        /// that SetTeam, MarkOut and AddScore apply.
        /// </summary>
        public void InitAsBot(int slot, int difficultyRaw, string nick, Team team, int characterId)
        {
            NetIsBot = true;
            NetBotSlot = slot;
            NetBotDifficulty = difficultyRaw;
            NetNick = nick;
            NetTeam = (int)team;
            CharacterId = characterId;
        }

        /// <summary>
        /// Idempotent through _botDriverReady. It is called from Spawned and on every
        /// state-authority tick, so a bot whose authority arrives later still gets its driver. It
        /// undoes the proxy rigidbody settings made in Spawned.
        /// </summary>
        private void SetupBotDriver()
        {
            if (_botDriverReady)
            {
                return;
            }

            _botDriverReady = true;

            var scope = FindFirstObjectByType<VContainer.Unity.LifetimeScope>();
            if (scope != null)
            {
                scope.Container.InjectGameObject(gameObject);
            }

            var rb = GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.isKinematic = false;
                rb.interpolation = RigidbodyInterpolation.Interpolate;
                rb.collisionDetectionMode = CollisionDetectionMode.Continuous;
            }

            var nt = GetComponent<NetworkTransform>();
            if (nt != null)
            {
                nt.DisableSharedModeInterpolation = true;
            }

            var movement = GetComponentInChildren<MovementService>(true);
            if (movement != null)
            {
                movement.enabled = true;
            }

            var gun = GetComponent<JALMENIA.Presentation.Bots.BotWaterGun>();
            if (gun == null)
            {
                gun = gameObject.AddComponent<JALMENIA.Presentation.Bots.BotWaterGun>();
            }

            // Each bot shot is forwarded as an RPC so that other peers can draw it.
            gun.ShotFired = (origin, end, normal) => RPC_BotShot(origin, end, normal);

            if (GetComponent<JALMENIA.Presentation.Bots.BotBrain>() == null)
            {
                var brain = gameObject.AddComponent<JALMENIA.Presentation.Bots.BotBrain>();
                brain.Configure(JALMENIA.Domain.Bots.BotProfile.Preset((JALMENIA.Core.Bots.BotDifficulty)NetBotDifficulty));
            }
        }

        [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
        private void RPC_BotShot(Vector3 origin, Vector3 end, Vector3 normal)
        {
            // The state authority skips drawing here; only the other peers draw the shot from this
            // RPC.
            if (HasStateAuthority)
            {
                return;
            }

            JALMENIA.Presentation.Bots.BotWaterGun.DrawShot(origin, end, normal);
        }

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            All.Remove(this);

            if (HasInputAuthority)
            {
                GameHUD.SetChatSender(null);
            }

            // The shared ThrowController belongs to the scene, so a freeze applied by this avatar
            // would otherwise outlive it.
            if (_frozenForCountdown && _localThrow != null)
            {
                _localThrow.enabled = true;
            }
        }

        public override void Render()
        {
            // Only the CharacterAppearance fallback path sets _appearance. On the roster path it
            // stays null, so staleBind is false and only a CharacterId change triggers a rebind.
            bool staleBind = _appearance != null &&
                             (_appearance.AppliedHatId != HatId ||
                              _appearance.AppliedGlassesId != GlassesId);
            if (CharacterId != _appliedCharacterId || staleBind)
            {
                ApplyAppearance();
            }

            if (!HasInputAuthority)
            {
                return;
            }

            var nm = NetworkMatchController.Instance;
            // The local player is frozen during Countdown unless out. Components are toggled only
            // on a change, so other code enabling them is not overridden every frame.
            bool frozen = nm != null &&
                          nm.Phase == MatchState.Countdown &&
                          !NetIsOut;
            if (frozen != _frozenForCountdown)
            {
                _frozenForCountdown = frozen;
                var movement = GetComponentInChildren<MovementService>(true);
                if (movement != null)
                {
                    movement.enabled = !frozen;
                }

                if (_localThrow != null)
                {
                    _localThrow.enabled = !frozen;
                }
            }
        }

        // ------------------------------------------------------------ logic

        public override void FixedUpdateNetwork()
        {
            if (!HasStateAuthority)
            {
                // A bot object left with no state authority is claimed by the shared-mode master
                // client. Once granted, later ticks take the authority path and call
                // SetupBotDriver.
                if (NetIsBot && Runner.IsSharedModeMasterClient &&
                    Object.StateAuthority == PlayerRef.None)
                {
                    Object.RequestStateAuthority();
                }

                return;
            }

            if (NetIsBot)
            {
                SetupBotDriver();
            }

            var nm = NetworkMatchController.Instance;
            if (nm == null)
            {
                return;
            }

            // On the first tick the current indices are recorded, so the ongoing round is not
            // treated as new. Joining during Active or RoundOver makes this avatar sit out until
            // the next round.
            if (!_roundJoinResolved)
            {
                _roundJoinResolved = true;
                _lastRoundIndex = nm.RoundIndex;
                _lastSetIndex = nm.SetIndex;

                var phase = nm.Phase;
                if (phase == MatchState.Active || phase == MatchState.RoundOver)
                {
                    NetIsOut = true;
                }

                return;
            }

            // The set check runs before the round check, so a new set clears score and round wins
            // before the round-reset respawn.
            if (nm.SetIndex != _lastSetIndex)
            {
                _lastSetIndex = nm.SetIndex;
                NetScore = 0;
                NetRoundWins = 0;
            }

            // A new round index brings the avatar back in, dries it and moves it to its team base.
            if (nm.RoundIndex != _lastRoundIndex)
            {
                _lastRoundIndex = nm.RoundIndex;
                NetIsOut = false;
                _wetness?.ResetDry();
                RespawnAtTeamBase();
            }

            // Also revives an out avatar once Countdown is seen, even if RoundIndex has not
            // changed.
            if (NetIsOut && nm.Phase == MatchState.Countdown)
            {
                NetIsOut = false;
                _wetness?.ResetDry();
                RespawnAtTeamBase();
            }

            FailsafeCheck();
        }

        private void FailsafeCheck()
        {
            // Avatars already out are left where they are.
            if (NetIsOut)
            {
                return;
            }

            if (!SafeReseat.IsOutOfBounds(transform.position, _failsafeMinY, _failsafeMargin))
            {
                return;
            }

            _wetness?.ResetDry();
            RespawnAtTeamBase();
        }

        /// <summary>
        /// Public entry for arena changes; it does nothing before the network object is valid or on
        /// peers without state authority.
        /// </summary>
        public void ReseatForArenaChange()
        {
            if (!NetStateReady || !HasStateAuthority)
            {
                return;
            }

            RespawnAtTeamBase();
        }

        private void RespawnAtTeamBase()
        {
            // Prefers a team spawn point, then the captured home pose; with neither available the
            // avatar stays put.
            if (TeamSpawnPicker.TryPickSpawn(Team, out var teamPos, out var teamRot))
            {
                RespawnTo(teamPos, teamRot);
                return;
            }

            if (_homeSpawnCaptured)
            {
                RespawnTo(_homeSpawnPos, _homeSpawnRot);
            }
        }

        private void RespawnTo(Vector3 spawnPos, Quaternion spawnRot)
        {
            var rb = GetComponent<Rigidbody>();
            // Both the rigidbody and the transform are set, so physics and rendering agree on the
            // new pose in the same step. Velocities are zeroed only on a non-kinematic body.
            if (rb != null)
            {
                rb.position = spawnPos;
                rb.rotation = spawnRot;
                if (!rb.isKinematic)
                {
                    rb.linearVelocity = Vector3.zero;
                    rb.angularVelocity = Vector3.zero;
                }
            }

            transform.SetPositionAndRotation(spawnPos, spawnRot);

            var movement = GetComponentInChildren<MovementService>(true);
            if (movement != null)
            {
                // Clears locomotion state so the movement system does not carry motion across the
                // teleport.
                movement.ResetLocomotionState();
            }
        }

        /// <summary>
        /// Reads of networked properties are gated on a valid object, so the public accessors below
        /// return defaults before spawn or after despawn.
        /// </summary>
        private bool NetStateReady => Object != null && Object.IsValid;

        public bool IsLocalPlayer => NetStateReady && HasInputAuthority;
        public bool IsOut => NetStateReady && NetIsOut;
        public int Score => NetStateReady ? NetScore : 0;
        public int RoundWins => NetStateReady ? NetRoundWins : 0;
        public string Nick => NetStateReady ? NetNick.ToString() : string.Empty;
        /// <summary>
        /// This id is what attackerId values are matched against in RPC_Soak and CreditElimination.
        /// </summary>
        public int PlayerId => NetStateReady ? (NetIsBot ? 1000 + NetBotSlot : Object.InputAuthority.PlayerId) : 0;
        public Team Team => NetStateReady ? (Team)NetTeam : Team.None;

        public void SetTeam(Team team)
        {
            if (NetStateReady && HasStateAuthority && team != Team.None)
            {
                NetTeam = (int)team;
            }
        }

        public void MarkOut()
        {
            if (NetStateReady && HasStateAuthority)
            {
                NetIsOut = true;
            }
        }

        public void AddScore(int points)
        {
            if (NetStateReady && HasStateAuthority)
            {
                NetScore += points;
            }
        }

        public void AddRoundWin()
        {
            RPC_AddRoundWin();
        }

        public bool IsRemoteProxy => !HasStateAuthority;

        /// <summary>
        /// Non-positive amounts are dropped before any RPC is sent. The soak itself is applied on
        /// the state authority, which owns the PlayerWetness state.
        /// </summary>
        public void RequestRemoteSoak(float amount, bool headshot, int attackerId)
        {
            if (amount <= 0f)
            {
                return;
            }

            RPC_Soak(amount, headshot, attackerId);
        }

        [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
        private void RPC_Soak(float amount, NetworkBool headshot, int attackerId)
        {
            if (_wetness == null)
            {
                _wetness = GetComponent<PlayerWetness>();
            }

            if (_wetness == null)
            {
                return;
            }

            // Credit goes only on the transition from dry to soaked and never for self-soaks. A
            // second hit on an already soaked player, or attackerId equal to this PlayerId,
            // credits nobody.
            bool wasSoaked = _wetness.IsSoaked;
            _wetness.Splash(amount, headshot);

            if (!wasSoaked && _wetness.IsSoaked && attackerId != PlayerId)
            {
                CreditElimination(attackerId);
            }
        }

        private void CreditElimination(int attackerId)
        {
            // The first avatar in All with the attacker's id receives one RPC, which carries this
            // victim's nick to that avatar's state authority.
            for (int i = 0; i < All.Count; i++)
            {
                var a = All[i];
                if (a != null && a.PlayerId == attackerId)
                {
                    a.RPC_AddElimination(NetNick);
                    return;
                }
            }
        }

        [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
        private void RPC_AddElimination(NetworkString<_16> victimNick)
        {
            if (!HasStateAuthority)
            {
                return;
            }

            // One point per elimination, counted on the attacker's own state authority.
            NetScore += 1;

            // For a human attacker the state authority is that player's own client, so the hit
            // notice reaches them; bots get no HUD notice.
            if (!NetIsBot)
            {
                GameHUD.NotifyLocalHit(true, victimNick.ToString());
            }
        }

        [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
        private void RPC_AddRoundWin()
        {
            if (!HasStateAuthority)
            {
                return;
            }
            // Round wins are counted only on the state authority; AddRoundWin may be called from
            // any peer because the RPC forwards it there.
            NetRoundWins += 1;
        }

        public void BroadcastThrow(in ThrowPayload payload)
        {
            if (!HasInputAuthority)
            {
                return;
            }

            // The payload's scalar fields are packed into vectors for the RPC and unpacked again
            // on receipt.
            RPC_Throw(payload.WeaponId,
                      new Vector3(payload.OriginX, payload.OriginY, payload.OriginZ),
                      new Vector3(payload.DirX, payload.DirY, payload.DirZ),
                      payload.Seed);
        }

        [Rpc(RpcSources.InputAuthority, RpcTargets.All)]
        private void RPC_Throw(int weaponId, Vector3 origin, Vector3 dir, int seed)
        {
            // RpcTargets.All includes the sender, so the input authority skips its own echo of the
            // throw.
            if (HasInputAuthority)
            {
                return;
            }

            if (_localThrow == null)
            {
                // The scene-wide ThrowController is looked up lazily if Spawned did not find it.
                _localThrow = FindFirstObjectByType<ThrowController>();
            }

            _localThrow?.ReceiveRemoteThrow(new ThrowPayload(
                weaponId, origin.x, origin.y, origin.z, dir.x, dir.y, dir.z, seed));
        }

        public void SendChatLocal(string message)
        {
            if (!HasInputAuthority || string.IsNullOrEmpty(message))
            {
                return;
            }

            // Truncates to 32 characters to fit NetworkString<_32>; a 40-character message keeps
            // its first 32.
            if (message.Length > 32)
            {
                message = message.Substring(0, 32);
            }

            RPC_Chat(message);
        }

        [Rpc(RpcSources.InputAuthority, RpcTargets.All)]
        private void RPC_Chat(NetworkString<_32> message)
        {
            // Runs on the sender's avatar on each peer, so NetNick is the sender's nick.
            GameHUD.PushChat(NetNick.ToString(), message.ToString());
        }

        private void ResolveSelection()
        {
            // The resolved service is cached. A failed resolve leaves it null, so the next call
            // tries again.
            if (_selection != null)
            {
                return;
            }
            var scope = FindFirstObjectByType<VContainer.Unity.LifetimeScope>();
            if (scope == null)
            {
                return;
            }
            try
            {
                _selection = scope.Container.Resolve<ICharacterSelectionService>();
            }
            catch
            {
                _selection = null;
            }
        }

        private void ResolveCosmetics()
        {
            if (_cosmetics != null)
            {
                return;
            }
            var scope = FindFirstObjectByType<VContainer.Unity.LifetimeScope>();
            if (scope == null)
            {
                return;
            }
            try
            {
                _cosmetics = scope.Container.Resolve<ICosmeticService>();
            }
            catch
            {
                _cosmetics = null;
            }
        }

        private void ResolveRoster()
        {
            // Unlike selection and cosmetics, the flag is set before resolving, so a failed
            // resolve is never retried. A missing LifetimeScope leaves the flag unset and is
            // retried.
            if (_rosterResolved)
            {
                return;
            }
            var scope = FindFirstObjectByType<VContainer.Unity.LifetimeScope>();
            if (scope == null)
            {
                return;
            }
            _rosterResolved = true;
            try
            {
                _roster = scope.Container.Resolve<CharacterRoster>();
            }
            catch
            {
                _roster = null;
            }
        }

        private void ApplyAppearance()
        {
            ResolveSelection();
            ResolveRoster();

            // When a roster is available it takes precedence: the model is rebound only on a
            // CharacterId change, and cosmetics are not applied on this path.
            if (_roster != null && _roster.Count > 0)
            {
                if (CharacterId != _appliedCharacterId)
                {
                    if (GetComponent<JALMENIA.Presentation.Character.HumanoidCharacterAnimator>() == null)
                    {
                        gameObject.AddComponent<JALMENIA.Presentation.Character.HumanoidCharacterAnimator>();
                    }

                    JALMENIA.Presentation.Character.CharacterModelBinder.Bind(gameObject, _roster, CharacterId);
                    _appliedCharacterId = CharacterId;
                }
                return;
            }

            // Without a selection service nothing is applied and _appliedCharacterId is left
            // unchanged, so Render calls this method again on the next frame.
            if (_selection == null)
            {
                return;
            }
            if (_appearance == null)
            {
                _appearance = GetComponent<JALMENIA.Presentation.Character.CharacterAppearance>();
                if (_appearance == null)
                {
                    _appearance = gameObject.AddComponent<JALMENIA.Presentation.Character.CharacterAppearance>();
                }
            }
            // Fallback path: character data comes from the selection service, and hat and glasses
            // come from the cosmetic service when it resolves.
            _appearance.Apply(_selection.Get(CharacterId));

            ResolveCosmetics();
            if (_cosmetics != null)
            {
                _appearance.ApplyCosmetics(_cosmetics.GetHat(HatId), _cosmetics.GetGlasses(GlassesId));
            }

            _appliedCharacterId = CharacterId;
        }
    }
}
