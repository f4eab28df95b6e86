using System;
using System.Threading;
using System.Threading.Tasks;
using JALMENIA.Core.Match;
using JALMENIA.Core.Net;

namespace JALMENIA.Infrastructure.Net
{
    /// <summary>
    /// The offline session used when the scene has no network root. Hosting makes a party of one
    /// on this machine and goes Connecting, then Lobby, where it waits: no one can join and no
    /// networked avatar spawns offline; joining fails, since nothing can be reached offline;
    /// leaving returns to Offline.
    /// </summary>
    public sealed class LocalLoopbackSessionService : INetworkSessionService
    {
        public NetworkSessionState State { get; private set; } = NetworkSessionState.Offline;
        public NetworkRole Role { get; private set; } = NetworkRole.None;
        public PartyCode CurrentCode { get; private set; }
        public int PlayerCount { get; private set; }

        /// <summary>The team last chosen for the local player.</summary>
        public Team LocalTeam { get; private set; } = Team.None;

        /// <summary>True once the host has asked for the match to start.</summary>
        public bool StartRequested { get; private set; }

        public event Action<NetworkSessionState> StateChanged;
        public event Action<int> PlayerCountChanged;
        public event Action<string> ErrorRaised;

        public Task<PartyCode> HostAsync(CancellationToken ct = default)
        {
            SetState(NetworkSessionState.Connecting);
            Role = NetworkRole.Host;
            CurrentCode = PartyCode.Generate();
            SetState(NetworkSessionState.Lobby);
            PlayerCount = 1;
            PlayerCountChanged?.Invoke(PlayerCount);
            return Task.FromResult(CurrentCode);
        }

        public Task<bool> JoinAsync(PartyCode code, CancellationToken ct = default)
        {
            SetState(NetworkSessionState.Connecting);
            ErrorRaised?.Invoke($"Party {code.Value} cannot be reached: online play is not available offline.");
            SetState(NetworkSessionState.Failed);
            return Task.FromResult(false);
        }

        public Task LeaveAsync()
        {
            Role = NetworkRole.None;
            CurrentCode = default;
            StartRequested = false;
            PlayerCount = 0;
            SetState(NetworkSessionState.Offline);
            PlayerCountChanged?.Invoke(PlayerCount);
            return Task.CompletedTask;
        }

        public void SetLocalTeam(Team team)
        {
            LocalTeam = team;
        }

        /// <summary>Only the host may start the match, as in the networked session.</summary>
        public void RequestStartMatch()
        {
            if (Role == NetworkRole.Host)
            {
                StartRequested = true;
            }
        }

        private void SetState(NetworkSessionState next)
        {
            // Repeated states raise no event, so listeners only hear real transitions.
            if (State == next)
            {
                return;
            }
            State = next;
            StateChanged?.Invoke(next);
        }
    }
}
