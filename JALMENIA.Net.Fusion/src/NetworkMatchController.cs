/*
 * Runs a team round-based match over Fusion networking, where only the state-authority instance
 * advances the phase machine each network tick from avatar team and out-status counts, and writes
 * the results into replicated properties. Every peer, authority or not, turns those properties
 * into a throttled snapshot for the local match service during Render, and swaps the arena when
 * the replicated arena id changes. Restart and start requests from any peer travel by RPC to the
 * authority. Spawned must run before ticks and renders, because it finds the match service and
 * seeds the replicated state.
 */
using System;
using System.Collections.Generic;
using Fusion;
using JALMENIA.Core.Match;
using JALMENIA.Presentation.Level;
using UnityEngine;
using VContainer;
using VContainer.Unity;

namespace JALMENIA.Net.Fusion
{
    /// <summary>
    /// NetworkMatchController: Authority-Driven Gamemode.
    /// Lobide her iki takımda oyuncu varken (en az 2 oyuncu) 60 sn sonra ya da
    /// host istediğinde countdown başlar. Countdown bitince round aktif olur.
    /// Bir takımda ayakta oyuncu kalmayınca round biter, kazanan takım round puanı alır.
    /// Set süresi (ve uzatma) bitince en çok round kazanan takım seti alır.
    /// </summary>
    [RequireComponent(typeof(NetworkObject))]
    public sealed class NetworkMatchController : NetworkBehaviour
    {
        /// <summary>
        /// Seconds the pre-round countdown lasts before the round turns active.
        /// </summary>
        private const float CountdownSeconds  = 10f;
        /// <summary>
        /// Seconds the round result stays on screen before the next countdown, lobby or set end.
        /// </summary>
        private const float RoundOverHoldSeconds = 4f;
        /// <summary>
        /// A round cannot end during its first second of activity, so avatars have time to be reset
        /// before an empty team counts as eliminated.
        /// </summary>
        private const float RoundStartGrace   = 1f;
        private const float LobbyAutoStartSeconds = 60f;
        private const int   MinPlayersToStart = 2;
        /// <summary>
        /// Once set time reaches zero, a running round may continue up to this many seconds before
        /// the set is forced to end.
        /// </summary>
        private const float MaxOvertimeSeconds = 30f;

        /// <summary>
        /// Set in Spawned and cleared in Despawned only if it still points at this instance, so a
        /// newer controller is never cleared by an older one.
        /// </summary>
        public static NetworkMatchController Instance { get; private set; }

        [Networked] public int SetSeconds { get; set; }
        [Networked] public float SetRemaining { get; set; }
        [Networked] public int PhaseRaw { get; set; }
        [Networked] public int RoundIndex { get; set; }
        [Networked] public int SetIndex { get; set; }
        [Networked] public float RoundElapsed { get; set; }
        [Networked] public float CountdownRemaining { get; set; }
        [Networked] public float RoundOverRemaining { get; set; }
        [Networked] public NetworkString<_16> WinnerNick { get; set; }
        [Networked] public NetworkString<_16> SetWinnerNick { get; set; }
        [Networked] public int RedWins { get; set; }
        [Networked] public int BlueWins { get; set; }
        [Networked] public int WinnerTeamRaw { get; set; }
        [Networked] public float LobbyAutoStart { get; set; }
        [Networked] public NetworkBool StartRequested { get; set; }
        [Networked] public int ArenaIdRaw { get; set; }

        /// <summary>
        /// Seconds spent in overtime, kept only on the authority and not replicated; reset whenever
        /// a round goes active or set time is still left.
        /// </summary>
        private float _overtime;
        /// <summary>
        /// Starts at -1 so the first ApplyArenaIfChanged call always applies the arena, even when
        /// the replicated id is zero.
        /// </summary>
        private int _appliedArenaRaw = -1;

        /// <summary>
        /// Null when no LifetimeScope or registration is found; every use checks for that.
        /// </summary>
        private IMatchService _match;

        private readonly List<MatchStanding> _standings = new List<MatchStanding>();
        /// <summary>
        /// Hash of the last snapshot pushed to the match service, so Render only rebuilds standings
        /// when something visible changed.
        /// </summary>
        private int _lastSnapshotSignature;

        public MatchState Phase { get { return (MatchState)PhaseRaw; } }

        /// <summary>
        /// The single time value the UI shows: countdown seconds, lobby auto-start seconds, zero
        /// while the round result is shown, and set time otherwise.
        /// </summary>
        private float DisplayTime
        {
            get
            {
                switch (Phase)
                {
                    case MatchState.Countdown: return CountdownRemaining;
                    case MatchState.RoundOver: return 0f;
                    case MatchState.Lobby: return LobbyAutoStart;
                    default: return SetRemaining;
                }
            }
        }

        /// <summary>
        /// Every peer subscribes to restart requests and marks the service as network-driven, but
        /// only the authority seeds the replicated state. Without a service the set length falls
        /// back to 1200 seconds, and any length is raised to at least 60.
        /// </summary>
        public override void Spawned()
        {
            Instance = this;
            ResolveMatch();
            if (_match != null)
            {
                _match.SetNetworkDriven(true);
                _match.RestartRequested += OnLocalRestartRequested;
            }

            if (HasStateAuthority)
            {
                int s = _match != null ? Mathf.RoundToInt(_match.SetDuration) : 1200;
                SetSeconds = Mathf.Max(60, s);
                SetRemaining = SetSeconds;
                PhaseRaw = (int)MatchState.Lobby;
                RoundIndex = 0;
                SetIndex = 1;
                RoundElapsed = 0f;
                WinnerNick = default;
                SetWinnerNick = default;
                RedWins = 0;
                BlueWins = 0;
                WinnerTeamRaw = (int)Team.None;
                LobbyAutoStart = LobbyAutoStartSeconds;
                StartRequested = false;
                ArenaIdRaw = (int)ArenaRoot.SelectedId;
            }

            ApplyArenaIfChanged();
        }

        /// <summary>
        /// Unhooks the event and hands control back to the service, so a despawned controller is
        /// not left receiving restart requests.
        /// </summary>
        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            if (_match != null)
            {
                _match.RestartRequested -= OnLocalRestartRequested;
                _match.SetNetworkDriven(false);
            }

            if (Instance == this) Instance = null;
        }

        /// <summary>
        /// On peers without authority, the shared-mode master client claims the object when nobody
        /// holds it, so the match keeps ticking after the authority leaves. On the authority,
        /// avatars are tallied first; for example Red with 2 players, 1 of them out, and Blue with
        /// 1 player gives playerCount 3, redDry 1, blueDry 1 and enoughPlayers true.
        /// </summary>
        public override void FixedUpdateNetwork()
        {
            if (!HasStateAuthority)
            {
                if (Runner.IsSharedModeMasterClient && Object.StateAuthority == PlayerRef.None)
                    Object.RequestStateAuthority();
                return;
            }

            float dt = Runner.DeltaTime;

            int playerCount = 0;
            int redDry = 0, blueDry = 0;
            bool anyPlayerHasRed  = false;
            bool anyPlayerHasBlue = false;

            var avatars = NetworkedPlayerAvatar.All;
            for (int i = 0; i < avatars.Count; i++)
            {
                NetworkedPlayerAvatar av = avatars[i];
                // Avatars without a state authority are skipped, so they count neither as players
                // nor toward either team.
                if (av == null || av.Object == null || av.Object.StateAuthority == PlayerRef.None)
                    continue;

                playerCount++;

                if (av.Team == Team.Red)
                {
                    anyPlayerHasRed = true;
                    // The dry counters hold players still standing; a team whose counter is zero
                    // is treated as eliminated.
                    if (!av.IsOut) redDry++;
                }
                else if (av.Team == Team.Blue)
                {
                    anyPlayerHasBlue = true;
                    if (!av.IsOut) blueDry++;
                }
            }

            bool enoughPlayers = anyPlayerHasRed && anyPlayerHasBlue && playerCount >= MinPlayersToStart;

            switch (Phase)
            {
                case MatchState.Lobby:
                {
                    if (enoughPlayers)
                    {
                        // The auto-start timer only runs while both teams are staffed; dropping
                        // below that resets it and clears any pending host start request.
                        LobbyAutoStart = Mathf.Max(0, LobbyAutoStart - dt);
                        if (StartRequested || LobbyAutoStart <= 0f)
                        {
                            EnterCountdown();
                        }
                    }
                    else
                    {
                        LobbyAutoStart = LobbyAutoStartSeconds;
                        StartRequested = false;
                    }
                    break;
                }

                case MatchState.Countdown:
                {
                    // Losing a team mid-countdown drops straight back to the lobby with a fresh
                    // auto-start timer; RoundIndex is not rolled back.
                    if (!enoughPlayers)
                    {
                        PhaseRaw = (int)MatchState.Lobby;
                        LobbyAutoStart = LobbyAutoStartSeconds;
                        break;
                    }
                    CountdownRemaining -= dt;
                    if (CountdownRemaining <= 0f) GoActive();
                    break;
                }

                case MatchState.Active:
                {
                    if (!enoughPlayers)
                    {
                        PhaseRaw = (int)MatchState.Lobby;
                        LobbyAutoStart = LobbyAutoStartSeconds;
                        break;
                    }
                    // Set time is clamped at zero. Overtime only accumulates after that, and
                    // reaching 30 seconds ends the set even if the round is still undecided.
                    SetRemaining = Mathf.Max(0, SetRemaining - dt);
                    RoundElapsed += dt;
                    if (SetRemaining <= 0f)
                    {
                        _overtime += dt;
                        if (_overtime >= MaxOvertimeSeconds)
                        {
                            GoSetOver();
                            break;
                        }
                    }
                    else
                    {
                        _overtime = 0f;
                    }

                    // If one team is eliminated during overtime, EndRoundAuthoritative sees no set
                    // time left and ends the set instead of holding RoundOver.
                    if (RoundElapsed > RoundStartGrace && (redDry == 0 || blueDry == 0))
                    {
                        EndRoundAuthoritative(redDry, blueDry);
                    }
                    break;
                }

                case MatchState.RoundOver:
                {
                    // Set time keeps draining while the result is shown, so a set can expire
                    // during the hold and end the set once the hold finishes.
                    SetRemaining = Mathf.Max(0, SetRemaining - dt);
                    RoundOverRemaining -= dt;
                    if (RoundOverRemaining <= 0f)
                    {
                        if (SetRemaining <= 0f)
                        {
                            GoSetOver();
                        }
                        else if (enoughPlayers)
                        {
                            EnterCountdown();
                        }
                        else
                        {
                            PhaseRaw = (int)MatchState.Lobby;
                            LobbyAutoStart = LobbyAutoStartSeconds;
                        }
                    }
                    break;
                }

                case MatchState.SetOver:
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Runs on every peer each frame, so arena swaps and UI snapshots follow replicated state
        /// on clients as well as on the authority.
        /// </summary>
        public override void Render()
        {
            ApplyArenaIfChanged();
            if (_match == null) return;

            int sig = SnapshotSignature();
            if (sig == _lastSnapshotSignature) return;
            _lastSnapshotSignature = sig;

            BuildStandings();
            // During SetOver the label shows the set winner; in other phases it shows the last
            // round winner, which is empty outside RoundOver.
            string topLabel = Phase == MatchState.SetOver
                ? SetWinnerNick.ToString()
                : WinnerNick.ToString();

            _match.ApplyNetworkSnapshot(
                Phase,
                DisplayTime,
                topLabel,
                _standings,
                (Team)WinnerTeamRaw,
                RedWins,
                BlueWins);
        }

        /// <summary>
        /// Folds the visible fields and each avatar's id, score, out flag and team into one int
        /// with a multiply-by-31 hash. DisplayTime is rounded up, so a countdown from 9.98 to 9.02
        /// keeps the value 10 and triggers no push until it reaches 9.
        /// </summary>
        private int SnapshotSignature()
        {
            int h = PhaseRaw;
            h = h * 31 + Mathf.CeilToInt(DisplayTime);
            h = h * 31 + RedWins;
            h = h * 31 + BlueWins;
            h = h * 31 + WinnerTeamRaw;
            h = h * 31 + RoundIndex;
            h = h * 31 + SetIndex;
            var avatars = NetworkedPlayerAvatar.All;
            for (int i = 0; i < avatars.Count; i++)
            {
                var av = avatars[i];
                if (av == null) continue;
                h = h * 31 + av.PlayerId;
                h = h * 31 + av.Score;
                h = h * 31 + (av.IsOut ? 1 : 0);
                h = h * 31 + (int)av.Team;
            }
            return h;
        }

        #region Action RPCs

        /// <summary>
        /// A restart asked for through the local match service is forwarded to the authority rather
        /// than applied locally.
        /// </summary>
        private void OnLocalRestartRequested()
        {
            RPC_RequestRestart();
        }

        /// <summary>
        /// Both RPCs accept callers from any peer, including the authority itself, and run only on
        /// the authority.
        /// </summary>
        [Rpc(RpcSources.StateAuthority | RpcSources.All, RpcTargets.StateAuthority)]
        private void RPC_RequestRestart()
        {
            // Resets the set whatever the current phase is.
            StartSetAuthoritative();
        }

        public void RequestStartFromHost()
        {
            RPC_RequestStart();
        }

        [Rpc(RpcSources.StateAuthority | RpcSources.All, RpcTargets.StateAuthority)]
        private void RPC_RequestStart()
        {
            // A start request outside the lobby is ignored; inside the lobby it only takes effect
            // on the next tick if enough players are present.
            if (Phase == MatchState.Lobby)
                StartRequested = true;
        }

        #endregion

        #region State transitions

        /// <summary>
        /// RoundIndex increases here, so it counts countdowns entered, including ones later
        /// cancelled back to the lobby.
        /// </summary>
        private void EnterCountdown()
        {
            if (!HasStateAuthority) return;
            RoundIndex += 1;
            PhaseRaw = (int)MatchState.Countdown;
            CountdownRemaining = CountdownSeconds;
            RoundOverRemaining = 0f;
            WinnerNick = default;
            WinnerTeamRaw = (int)Team.None;
            StartRequested = false;
        }

        private void GoActive()
        {
            if (!HasStateAuthority) return;
            PhaseRaw = (int)MatchState.Active;
            RoundElapsed = 0f;
            _overtime = 0f;
            WinnerNick = default;
            WinnerTeamRaw = (int)Team.None;
        }

        /// <summary>
        /// Begins a new set in the lobby: it re-reads the set length from the service when present,
        /// keeps the current value otherwise, raises the set index and clears round wins, winners
        /// and timers.
        /// </summary>
        private void StartSetAuthoritative()
        {
            if (!HasStateAuthority) return;

            int s = _match != null ? Mathf.RoundToInt(_match.SetDuration) : SetSeconds;
            SetSeconds = Mathf.Max(60, s);
            SetRemaining = SetSeconds;
            SetIndex += 1;
            RoundIndex = 0;
            PhaseRaw = (int)MatchState.Lobby;
            RoundElapsed = 0f;
            _overtime = 0f;
            CountdownRemaining = 0f;
            RoundOverRemaining = 0f;
            WinnerNick = default;
            SetWinnerNick = default;
            RedWins = 0;
            BlueWins = 0;
            WinnerTeamRaw = (int)Team.None;
            LobbyAutoStart = LobbyAutoStartSeconds;
            StartRequested = false;
        }

        /// <summary>
        /// The round winner is the only team with standing players; if both counts are zero the
        /// round is a draw, so Team.None is stored and no team scores. For example redDry 2 and
        /// blueDry 0 gives Red one more round win.
        /// </summary>
        private void EndRoundAuthoritative(int redDry, int blueDry)
        {
            Team winner = Team.None;
            if (redDry > 0 && blueDry == 0) winner = Team.Red;
            else if (blueDry > 0 && redDry == 0) winner = Team.Blue;

            if (winner == Team.Red) RedWins += 1;
            else if (winner == Team.Blue) BlueWins += 1;

            WinnerTeamRaw = (int)winner;
            WinnerNick = (NetworkString<_16>)TeamInfo.DisplayName(winner);

            if (SetRemaining <= 0f)
            {
                GoSetOver();
                return;
            }

            PhaseRaw = (int)MatchState.RoundOver;
            RoundOverRemaining = RoundOverHoldSeconds;
        }

        /// <summary>
        /// Overwrites WinnerTeamRaw with the set winner, so during SetOver the team shown is the
        /// set result and not the last round's.
        /// </summary>
        private void GoSetOver()
        {
            PhaseRaw = (int)MatchState.SetOver;
            WinnerTeamRaw = (int)PickSetWinnerTeam();
            SetWinnerNick = (NetworkString<_16>)TeamInfo.DisplayName((Team)WinnerTeamRaw);
        }

        /// <summary>
        /// More round wins decides the set. On a tie it falls back to the summed individual scores;
        /// for example 3 to 3 in rounds with Red scores 5 and 2 and Blue scores 4 and 4 gives 7
        /// against 8, so Blue wins. Equal totals return Team.None.
        /// </summary>
        private Team PickSetWinnerTeam()
        {
            if (RedWins > BlueWins) return Team.Red;
            if (BlueWins > RedWins) return Team.Blue;

            int redScore = 0, blueScore = 0;
            var avatars = NetworkedPlayerAvatar.All;
            for (int i = 0; i < avatars.Count; i++)
            {
                var av = avatars[i];
                if (av == null) continue;
                if (av.Team == Team.Red) redScore += av.Score;
                else if (av.Team == Team.Blue) blueScore += av.Score;
            }

            if (redScore > blueScore) return Team.Red;
            if (blueScore > redScore) return Team.Blue;
            return Team.None;
        }

        /// <summary>
        /// Every non-null avatar gets a row carrying its team's round-win count as set points, and
        /// players without a team get 0. Rows sort by team enum value, then by score from highest
        /// to lowest.
        /// </summary>
        private void BuildStandings()
        {
            _standings.Clear();
            var avatars = NetworkedPlayerAvatar.All;
            for (int i = 0; i < avatars.Count; i++)
            {
                var av = avatars[i];
                if (av == null) continue;
                int setPts = av.Team == Team.Red ? RedWins
                           : av.Team == Team.Blue ? BlueWins
                           : 0;
                _standings.Add(new MatchStanding(av.PlayerId, av.Nick, av.Score, setPts, av.IsOut, av.Team));
            }
            _standings.Sort((a, b) =>
            {
                int c = ((int)a.Team).CompareTo((int)b.Team);
                return c != 0 ? c : b.Score.CompareTo(a.Score);
            });
        }

        /// <summary>
        /// The id is recorded before applying, so if ArenaRoot.Apply returns null the same id is
        /// not retried and avatars are not reseated.
        /// </summary>
        private void ApplyArenaIfChanged()
        {
            if (_appliedArenaRaw == ArenaIdRaw) return;
            _appliedArenaRaw = ArenaIdRaw;
            var arena = ArenaRoot.Apply((ArenaId)ArenaIdRaw);
            if (arena == null) return;
            var avatars = NetworkedPlayerAvatar.All;
            for (int i = 0; i < avatars.Count; i++)
                avatars[i]?.ReseatForArenaChange();
        }

        /// <summary>
        /// Uses the first LifetimeScope found in the scene; any resolve failure leaves the service
        /// null instead of throwing out of Spawned.
        /// </summary>
        private void ResolveMatch()
        {
            if (_match != null) return;
            var scope = UnityEngine.Object.FindFirstObjectByType<LifetimeScope>();
            if (scope == null) return;
            try { _match = scope.Container.Resolve<IMatchService>(); }
            catch { _match = null; }
        }

        #endregion
    }
}
