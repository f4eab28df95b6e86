// Stand-in for the Fusion runtime's session types: start arguments and results, modes, reasons,
// the session info and the callbacks a runner raises.
using System;
using System.Collections.Generic;
using Fusion.Sockets;

namespace Fusion
{
    /// <summary>
    /// Only Shared is defined here; Fusion's GameMode also has Single, Server, Host, Client and
    /// AutoHostOrClient.
    /// </summary>
    public enum GameMode { Shared }

    public enum ShutdownReason { Ok, IncompatibleConfiguration, GameIsFull, ConnectionTimeout }

    public class SessionInfo
    {
        public int PlayerCount { get; internal set; }
        public string Region { get; internal set; } = "local";
    }

    public interface INetworkSceneManager { }

    public class StartGameArgs
    {
        public GameMode GameMode;
        public string SessionName;
        public int? PlayerCount;
        public INetworkSceneManager SceneManager;
    }

    public class StartGameResult
    {
        public bool Ok { get; internal set; }
        public ShutdownReason ShutdownReason { get; internal set; }
        public string ErrorMessage { get; internal set; }
    }

    public struct NetworkInput { }
    public struct SimulationMessagePtr { }
    public struct ReliableKey { }
    public class HostMigrationToken { }

    public static class NetworkRunnerCallbackArgs
    {
        public class ConnectRequest { }
    }

    /// <summary>What a runner tells its listeners.</summary>
    public interface INetworkRunnerCallbacks
    {
        void OnPlayerJoined(NetworkRunner runner, PlayerRef player);
        void OnPlayerLeft(NetworkRunner runner, PlayerRef player);
        void OnConnectedToServer(NetworkRunner runner);
        void OnDisconnectedFromServer(NetworkRunner runner, NetDisconnectReason reason);
        void OnConnectFailed(NetworkRunner runner, NetAddress remoteAddress, NetConnectFailedReason reason);
        void OnConnectRequest(NetworkRunner runner, NetworkRunnerCallbackArgs.ConnectRequest request, byte[] token);
        void OnInput(NetworkRunner runner, NetworkInput input);
        void OnInputMissing(NetworkRunner runner, PlayerRef player, NetworkInput input);
        void OnShutdown(NetworkRunner runner, ShutdownReason shutdownReason);
        void OnUserSimulationMessage(NetworkRunner runner, SimulationMessagePtr message);
        void OnSessionListUpdated(NetworkRunner runner, List<SessionInfo> sessionList);
        void OnCustomAuthenticationResponse(NetworkRunner runner, Dictionary<string, object> data);
        void OnHostMigration(NetworkRunner runner, HostMigrationToken hostMigrationToken);
        void OnReliableDataReceived(NetworkRunner runner, PlayerRef player, ReliableKey key, ArraySegment<byte> data);
        void OnReliableDataProgress(NetworkRunner runner, PlayerRef player, ReliableKey key, float progress);
        void OnObjectExitAOI(NetworkRunner runner, NetworkObject obj, PlayerRef player);
        void OnObjectEnterAOI(NetworkRunner runner, NetworkObject obj, PlayerRef player);
        void OnSceneLoadStart(NetworkRunner runner);
        void OnSceneLoadDone(NetworkRunner runner);
    }

    [Flags]
    public enum RpcSources { StateAuthority = 1, InputAuthority = 2, All = 7 }

    [Flags]
    public enum RpcTargets { StateAuthority = 1, All = 7 }

    /// <summary>Marks a remote procedure call. Unwoven, the call runs locally: right for one peer.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RpcAttribute : Attribute
    {
        /// <summary>
        /// Both arguments are dropped; Fusion's attribute keeps them as its Sources and Targets.
        /// </summary>
        public RpcAttribute(RpcSources sources, RpcTargets targets) { }
    }
}

namespace Fusion.Sockets
{
    public enum NetDisconnectReason { Unknown, Timeout }
    public enum NetConnectFailedReason { Timeout }
}

namespace Fusion.Photon.Realtime
{
    /// <summary>The project's Photon settings (the asset under Resources, else a default); the local runner needs no real App Id.</summary>
    public class PhotonAppSettings : UnityEngine.ScriptableObject
    {
        static PhotonAppSettings s_Global;
        public static PhotonAppSettings Global
        {
            get => TryGetGlobal(out var global) ? global : new PhotonAppSettings();
            set => s_Global = value;
        }
        /// <summary>True only when the project holds the asset (or one was set).</summary>
        public static bool TryGetGlobal(out PhotonAppSettings global) { global = s_Global ??= UnityEngine.Resources.Load<PhotonAppSettings>("PhotonAppSettings"); return global != null; }
        public AppSettings AppSettings = new AppSettings();
    }

    [Serializable]
    public class AppSettings
    {
        public string AppIdFusion = "local";
        public string AppIdVoice = "";
    }
}
