/*
 * Runs a Photon Fusion Shared Mode session keyed by a party code. HostAsync generates a code and
 * JoinAsync validates one, and both go through StartAsync, which creates or reuses the
 * NetworkRunner, registers this object for its callbacks and starts the game. Runner callbacks
 * then handle spawning: each peer spawns its own avatar, and the shared-mode master also spawns
 * the match controller and bots and despawns departed peers' avatars, finishing in Update once it
 * holds authority. Shared fields hold session state, role, code and spawn flags, and changes go
 * out through StateChanged, PlayerCountChanged and ErrorRaised.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Fusion;
using Fusion.Photon.Realtime;
using Fusion.Sockets;
using JALMENIA.Core.Bots;
using JALMENIA.Core.Match;
using JALMENIA.Core.Net;
using JALMENIA.Presentation.Bots;
using JALMENIA.Presentation.Combat;
using JALMENIA.Presentation.HUD;
using JALMENIA.Presentation.Level;
using UnityEngine;

namespace JALMENIA.Net.Fusion
{
    /// <summary>
    /// Fusion 2 (stable) implementation of <see cref="INetworkSessionService"/>.
    ///
    /// Shared Mode (no host): each client runs its own runner against a shared room named by
    /// the party code.
    ///
    /// Spawning is explicit and manual — Shared Mode provides no automatic player object:
    ///   • <see cref="OnPlayerJoined"/> spawns THIS peer's avatar with the local player as its
    ///     input authority.
    ///   • Avatars of departed peers are despawned via <see cref="NetworkRunner.Despawn"/> from
    ///     <see cref="OnPlayerLeft"/> by the shared-mode master client.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class FusionNetworkSessionService : MonoBehaviour, INetworkSessionService, INetworkRunnerCallbacks
    {
        /// <summary>
        /// Passed as StartArgs.PlayerCount, so it caps how many peers the shared session admits.
        /// </summary>
        [SerializeField] private int maxPlayers = 4;

        [Header("Spawning")]
        [Tooltip("Player avatar prefab — MUST have a NetworkObject. Assign the ISOT network prefab.")]
        [SerializeField] private NetworkObject playerPrefab;

        [Tooltip("Networked match controller prefab — MUST have a NetworkObject + NetworkMatchController. Spawned once by the Shared-mode master to run the shared round clock + scoreboard. Optional: without it, each peer falls back to its own local round.")]
        [SerializeField] private NetworkObject matchPrefab;

        /// <summary>Arena corner footprints at the pool-floor surface (y 0.6).</summary>
        private static readonly Vector3[] SpawnCorners =
        {
            new Vector3(10f, 0.6f, 24f),
            new Vector3(-10f, 0.6f, 24f),
            new Vector3(10f, 0.6f, 9f),
            new Vector3(-10f, 0.6f, 9f),
        };

        /// <summary>
        /// Created lazily by StartAsync, then shut down, destroyed and nulled by LeaveAsync and by
        /// each reconnect attempt; PlayerCount reads 0 whenever it is null or not running.
        /// </summary>
        private NetworkRunner _runner;
        private NetworkSessionState _state;
        /// <summary>
        /// Set before StartAsync by HostAsync or JoinAsync and kept across reconnects;
        /// RequestStartMatch acts only when this is Host.
        /// </summary>
        private NetworkRole _role = NetworkRole.None;
        /// <summary>
        /// Survives reconnects so StartReconnect can rejoin the same session; LeaveAsync resets it
        /// to default, which makes IsValid false and blocks pause and reconnect handling.
        /// </summary>
        private PartyCode _code;
        /// <summary>
        /// Guards OnPlayerJoined so the local avatar is spawned at most once per successful start;
        /// StartAsync, LeaveAsync and OnShutdown clear it.
        /// </summary>
        private bool _localAvatarSpawned;
        /// <summary>
        /// True only after LeaveAsync until the next Host or Join; it suppresses reconnects from
        /// the disconnect, shutdown and pause handlers and ends a running reconnect loop.
        /// </summary>
        private bool _intentionalLeave;
        /// <summary>
        /// Prevents overlapping reconnect loops and keeps OnShutdown from forcing Offline while the
        /// loop shuts down the old runner itself.
        /// </summary>
        private bool _reconnecting;
        private bool _matchSpawned;
        private bool _botSpawned;
        /// <summary>
        /// Unscaled time at which Update next pushes a ping value to the HUD.
        /// </summary>
        private float _nextPingPush;
        /// <summary>
        /// Avatars of departed peers whose state authority was requested in OnPlayerLeft; Update
        /// despawns each once authority arrives, or drops it once it is destroyed.
        /// </summary>
        private readonly List<NetworkObject> _orphanDespawns = new List<NetworkObject>();
        /// <summary>
        /// Together with the delay, attempt n waits 1.5 × n seconds, so three attempts wait 1.5, 3
        /// and 4.5 s, 9 s in total before the final failure.
        /// </summary>
        private const int ReconnectAttempts = 3;
        private const float ReconnectDelaySeconds = 1.5f;

        public NetworkSessionState State => _state;
        public NetworkRole Role => _role;
        public PartyCode CurrentCode => _code;

        public int PlayerCount =>
            _runner != null && _runner.IsRunning ? _runner.SessionInfo.PlayerCount : 0;

        public event Action<NetworkSessionState> StateChanged;
        public event Action<int> PlayerCountChanged;
        public event Action<string> ErrorRaised;

        public async Task<PartyCode> HostAsync(CancellationToken ct = default)
        {
            // Clears the flag left by a previous LeaveAsync so a later drop can trigger reconnects
            // again.
            _intentionalLeave = false;
            _code = PartyCode.Generate();
            _role = NetworkRole.Host;
            // On failure the caller gets default(PartyCode), while _code and _role keep the
            // generated values.
            return await StartAsync(_code, ct) ? _code : default(PartyCode);
        }

        public async Task<bool> JoinAsync(PartyCode code, CancellationToken ct = default)
        {
            // An invalid code fails before any runner work, setting the Failed state and raising
            // ErrorRaised.
            if (!code.IsValid)
            {
                Fail("Invalid party code.");
                return false;
            }

            _intentionalLeave = false;
            _code = code;
            _role = NetworkRole.Client;
            return await StartAsync(code, ct);
        }

        private async Task<bool> StartAsync(PartyCode code, CancellationToken ct)
        {
            // Without a prefab no avatar can ever spawn, so the start is refused up front.
            if (playerPrefab == null)
            {
                Debug.LogError("[Net] No networked player prefab assigned on NetworkRoot → no " +
                               "avatar can spawn, so the match stays stuck in 'Lobby'. Create a " +
                               "prefab with NetworkObject + NetworkedPlayerAvatar + " +
                               "NetworkTransform (or NetworkRigidbody3D if the Fusion Physics " +
                               "addon is imported), assign it to FusionNetworkSessionService." +
                               "playerPrefab, then run Fusion → Rebuild Prefab Table.");
                Fail("Online needs a networked player prefab on NetworkRoot. See the Console.");
                return false;
            }

            // The spawn flags are reset here so that each reconnect attempt can spawn the avatar,
            // match and bots again.
            SetState(NetworkSessionState.Connecting);
            _localAvatarSpawned = false;
            _matchSpawned = false;
            _botSpawned = false;
            _orphanDespawns.Clear();

            if (_runner == null)
            {
                // A destroyed runner leaves a stale, shutdown NetworkRunner behind; adding a
                // second one then fails. Reuse the component only if it is still usable.
                var existing = gameObject.GetComponent<NetworkRunner>();
                // Only a shut-down leftover is destroyed; a live runner component is reused.
                if (existing != null && existing.IsShutdown)
                {
                    Destroy(existing);
                    existing = null;
                }

                _runner = existing != null ? existing : gameObject.AddComponent<NetworkRunner>();
            }
            // Registering this object as the callback target is what routes OnPlayerJoined,
            // OnShutdown and the other handlers below to this class.
            _runner.ProvideInput = true;
            _runner.AddCallbacks(this);

            // Reuses the scene manager on this GameObject if present, so repeated starts do not
            // stack components.
            var sceneManager = gameObject.GetComponent<NetworkSceneManagerDefault>();
            if (sceneManager == null)
            {
                sceneManager = gameObject.AddComponent<NetworkSceneManagerDefault>();
            }

            // Diagnostics: prove a valid Fusion App Id reached this request, and log the outcome.
            var appId = PhotonAppSettings.Global.AppSettings.AppIdFusion;
            Debug.Log($"[Net] StartGame Shared mode — session '{code.Value}', AppIdFusion " +
                      $"{(string.IsNullOrWhiteSpace(appId) ? "MISSING" : "set")}.");

            // OnPlayerJoined can fire for the local player while this await is pending, which may
            // already move the state to InGame.
            var result = await _runner.StartGame(new StartGameArgs
            {
                GameMode = GameMode.Shared,
                SessionName = code.Value,
                PlayerCount = maxPlayers,
                SceneManager = sceneManager,
            });

            // Cancellation is only checked after StartGame completes; the session is then left
            // through LeaveAsync, which also marks the leave as intentional.
            if (ct.IsCancellationRequested)
            {
                await LeaveAsync();
                return false;
            }

            if (!result.Ok)
            {
                Debug.LogError($"[Net] StartGame FAILED — ShutdownReason={result.ShutdownReason}, " +
                               $"ErrorMessage=\"{result.ErrorMessage}\".");

                var detail = $"Connection failed: {result.ShutdownReason} — {result.ErrorMessage}";
                // An IncompatibleConfiguration reason or a "Plugin Mismatch" message gets an
                // explicit App Id diagnosis instead of the raw reason.
                if (result.ShutdownReason == ShutdownReason.IncompatibleConfiguration ||
                    (result.ErrorMessage != null && result.ErrorMessage.Contains("Plugin Mismatch")))
                {
                    Debug.LogError($"[Net] Photon rejected App Id '{appId}' — Shared mode needs a " +
                                   "Fusion app whose server plugin matches the installed Fusion " +
                                   "SDK. Verify on dashboard.photonengine.com that this App Id is " +
                                   "a Fusion (not Realtime/PUN) app; if it already is, try a " +
                                   "freshly created Fusion app's App Id in Fusion → Realtime " +
                                   "Settings → 'App Id Fusion'.");
                    detail = "Multiplayer is misconfigured — Photon App Id / plugin mismatch. See the Console.";
                }

                Fail(detail);
                return false;
            }

            Debug.Log($"[Net] StartGame OK — session '{code.Value}', region '{_runner.SessionInfo.Region}', " +
                      $"players {_runner.SessionInfo.PlayerCount}, master={_runner.IsSharedModeMasterClient}.");

            // If the local avatar already spawned during StartGame the state is InGame and must
            // not drop back to Lobby.
            if (_state != NetworkSessionState.InGame)
            {
                SetState(NetworkSessionState.Lobby);
            }

            RaisePlayerCount();
            return true;
        }

        public async Task LeaveAsync()
        {
            // Set before Shutdown so that OnShutdown and OnDisconnectedFromServer, raised during
            // the shutdown, do not start a reconnect.
            _intentionalLeave = true;
            // Passing null clears any connection banner on the HUD.
            GameHUD.NotifyConnectionStatus(null);

            if (_runner != null)
            {
                try
                {
                    await _runner.Shutdown();
                }
                catch
                {
                    // The runner may already be destroyed; clean up below regardless.
                }

                // Checked again after the await with Unity's null test, so a runner component
                // destroyed in the meantime is not destroyed twice.
                if (_runner != null)
                {
                    Destroy(_runner);
                }

                _runner = null;
            }

            // With _runner null, the count raised below is 0 and the state ends Offline.
            _role = NetworkRole.None;
            _code = default(PartyCode);
            _localAvatarSpawned = false;
            _matchSpawned = false;
            _botSpawned = false;
            _orphanDespawns.Clear();
            SetState(NetworkSessionState.Offline);
            RaisePlayerCount();
        }

        private void TrySpawnBot(NetworkRunner runner)
        {
            // Runs at most once per start; StartAsync and LeaveAsync clear _botSpawned.
            if (_botSpawned || playerPrefab == null)
            {
                return;
            }

            // Only the shared-mode master client spawns bots: spawning them from every peer
            // would duplicate them for each one.
            if (!runner.IsSharedModeMasterClient)
            {
                return;
            }

            var difficulty = BotSettings.Difficulty;
            if (difficulty == BotDifficulty.Off)
            {
                return;
            }

            // Marked before the loops, so a second call does nothing even when both team counts
            // are zero.
            _botSpawned = true;
            var blueCount = BotSettings.BlueCount;
            var redCount = BotSettings.RedCount;
            // Slots number the bots across both teams: with 2 blue and 2 red, blue get slots 1 and
            // 2 and red get 3 and 4.
            var slot = 1;
            for (var i = 0; i < blueCount; i++)
            {
                SpawnNetworkBot(runner, Team.Blue, slot++, difficulty);
            }

            for (var i = 0; i < redCount; i++)
            {
                SpawnNetworkBot(runner, Team.Red, slot++, difficulty);
            }

            Debug.Log($"[Net] Bots spawned by master — difficulty {difficulty}, MAVI {blueCount}, KIRMIZI {redCount}.");
        }

        private void SpawnNetworkBot(NetworkRunner runner, Team team, int slot, BotDifficulty difficulty)
        {
            // Without a team spawn, it falls back to the master's own spawn and offsets the bot on
            // a 3-unit circle at angle slot × 0.9 rad; slot 1 gives about (2.35, 0, 1.86).
            if (!TeamSpawnPicker.TryPickSpawn(team, out var pos, out var rot))
            {
                ResolveSpawn(runner.LocalPlayer, out pos, out rot);
                var a = slot * 0.9f;
                pos += new Vector3(Mathf.Sin(a) * 3f, 0f, Mathf.Cos(a) * 3f);
            }

            // Cycles character ids by slot: slot 1 → 2, slot 2 → 3, slot 3 → 1, slot 4 → 2.
            var characterId = 1 + (slot % 3);
            // PlayerRef.None gives the bot no input authority; the callback configures the avatar
            // as a bot during the Spawn call.
            runner.Spawn(playerPrefab, pos, rot, PlayerRef.None,
                (r, obj) =>
                {
                    var avatar = obj.GetComponent<NetworkedPlayerAvatar>();
                    if (avatar != null)
                    {
                        avatar.InitAsBot(slot, (int)difficulty, BotSettings.NickFor(slot), team, characterId);
                    }
                });
        }

        // ---- Connection callbacks: spawning is handled here, events are raised for the HUD.

        public void OnPlayerJoined(NetworkRunner runner, PlayerRef player)
        {
            // Fusion invokes the same callback on every peer; only spawn the LOCAL player's avatar.
            var isLocal = player == runner.LocalPlayer;
            // Remote players and repeated joins fall through to the log-only branch.
            if (isLocal && playerPrefab != null && !_localAvatarSpawned)
            {
                ResolveSpawn(player, out var pos, out var rot);
                // The local player is input authority, so this peer drives its own avatar.
                runner.Spawn(playerPrefab, pos, rot, player);
                _localAvatarSpawned = true;
                Debug.Log($"[Net] Local avatar spawned for {player} at {pos} → InGame.");
                SetState(NetworkSessionState.InGame);

                // Exactly one networked match controller for the whole shared session: the
                // runner's designated master spawns it.
                if (runner.IsSharedModeMasterClient && matchPrefab != null && !_matchSpawned)
                {
                    runner.Spawn(matchPrefab, Vector3.zero, Quaternion.identity, player);
                    _matchSpawned = true;
                    Debug.Log("[Net] Networked match controller spawned by master.");
                }

                // Bots follow the master's own avatar; non-master peers return early inside
                // TrySpawnBot.
                TrySpawnBot(runner);
            }
            else
            {
                Debug.Log($"[Net] OnPlayerJoined player={player} isLocal={isLocal} " +
                          $"hasPrefab={playerPrefab != null} alreadySpawned={_localAvatarSpawned}.");
            }

            // Raised on every join, local or remote, so the HUD count stays current.
            RaisePlayerCount();
        }

        public void OnPlayerLeft(NetworkRunner runner, PlayerRef player)
        {
            // The master despawns a departed peer's avatars — it may not hold their state
            // authority, so it requests it first and despawns later once it has been granted.
            if (runner.IsSharedModeMasterClient)
            {
                var avatars = NetworkedPlayerAvatar.All;
                // Walks backwards so that, if Despawn removes an entry from the list, the indices
                // not yet visited stay valid.
                for (var i = avatars.Count - 1; i >= 0; i--)
                {
                    var avatar = avatars[i];
                    // A departed peer's avatars are found by their input authority matching that
                    // player.
                    if (avatar == null || avatar.Object == null || avatar.Object.InputAuthority != player)
                    {
                        continue;
                    }

                    if (avatar.Object.HasStateAuthority)
                    {
                        runner.Despawn(avatar.Object);
                    }
                    else
                    {
                        avatar.Object.RequestStateAuthority();
                        // The Contains check keeps one entry per object when authority is
                        // requested repeatedly.
                        if (!_orphanDespawns.Contains(avatar.Object))
                        {
                            _orphanDespawns.Add(avatar.Object);
                        }
                    }
                }
            }

            RaisePlayerCount();
        }

        private void Update()
        {
            // Live ping for the HUD readout (~1 Hz push keeps it cheap).
            if (Time.unscaledTime >= _nextPingPush)
            {
                // The next push is scheduled before the branch, so a value goes out about once per
                // second whether or not a session is live.
                _nextPingPush = Time.unscaledTime + 1f;
                if (_runner != null && _runner.IsRunning && _state == NetworkSessionState.InGame)
                {
                    var rtt = _runner.GetPlayerRtt(_runner.LocalPlayer);
                    // RTT is in seconds; 0.0456 s becomes 46 ms, clamped at 0. The HUD receives −1
                    // when there is no running in-game session.
                    GameHUD.NotifyPing(Mathf.Max(0, Mathf.RoundToInt((float)(rtt * 1000))));
                }
                else
                {
                    GameHUD.NotifyPing(-1);
                }
            }

            // Complete despawns deferred from OnPlayerLeft once the master holds state authority.
            if (_orphanDespawns.Count == 0)
            {
                return;
            }

            // Walks backwards so RemoveAt does not skip entries; objects still lacking authority
            // stay and are checked again next frame.
            for (var i = _orphanDespawns.Count - 1; i >= 0; i--)
            {
                var obj = _orphanDespawns[i];
                // Unity's null test catches objects destroyed elsewhere; they are dropped without
                // a despawn.
                if (obj == null)
                {
                    _orphanDespawns.RemoveAt(i);
                }
                else if (obj.HasStateAuthority)
                {
                    // The entry is removed even when the runner is gone, so nothing stays queued
                    // after a shutdown.
                    if (_runner != null && _runner.IsRunning)
                    {
                        _runner.Despawn(obj);
                    }

                    _orphanDespawns.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Applies the chosen team to the local player's networked avatar.
        /// </summary>
        public void SetLocalTeam(Team team)
        {
            // Only the first avatar flagged as local is changed; with none present the call does
            // nothing.
            var avatars = NetworkedPlayerAvatar.All;
            for (var i = 0; i < avatars.Count; i++)
            {
                var avatar = avatars[i];
                if (avatar != null && avatar.IsLocalPlayer)
                {
                    avatar.SetTeam(team);
                    break;
                }
            }
        }

        /// <summary>
        /// Host pressed the start button. Under Fusion exactly one
        /// <see cref="NetworkMatchController"/> exists for the whole session (spawned by the
        /// runner's master client), so the host simply routes through it. Guests never call this.
        /// </summary>
        public void RequestStartMatch()
        {
            if (_role != NetworkRole.Host)
            {
                return;
            }

            // Instance can be null when no match prefab was assigned or it has not spawned yet, in
            // which case nothing happens.
            NetworkMatchController.Instance?.RequestStartFromHost();
        }

        /// <summary>
        /// Facing target for spawns when no arena is available.
        /// </summary>
        private static readonly Vector3 PoolCentre = new Vector3(0f, 0.6f, 16.2f);

        /// <summary>
        /// Indexed by the same corner value as SpawnCorners, so both arrays need the same length.
        /// </summary>
        private static readonly Vector3[] SpawnOffsets =
        {
            new Vector3(3f, 0f, 3f),
            new Vector3(-3f, 0f, 3f),
            new Vector3(3f, 0f, -3f),
            new Vector3(-3f, 0f, -3f),
        };

        /// <summary>
        /// One spawn corner per player ref with light jitter so two peers sharing a corner never
        /// overlap. On an arena map the offsets are placed around the arena's own spawn point;
        /// otherwise the fixed pool corners are used. The avatar faces the centre.
        /// </summary>
        private static void ResolveSpawn(PlayerRef player, out Vector3 pos, out Quaternion rot)
        {
            // PlayerId 1 → corner 0, 4 → corner 3, 5 → corner 0; Abs maps PlayerId 0 to corner 1
            // instead of a negative index.
            var corner = Mathf.Abs(player.PlayerId - 1) % SpawnCorners.Length;

            // With no active arena, the selected one is applied first; if that also yields null,
            // the fixed pool corners are used.
            var arena = ArenaRoot.Active;
            if (arena == null)
            {
                arena = ArenaRoot.Apply(ArenaRoot.SelectedId);
            }

            Vector3 spawn;
            Vector3 centre;
            if (arena != null)
            {
                var anchor = arena.WorldSpawnPoint;
                spawn = anchor + SpawnOffsets[corner];
                // The spawn height is set to 0.5 above the arena anchor, whatever the offset's y.
                spawn.y = anchor.y + 0.5f;

                centre = arena.transform.position;
                centre.y = spawn.y;
            }
            else
            {
                spawn = SpawnCorners[corner];
                centre = PoolCentre;
            }

            // Up to ±1.2 units of jitter on x and z separate peers that land on the same corner.
            spawn.x += UnityEngine.Random.Range(-1.2f, 1.2f);
            spawn.z += UnityEngine.Random.Range(-1.2f, 1.2f);
            pos = spawn;

            // Facing is flattened to the horizontal plane; when the spawn sits almost on the
            // centre, identity avoids a zero LookRotation.
            var forward = centre - pos;
            forward.y = 0f;
            rot = forward.sqrMagnitude > 0.001f ? Quaternion.LookRotation(forward) : Quaternion.identity;
        }

        public void OnConnectedToServer(NetworkRunner runner)
        {
            Debug.Log("[Net] Connected to server.");
        }

        public void OnDisconnectedFromServer(NetworkRunner runner, NetDisconnectReason reason)
        {
            Debug.LogError($"[Net] Disconnected from server: {reason}.");
            // A drop caused by LeaveAsync is expected and must not trigger a reconnect.
            if (_intentionalLeave)
            {
                return;
            }

            StartReconnect();
        }

        public void OnConnectFailed(NetworkRunner runner, NetAddress remoteAddress, NetConnectFailedReason reason)
        {
            Debug.LogError($"[Net] Connect failed to {remoteAddress}: {reason}.");
            // No reconnect is attempted here; the state goes straight to Failed.
            Fail($"Connect failed: {reason}.");
        }

        public void OnConnectRequest(NetworkRunner runner, NetworkRunnerCallbackArgs.ConnectRequest request, byte[] token)
        {
            // Shared Mode clients connect themselves; no host approval step.
        }

        public void OnInput(NetworkRunner runner, NetworkInput input)
        {
            // No per-tick input data is polled here.
        }

        public void OnInputMissing(NetworkRunner runner, PlayerRef player, NetworkInput input)
        {
        }

        /// <summary>
        /// Clears spawn tracking for the dead runner; the next StartAsync resets the remaining
        /// flags.
        /// </summary>
        public void OnShutdown(NetworkRunner runner, ShutdownReason shutdownReason)
        {
            _localAvatarSpawned = false;
            _matchSpawned = false;
            _orphanDespawns.Clear();

            // A reconnect starts only when the session was live; a shutdown raised by the
            // reconnect loop itself keeps the Reconnecting state.
            if (!_intentionalLeave && !_reconnecting && (_state == NetworkSessionState.InGame ||
                                                         _state == NetworkSessionState.Lobby))
            {
                // Connection died while we were in play — reconnect instead of dropping to menu.
                StartReconnect();
            }
            else if (!_reconnecting)
            {
                SetState(NetworkSessionState.Offline);
            }
        }

        public void OnUserSimulationMessage(NetworkRunner runner, SimulationMessagePtr message)
        {
        }

        public void OnSessionListUpdated(NetworkRunner runner, List<SessionInfo> sessionList)
        {
        }

        public void OnCustomAuthenticationResponse(NetworkRunner runner, Dictionary<string, object> data)
        {
        }

        public void OnHostMigration(NetworkRunner runner, HostMigrationToken hostMigrationToken)
        {
        }

        public void OnReliableDataReceived(NetworkRunner runner, PlayerRef player, ReliableKey key, ArraySegment<byte> data)
        {
        }

        public void OnReliableDataProgress(NetworkRunner runner, PlayerRef player, ReliableKey key, float progress)
        {
        }

        public void OnObjectExitAOI(NetworkRunner runner, NetworkObject obj, PlayerRef player)
        {
        }

        public void OnObjectEnterAOI(NetworkRunner runner, NetworkObject obj, PlayerRef player)
        {
        }

        public void OnSceneLoadStart(NetworkRunner runner)
        {
        }

        public void OnSceneLoadDone(NetworkRunner runner)
        {
        }

        // ---- Drop / mobile resilience ------------------------------------------------

        /// <summary>On mobile, backgrounding lets the OS drop the connection. Attempt to
        /// reconnect when the app returns to the foreground while a session was active.</summary>
        private void OnApplicationPause(bool paused)
        {
            // Acts only on resume, and not after a deliberate leave or while a reconnect is
            // already running.
            if (paused || _intentionalLeave || _reconnecting)
            {
                return;
            }

            if (_state != NetworkSessionState.InGame && _state != NetworkSessionState.Lobby)
            {
                return;
            }

            if (!_code.IsValid)
            {
                return;
            }

            // Still connected → nothing to do. Otherwise reconnect.
            if (_runner == null || _runner.IsShutdown)
            {
                StartReconnect();
            }
        }

        private async void StartReconnect()
        {
            // Needs a valid code to rejoin, and only one loop may run at a time.
            if (_reconnecting || _intentionalLeave || !_code.IsValid)
            {
                return;
            }

            _reconnecting = true;
            SetState(NetworkSessionState.Reconnecting);
            GameHUD.NotifyConnectionStatus("Bağlantı koptu — yeniden bağlanılıyor…");

            try
            {
                for (var attempt = 1; attempt <= ReconnectAttempts; attempt++)
                {
                    // Each attempt first tears down the previous runner, so StartAsync builds a
                    // fresh one.
                    if (_runner != null)
                    {
                        try
                        {
                            await _runner.Shutdown();
                        }
                        catch
                        {
                            // The old runner may already be gone; the rebuild below is what matters.
                        }

                        if (_runner != null)
                        {
                            Destroy(_runner);
                        }

                        _runner = null;
                    }

                    await Task.Delay((int)(ReconnectDelaySeconds * 1000 * attempt));
                    // Unity's null test detects that this component was destroyed during the
                    // delay; a LeaveAsync during the wait also stops the loop.
                    if (this == null || _intentionalLeave)
                    {
                        return;
                    }

                    Debug.Log($"[Net] Reconnect attempt {attempt}/{ReconnectAttempts} to session '{_code.Value}'.");
                    // A failed StartAsync raises ErrorRaised and sets Failed before the next
                    // attempt; success sets Lobby or InGame, and the reset flags let the avatar
                    // respawn.
                    var ok = await StartAsync(_code, CancellationToken.None);
                    if (this == null)
                    {
                        return;
                    }

                    if (ok)
                    {
                        Debug.Log("[Net] Reconnected.");
                        GameHUD.NotifyConnectionStatus(null);
                        return;
                    }
                }

                // Reached only after every attempt failed.
                GameHUD.NotifyConnectionStatus("Bağlantı kurulamadı — menüden tekrar katılabilirsin.");
                Fail("Reconnect failed.");
            }
            finally
            {
                // Runs on every exit path, including the early returns, so a later drop can
                // reconnect again.
                _reconnecting = false;
            }
        }

        private void Fail(string reason)
        {
            // Listeners receive the error message before the state moves to Failed.
            ErrorRaised?.Invoke(reason);
            SetState(NetworkSessionState.Failed);
        }

        private void SetState(NetworkSessionState next)
        {
            // Repeated states are filtered out, so StateChanged reports only real transitions.
            if (_state == next)
            {
                return;
            }

            _state = next;
            StateChanged?.Invoke(next);
        }

        private void RaisePlayerCount()
        {
            // Raised even when the count is unchanged; subscribers get the current value each
            // time.
            PlayerCountChanged?.Invoke(PlayerCount);
        }
    }
}
