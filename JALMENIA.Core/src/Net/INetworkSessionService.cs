using System;
using System.Threading;
using System.Threading.Tasks;
using JALMENIA.Core.Match;

namespace JALMENIA.Core.Net {
    public enum NetworkSessionState {
        Offline,
        Connecting,
        Lobby,
        InGame,
        Reconnecting,
        Disconnected,
        Failed,
    }

    public enum NetworkRole {
        None,
        Host,
        Client,
    }

    /// <summary>
    /// Central coop session owner. The implementation lives in the SA.Net layer,
    /// so the networking framework stays separate from SA.Core.
    /// </summary>
    public interface INetworkSessionService {
        NetworkSessionState State { get; }
        NetworkRole Role { get; }
        PartyCode CurrentCode { get; }
        int PlayerCount { get; }

        event Action<NetworkSessionState> StateChanged;
        event Action<int> PlayerCountChanged;
        event Action<string> ErrorRaised;

        /// <summary>
        /// Returns the new party code; cancellation leaves the session state to the implementation.
        /// </summary>
        Task<PartyCode> HostAsync(CancellationToken ct = default);
        /// <summary>
        /// false means the join was refused or the code was not found.
        /// </summary>
        Task<bool> JoinAsync(PartyCode code, CancellationToken ct = default);
        Task LeaveAsync();

        void SetLocalTeam(Team team);
        void RequestStartMatch();
    }
}
