using System;
using System.Collections.Generic;

namespace JALMENIA.Core.Match {
    public enum MatchState {
        Idle,       // waiting for the first player
        Active,     // countdown running
        RoundOver,  // one round ended (win / knockout / time)
        /// <summary>
        /// Lobby and Countdown sit after RoundOver with their own values, so state order does not
        /// follow play order.
        /// </summary>
        Lobby,      // network: waiting for the room's required seats, showing the party code
        Countdown,  // network only: all required seats have arrived, 3-2-1-START
        SetOver,    // a full red-vs-blue set ended, standings/podium showing
    }

    /// <summary>
    /// Round state for one match (oyun-tasarim.md §17 / §17.2). Deliberately
    /// thin: level controllers register players, report a soak,
    /// query the winner — scoring/elimination details layer on later.
    /// </summary>
    public interface IMatchService {
        MatchState State { get; }
        /// <summary>
        /// Frozen outside Active, so round timers read the remaining time as paused.
        /// </summary>
        float TimeRemaining { get; } // seconds, counts down only while Active
        float SetDuration { get; set; }

        int PlayerCount { get; }
        /// <summary>
        /// Winner fields hold stale or empty data until a round or set has ended.
        /// </summary>
        string WinnerName { get; } // valid once MatchState is RoundOver/SetOver
        Team WinningTeam { get; } // valid once MatchState is RoundOver/SetOver
        int GetTeamRoundWins(Team team);
        IReadOnlyList<MatchStanding> Standings { get; }

        /// <summary>
        /// The id stays valid until Unregister and is the key for ReportSoaked, AddScore and
        /// GetScore.
        /// </summary>
        int Register(string name, Team team); // returns stable id
        void Unregister(int id);
        void StartRound();
        void ReportSoaked(int id);
        void AddScore(int id, int points);
        int GetScore(int id);

        event Action<MatchState> OnStateChanged;
        event Action<float> OnTimeChanged;
        event Action OnScoreChanged;
        event Action<string> OnRoundOver; // winnerName

        // SA.Net state (Fusion presentation)
        void SetNetworkDriven(bool networked);
        void ApplyNetworkSnapshot(MatchState state, float timeRemaining, string winnerName, IReadOnlyList<MatchStanding> standings, Team winningTeam, int redRoundWins, int blueRoundWins);
        event Action RestartRequested;
    }

    /// <summary>The per-player state SA.Match's MatchManager reads/writes.</summary>
    public interface INetMatchAgent {
        bool IsLocalPlayer { get; }
        bool IsOut { get; }
        int Score { get; }
        int RoundWins { get; }
        string Nick { get; }
        int PlayerId { get; }
        Team Team { get; }
        void MarkOut();
        void AddScore(int points);
        void AddRoundWin();
    }
}
