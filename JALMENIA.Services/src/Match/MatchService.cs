/*
 * Runs the offline state machine Idle, Lobby, Countdown, Active, RoundOver and SetOver from Tick.
 * One timer is shared by the lobby, the countdown and the round-over hold; a separate set clock
 * starts at the first countdown and keeps running across rounds. Players live in a
 * SortedDictionary, which answers scores, soak-outs and standings. When networked, Tick does
 * nothing and ApplyNetworkSnapshot overwrites standings, winner, round wins and time, raising the
 * same events, so views listen to one interface in both modes.
 */
using System;
using System.Collections.Generic;
using JALMENIA.Core.Match;
using JALMENIA.Core.Time;
using VContainer.Unity;

namespace JALMENIA.Services.Match {
    /// <summary>
    /// Red-vs-blue rounds, ticked every frame on the game clock.
    /// Offline: Idle until both teams have a player, then Lobby (auto-start), Countdown, and the
    /// Active round; the round is over when a team has nobody dry left, and the set is over when
    /// the set clock (SetDuration, with a short overtime) runs out. StartRound starts early from
    /// the lobby, goes on from a round over, and begins a new set once the set is over.
    /// Networked (SetNetworkDriven): the own rules stop and the snapshots the network applies are
    /// reported; StartRound asks the network for a restart.
    /// </summary>
    public sealed class MatchService : IMatchService, ITickable {
        public const float LobbyAutoStartSeconds = 5f;
        public const float CountdownSeconds = 3f;
        public const float RoundStartGrace = 1f;
        public const float RoundOverHoldSeconds = 4f;
        public const float MaxOvertimeSeconds = 30f;

        private sealed class Player {
            public string Name;
            public Team Team;
            public int Score;
            public bool IsOut;
        }

        private readonly IGameClock _clock;
        private readonly SortedDictionary<int, Player> _players = new SortedDictionary<int, Player>();
        /// <summary>
        /// Offline this is a cache rebuilt from _players; networked it holds the last snapshot's
        /// standings.
        /// </summary>
        private readonly List<MatchStanding> _standings = new List<MatchStanding>();
        /// <summary>
        /// Only grows, so an id freed by Unregister is never handed out again.
        /// </summary>
        private int _nextId;
        private bool _networked;

        private MatchState _state = MatchState.Idle;
        private float _phaseTimer;      // lobby auto-start, countdown, or round-over hold
        private float _setRemaining;
        private float _overtime;
        private float _roundElapsed;
        private bool _setStarted;
        private int _redWins, _blueWins;
        /// <summary>
        /// Time from the last snapshot, read by TimeRemaining only while networked.
        /// </summary>
        private float _netTime;

        public MatchService(IGameClock clock) {
            _clock = clock;
        }

        public MatchState State => _state;
        public float SetDuration { get; set; } = 600f;
        public string WinnerName { get; private set; } = string.Empty;
        public Team WinningTeam { get; private set; }
        public int PlayerCount => _networked ? _standings.Count : _players.Count;

        public float TimeRemaining {
            get {
                if (_networked) return _netTime;
                switch (_state) {
                    case MatchState.Lobby:
                    case MatchState.Countdown:
                        return _phaseTimer;
                    // Outside lobby and countdown the set clock is shown; before the first
                    // countdown of a set it reads the full SetDuration.
                    default:
                        return _setStarted ? _setRemaining : SetDuration;
                }
            }
        }

        public IReadOnlyList<MatchStanding> Standings {
            get {
                // Offline, the same list instance is cleared and refilled on every read, so a
                // caller holding it sees it change.
                if (!_networked) BuildStandings();
                return _standings;
            }
        }

        public event Action<MatchState> OnStateChanged;
        public event Action<float> OnTimeChanged;
        public event Action OnScoreChanged;
        public event Action<string> OnRoundOver;
        public event Action RestartRequested;

        public int GetTeamRoundWins(Team team) => team == Team.Red ? _redWins : team == Team.Blue ? _blueWins : 0;

        public int Register(string name, Team team) {
            int id = _nextId++;
            _players[id] = new Player { Name = name, Team = team };
            OnScoreChanged?.Invoke();
            return id;
        }

        /// <summary>Unknown ids, such as the -1 of a participant that never registered, are ignored.</summary>
        public void Unregister(int id) {
            if (_players.Remove(id)) OnScoreChanged?.Invoke();
        }

        public void ReportSoaked(int id) {
            // Soaking an already-out player raises nothing, so OnScoreChanged fires once per
            // knockout.
            if (!_players.TryGetValue(id, out var p) || p.IsOut) return;
            p.IsOut = true;
            OnScoreChanged?.Invoke();
        }

        public void AddScore(int id, int points) {
            if (!_players.TryGetValue(id, out var p)) return;
            p.Score += points;
            OnScoreChanged?.Invoke();
        }

        public int GetScore(int id) => _players.TryGetValue(id, out var p) ? p.Score : 0;

        public void StartRound() {
            // Networked, the local state is left alone and only RestartRequested is raised.
            if (_networked) {
                RestartRequested?.Invoke();
                return;
            }
            // Countdown, Active and Idle ignore the call, so an early start needs both teams
            // present and a lobby or finished round.
            switch (_state) {
                case MatchState.Lobby:
                case MatchState.RoundOver:
                    EnterCountdown();
                    break;
                case MatchState.SetOver:
                    NewSet();
                    break;
            }
        }

        public void Tick() {
            if (_networked) return;
            float dt = _clock.DeltaTime;

            // Recounted from scratch every tick: the players per team not yet out, and whether
            // each team has anyone at all.
            int redDry = 0, blueDry = 0;
            bool anyRed = false, anyBlue = false;
            foreach (var p in _players.Values) {
                if (p.Team == Team.Red) { anyRed = true; if (!p.IsOut) redDry++; }
                else if (p.Team == Team.Blue) { anyBlue = true; if (!p.IsOut) blueDry++; }
            }
            // Losing a whole team in Lobby, Countdown or Active drops straight back to Idle; the
            // set clock and round wins are kept.
            bool enough = anyRed && anyBlue && _players.Count >= 2;

            switch (_state) {
                case MatchState.Idle:
                    if (enough) {
                        _phaseTimer = LobbyAutoStartSeconds;
                        SetState(MatchState.Lobby);
                    }
                    break;
                case MatchState.Lobby:
                    if (!enough) { SetState(MatchState.Idle); break; }
                    // Clamped at zero so the reported time never goes negative; e.g. a 5 s lobby
                    // at 60 ticks per second ends after about 300 ticks.
                    _phaseTimer = Math.Max(0f, _phaseTimer - dt);
                    RaiseTime();
                    if (_phaseTimer <= 0f) EnterCountdown();
                    break;
                case MatchState.Countdown:
                    if (!enough) { SetState(MatchState.Idle); break; }
                    _phaseTimer = Math.Max(0f, _phaseTimer - dt);
                    RaiseTime();
                    if (_phaseTimer <= 0f) GoActive();
                    break;
                case MatchState.Active:
                    if (!enough) { SetState(MatchState.Idle); break; }
                    _setRemaining = Math.Max(0f, _setRemaining - dt);
                    _roundElapsed += dt;
                    RaiseTime();
                    // Once the set clock hits zero, overtime runs. The round continues until a
                    // team is wiped out, which EndRound turns into SetOver, or until 30 s of
                    // overtime force the end.
                    if (_setRemaining <= 0f) {
                        _overtime += dt;
                        if (_overtime >= MaxOvertimeSeconds) { GoSetOver(); break; }
                    }
                    // Rounds cannot end within the first RoundStartGrace seconds. After that, a
                    // team with no dry player ends the round, and both teams at zero in the same
                    // tick gives a round with no winner.
                    if (_roundElapsed > RoundStartGrace && (redDry == 0 || blueDry == 0)) EndRound(redDry, blueDry);
                    break;
                case MatchState.RoundOver:
                    // Left unclamped, since TimeRemaining shows the set clock, not this timer,
                    // during RoundOver.
                    _phaseTimer -= dt;
                    if (_phaseTimer <= 0f) {
                        if (!enough) SetState(MatchState.Idle);
                        else EnterCountdown();
                    }
                    break;
            }
        }

        public void SetNetworkDriven(bool networked) {
            _networked = networked;
            // Leaving network mode always restarts from Idle; local players and set counters are
            // kept as they were.
            if (!networked) SetState(MatchState.Idle);
        }

        public void ApplyNetworkSnapshot(MatchState state, float timeRemaining, string winnerName,
            IReadOnlyList<MatchStanding> standings, Team winningTeam, int redRoundWins, int blueRoundWins) {
            _standings.Clear();
            if (standings != null) _standings.AddRange(standings);
            WinnerName = winnerName ?? string.Empty;
            WinningTeam = winningTeam;
            _redWins = redRoundWins;
            _blueWins = blueRoundWins;
            // Exact float comparison: any change in the snapshot time raises OnTimeChanged, and an
            // unchanged value raises nothing.
            bool timeChanged = _netTime != timeRemaining;
            _netTime = timeRemaining;
            // Compared before SetState overwrites _state, so OnRoundOver fires only on the
            // snapshot that first reports SetOver.
            bool setOver = state == MatchState.SetOver && _state != MatchState.SetOver;
            SetState(state);
            if (timeChanged) OnTimeChanged?.Invoke(timeRemaining);
            OnScoreChanged?.Invoke();
            if (setOver) OnRoundOver?.Invoke(WinnerName);
        }

        private void EnterCountdown() {
            // The set clock is filled only at the first countdown of a set; later rounds reuse
            // what is left.
            if (!_setStarted) {
                _setStarted = true;
                _setRemaining = SetDuration;
            }
            _phaseTimer = CountdownSeconds;
            WinnerName = string.Empty;
            WinningTeam = Team.None;
            SetState(MatchState.Countdown);
        }

        private void GoActive() {
            // Soak flags are cleared only when play starts, so during RoundOver and the following
            // Countdown the standings still show who was out.
            foreach (var p in _players.Values) p.IsOut = false;
            _roundElapsed = 0f;
            _overtime = 0f;
            SetState(MatchState.Active);
            OnScoreChanged?.Invoke();
        }

        private void EndRound(int redDry, int blueDry) {
            Team winner = redDry > 0 && blueDry == 0 ? Team.Red : blueDry > 0 && redDry == 0 ? Team.Blue : Team.None;
            if (winner == Team.Red) _redWins++;
            else if (winner == Team.Blue) _blueWins++;
            WinningTeam = winner;
            WinnerName = TeamInfo.DisplayName(winner);
            // A round that ends after the set clock reached zero ends the set too, with no
            // round-over hold.
            if (_setRemaining <= 0f) { GoSetOver(); return; }
            _phaseTimer = RoundOverHoldSeconds;
            SetState(MatchState.RoundOver);
            OnScoreChanged?.Invoke();
        }

        /// <summary>
        /// The set goes to the team with more round wins, then to the higher team score; otherwise
        /// it is a draw (no team, empty name). OnRoundOver brings up the set's results.
        /// </summary>
        private void GoSetOver() {
            // E.g. 3 round wins each, with team scores 40 for red and 25 for blue, gives Red;
            // equal wins and equal scores give Team.None.
            Team winner = _redWins > _blueWins ? Team.Red : _blueWins > _redWins ? Team.Blue : Team.None;
            if (winner == Team.None) {
                int red = 0, blue = 0;
                foreach (var p in _players.Values) {
                    if (p.Team == Team.Red) red += p.Score;
                    else if (p.Team == Team.Blue) blue += p.Score;
                }
                winner = red > blue ? Team.Red : blue > red ? Team.Blue : Team.None;
            }
            WinningTeam = winner;
            WinnerName = TeamInfo.DisplayName(winner);
            SetState(MatchState.SetOver);
            OnScoreChanged?.Invoke();
            OnRoundOver?.Invoke(WinnerName);
        }

        private void NewSet() {
            _redWins = _blueWins = 0;
            foreach (var p in _players.Values) {
                p.Score = 0;
                p.IsOut = false;
            }
            // Clearing _setStarted lets the next EnterCountdown refill the set clock.
            _setStarted = false;
            _setRemaining = SetDuration;
            WinnerName = string.Empty;
            WinningTeam = Team.None;
            _phaseTimer = LobbyAutoStartSeconds;
            SetState(MatchState.Lobby);
            OnScoreChanged?.Invoke();
        }

        private void SetState(MatchState state) {
            // Setting the current state again raises no event, so repeated snapshots with the same
            // state raise OnStateChanged once.
            if (_state == state) return;
            _state = state;
            OnStateChanged?.Invoke(state);
        }

        private void RaiseTime() => OnTimeChanged?.Invoke(TimeRemaining);

        private void BuildStandings() {
            _standings.Clear();
            foreach (var kv in _players) {
                var p = kv.Value;
                _standings.Add(new MatchStanding(kv.Key, p.Name, p.Score, GetTeamRoundWins(p.Team), p.IsOut, p.Team));
            }
            // Orders by the team's enum value, then by score from high to low within a team.
            _standings.Sort((a, b) => {
                int c = ((int)a.Team).CompareTo((int)b.Team);
                return c != 0 ? c : b.Score.CompareTo(a.Score);
            });
        }
    }
}
