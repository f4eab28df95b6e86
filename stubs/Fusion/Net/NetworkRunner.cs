// Stand-in for the Fusion runtime's NetworkRunner: a local, in-process runner. StartGame in Shared mode joins a
// session by name held in this process (the first runner there is the master client; players get ids 1, 2, ...
// in join order). The runner spawns and despawns network objects, ticks FixedUpdateNetwork at its tick rate and
// Render every frame from its own Update, and raises the callbacks of its listeners; Disconnect drops its connection.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Fusion.Sockets;
using UnityEngine;

namespace Fusion
{
    public delegate void OnBeforeSpawned(NetworkRunner runner, NetworkObject obj);

    public partial class NetworkRunner : MonoBehaviour
    {
        private const int TickRate = 60;

        private sealed class Session
        {
            public readonly string Name;
            public readonly int MaxPlayers;
            public readonly SessionInfo Info = new SessionInfo();
            public readonly List<NetworkRunner> Runners = new List<NetworkRunner>();
            public int NextPlayerId = 1;
            public Session(string name, int maxPlayers) { Name = name; MaxPlayers = maxPlayers; }
        }

        private static readonly Dictionary<string, Session> s_Sessions = new Dictionary<string, Session>();

        private readonly List<INetworkRunnerCallbacks> _callbacks = new List<INetworkRunnerCallbacks>();
        private readonly List<NetworkObject> _objects = new List<NetworkObject>();
        private Session _session;
        private float _tickTime;

        static NetworkRunner()
        {
            EngineLoop.Resetting += () => s_Sessions.Clear();
        }

        public bool IsRunning { get; private set; }
        public bool IsShutdown { get; private set; }
        public bool ProvideInput { get; set; }
        public PlayerRef LocalPlayer { get; private set; }
        public SessionInfo SessionInfo => _session != null ? _session.Info : new SessionInfo();
        public float DeltaTime => 1f / TickRate;
        public bool IsSharedModeMasterClient => IsRunning && _session.Runners[0] == this;

        /// <summary>Adds listeners; one that is already added is not added again.</summary>
        public void AddCallbacks(params INetworkRunnerCallbacks[] callbacks)
        {
            foreach (var cb in callbacks)
                if (cb != null && !_callbacks.Contains(cb)) _callbacks.Add(cb);
        }

        public Task<StartGameResult> StartGame(StartGameArgs args)
        {
            MainLoopContext.Install();
            string name = string.IsNullOrEmpty(args.SessionName) ? Guid.NewGuid().ToString("N") : args.SessionName;
            if (!s_Sessions.TryGetValue(name, out var session))
                s_Sessions[name] = session = new Session(name, args.PlayerCount ?? int.MaxValue);
            if (session.Runners.Count >= session.MaxPlayers)
                return Task.FromResult(new StartGameResult { ShutdownReason = ShutdownReason.GameIsFull, ErrorMessage = $"Session '{name}' is full." });

            _session = session;
            LocalPlayer = PlayerRef.FromIndex(session.NextPlayerId++);
            session.Runners.Add(this);
            session.Info.PlayerCount = session.Runners.Count;
            IsRunning = true;
            IsShutdown = false;
            _tickTime = 0f;
            Raise(cb => cb.OnConnectedToServer(this));
            Raise(cb => cb.OnPlayerJoined(this, LocalPlayer));
            return Task.FromResult(new StartGameResult { Ok = true, ShutdownReason = ShutdownReason.Ok });
        }

        /// <summary>Despawns this runner's objects, leaves the session and raises OnShutdown; the GameObject stays.</summary>
        public Task Shutdown(ShutdownReason shutdownReason = ShutdownReason.Ok)
        {
            if (!IsRunning) return Task.CompletedTask;
            foreach (var obj in _objects.ToArray()) DespawnInternal(obj, false);
            LeaveSession();
            Raise(cb => cb.OnShutdown(this, shutdownReason));
            return Task.CompletedTask;
        }

        /// <summary>Host side: the connection drops, as a lost network would. The runner leaves the session (which stays
        /// in this process, to be rejoined), raises OnDisconnectedFromServer, despawns its objects and raises OnShutdown.</summary>
        public void Disconnect()
        {
            if (!IsRunning) return;
            LeaveSession(keepSession: true);
            Raise(cb => cb.OnDisconnectedFromServer(this, NetDisconnectReason.Timeout));
            foreach (var obj in _objects.ToArray()) DespawnInternal(obj, false);
            Raise(cb => cb.OnShutdown(this, ShutdownReason.ConnectionTimeout));
        }

        private void LeaveSession(bool keepSession = false)
        {
            IsRunning = false;
            IsShutdown = true;
            _session.Runners.Remove(this);
            _session.Info.PlayerCount = _session.Runners.Count;
            if (_session.Runners.Count == 0 && !keepSession) s_Sessions.Remove(_session.Name);
        }

        /// <summary>A runner destroyed while running ends its session quietly: its objects are despawned.</summary>
        private void OnDestroy()
        {
            if (!IsRunning) return;
            foreach (var obj in _objects.ToArray()) DespawnInternal(obj, false);
            LeaveSession();
        }

        /// <summary>Instantiates the prefab with the given input authority and this peer as state authority,
        /// runs onBeforeSpawned, then Spawned on its network behaviours.</summary>
        public NetworkObject Spawn(NetworkObject prefab, Vector3? position = null, Quaternion? rotation = null,
            PlayerRef? inputAuthority = null, OnBeforeSpawned onBeforeSpawned = null)
        {
            var obj = Instantiate(prefab, position ?? Vector3.zero, rotation ?? Quaternion.identity);
            obj.Runner = this;
            obj.InputAuthority = inputAuthority ?? PlayerRef.None;
            obj.StateAuthority = LocalPlayer;
            obj.IsValid = true;
            foreach (var nb in obj.GetComponentsInChildren<NetworkBehaviour>(true))
            {
                nb.Runner = this;
                nb.Object = obj;
            }
            onBeforeSpawned?.Invoke(this, obj);
            _objects.Add(obj);
            foreach (var nb in obj.GetComponentsInChildren<NetworkBehaviour>(true))
                Call(nb, nb.Spawned);
            return obj;
        }

        /// <summary>Despawned on its network behaviours, then the object is destroyed.</summary>
        public void Despawn(NetworkObject obj)
        {
            if (obj != null && _objects.Contains(obj)) DespawnInternal(obj, true);
        }

        private void DespawnInternal(NetworkObject obj, bool hasState)
        {
            _objects.Remove(obj);
            if (obj == null) return;
            foreach (var nb in obj.GetComponentsInChildren<NetworkBehaviour>(true))
                Call(nb, () => nb.Despawned(this, hasState));
            obj.IsValid = false;
            Destroy(obj.gameObject);
        }

        /// <summary>Round-trip time in seconds: nothing travels in this process.</summary>
        public double GetPlayerRtt(PlayerRef player) => 0.0;

        private void Update()
        {
            if (!IsRunning) return;
            _tickTime += Time.unscaledDeltaTime;
            while (IsRunning && _tickTime >= DeltaTime - 1e-5f)
            {
                _tickTime -= DeltaTime;
                ForEachBehaviour(nb => nb.FixedUpdateNetwork());
            }
            if (IsRunning) ForEachBehaviour(nb => nb.Render());
        }

        private void ForEachBehaviour(Action<NetworkBehaviour> action)
        {
            foreach (var obj in _objects.ToArray())
            {
                if (obj == null || !obj.IsValid) continue;
                foreach (var nb in obj.GetComponentsInChildren<NetworkBehaviour>())
                    if (nb.isActiveAndEnabled) Call(nb, () => action(nb));
            }
        }

        private void Raise(Action<INetworkRunnerCallbacks> call)
        {
            foreach (var cb in _callbacks.ToArray())
            {
                try { call(cb); } catch (Exception e) { Debug.LogException(e); }
            }
        }

        private static void Call(NetworkBehaviour nb, Action action)
        {
            try { action(); } catch (Exception e) { Debug.LogException(e); }
        }
    }
}
