/*
 * Unit tests that drive the match, boss, dialogue, quest, collectible, throwable and health
 * services through their public calls and events, with no engine running. A hand-set clock stands
 * in for real time: tests either step the match in 0.1 s ticks or jump the start-up time forward.
 * Each test checks the order of raised events as well as the final state. The last test checks
 * that unknown ids, an inactive boss and an idle dialogue leave everything unchanged.
 */
using System.Collections.Generic;
using JALMENIA.Core.Collectibles;
using JALMENIA.Core.Combat;
using JALMENIA.Core.Match;
using JALMENIA.Core.Quest;
using JALMENIA.Core.Time;
using JALMENIA.Domain.Combat;
using JALMENIA.Services.Collectibles;
using JALMENIA.Services.Combat;
using JALMENIA.Services.Dialogue;
using JALMENIA.Services.Match;
using JALMENIA.Services.Quest;
using Xunit;

namespace JALMENIA.Tests.Services
{
    public class ServicesTests
    {
        /// <summary>
        /// Hand-driven clock. Tests set DeltaTime and TimeSinceStartup directly, the fixed step
        /// stays at 0.02, and the clock is never paused.
        /// </summary>
        private sealed class FakeClock : IGameClock
        {
            public float DeltaTime { get; set; }
            public float FixedDeltaTime => 0.02f;
            public float TimeSinceStartup { get; set; }
            public bool IsPaused => false;
        }

        /// <summary>
        /// Ticks the match in 0.1 s steps until the float counter reaches the given seconds. For
        /// example, 2 s gives about 20 ticks. Float rounding can add one extra tick, so callers add
        /// a margin. TimeSinceStartup is never advanced here.
        /// </summary>
        private static void Run(MatchService match, FakeClock clock, float seconds)
        {
            clock.DeltaTime = 0.1f;
            for (float t = 0f; t < seconds; t += 0.1f) match.Tick();
        }

        [Fact]
        public void Match_runs_from_lobby_through_rounds_to_the_set_over()
        {
            var clock = new FakeClock();
            var match = new MatchService(clock) { SetDuration = 60f };
            var states = new List<MatchState>();
            string roundOver = null;
            // The events are added before any player registers, so every state change and round
            // result is captured.
            match.OnStateChanged += states.Add;
            match.OnRoundOver += w => roundOver = w;

            int red = match.Register("Ada", Team.Red);
            match.Tick();
            Assert.Equal(MatchState.Idle, match.State);          // one team only: no match yet
            int blue = match.Register("Bo", Team.Blue);
            match.Tick();
            Assert.Equal(MatchState.Lobby, match.State);
            // The extra 0.5 s of margin makes sure the countdown has finished despite rounding in
            // the tick loop. The expected list starts at Lobby because Idle never changes to
            // itself.
            Run(match, clock, MatchService.LobbyAutoStartSeconds + MatchService.CountdownSeconds + 0.5f);
            Assert.Equal(new[] { MatchState.Lobby, MatchState.Countdown, MatchState.Active }, states);

            Run(match, clock, 2f);
            match.AddScore(red, 1);
            // One point for Red plus Blue's only player soaked is expected to end the round on the
            // next tick, with Red winning it.
            match.ReportSoaked(blue);
            match.Tick();
            Assert.Equal(MatchState.RoundOver, match.State);
            Assert.Equal(Team.Red, match.WinningTeam);
            Assert.Equal(1, match.GetTeamRoundWins(Team.Red));
            // Index 1 is expected to be Bo, the second player registered.
            Assert.True(match.Standings[1].IsOut);

            match.StartRound();                                  // on to the next round
            Run(match, clock, MatchService.CountdownSeconds + 0.5f);
            Assert.Equal(MatchState.Active, match.State);
            // Starting a new round is expected to clear the soaked flag.
            Assert.False(match.Standings[1].IsOut);
            // Runs through the whole set time plus the longest overtime, so the set must end even
            // with no new score. Red's earlier round win is then expected to be reported.
            Run(match, clock, match.SetDuration + MatchService.MaxOvertimeSeconds);
            Assert.Equal(MatchState.SetOver, match.State);
            Assert.Equal("KIRMIZI", roundOver);

            // StartRound after SetOver is expected to open a fresh lobby, with round wins and
            // scores reset to zero.
            match.StartRound();                                  // a new set
            Assert.Equal(MatchState.Lobby, match.State);
            Assert.Equal(0, match.GetTeamRoundWins(Team.Red));
            Assert.Equal(0, match.GetScore(red));
        }

        [Fact]
        public void Match_in_network_mode_reports_snapshots_and_asks_for_restarts()
        {
            var match = new MatchService(new FakeClock());
            bool restart = false;
            string roundOver = null;
            match.RestartRequested += () => restart = true;
            match.OnRoundOver += w => roundOver = w;
            // In network mode the state comes only from snapshots, and local restarts become a
            // request.
            match.SetNetworkDriven(true);
            var standings = new[] { new MatchStanding(3, "Cem", 2, 1, false, Team.Blue) };
            // The trailing 1 is expected to become Blue's round wins, and "MAVİ" is expected to be
            // passed on to OnRoundOver.
            match.ApplyNetworkSnapshot(MatchState.SetOver, 0f, "MAVİ", standings, Team.Blue, 0, 1);
            Assert.Equal(MatchState.SetOver, match.State);
            Assert.Equal(1, match.PlayerCount);
            Assert.Equal(1, match.GetTeamRoundWins(Team.Blue));
            Assert.Equal("MAVİ", roundOver);
            // This is expected to raise RestartRequested rather than change the state, which stays
            // SetOver.
            match.StartRound();
            Assert.True(restart);
            Assert.Equal(MatchState.SetOver, match.State);
        }

        [Fact]
        public void Boss_fight_runs_three_phases_to_defeat()
        {
            var boss = new BossService();
            var phases = new List<BossPhase>();
            boss.OnPhaseChanged += phases.Add;
            // Phase changes start at Phase1 because Activate leaves Idle. Hitting until IsActive
            // turns false must reach Defeated.
            boss.Activate();
            while (boss.IsActive) boss.RegisterHit();
            Assert.Equal(new[] { BossPhase.Phase1, BossPhase.Phase2, BossPhase.Phase3, BossPhase.Defeated }, phases);
            Assert.Equal(BossPhase.Defeated, boss.CurrentPhase);
        }

        [Fact]
        public void Dialogue_calls_on_complete_after_its_last_line()
        {
            var dialogue = new DialogueService();
            var lines = new[] { "one", "two" };
            int done = 0;
            dialogue.Show("Sabri", lines, () => done++);
            // Changing the caller's array after Show must not affect the dialogue, so Show is
            // expected to keep its own copy.
            lines[1] = "changed";
            Assert.Equal("one", dialogue.CurrentLine);
            Assert.True(dialogue.Advance());
            Assert.Equal("two", dialogue.CurrentLine);
            // Advancing past the last line returns false, closes the dialogue and runs onComplete
            // exactly once.
            Assert.False(dialogue.Advance());
            Assert.False(dialogue.IsShowing);
            Assert.Equal(1, done);
        }

        [Fact]
        public void Quest_status_moves_forward_and_raises_only_on_change()
        {
            var quests = new QuestService();
            var seen = new List<QuestStatus>();
            quests.OnQuestStatusChanged += (_, s) => seen.Add(s);
            Assert.Equal(QuestStatus.NotStarted, quests.GetStatus("tea"));
            quests.StartQuest("tea");
            quests.CompleteQuest("tea");
            // A second Complete and a later Start must neither move the status back nor raise the
            // event again.
            quests.CompleteQuest("tea");
            quests.StartQuest("tea");
            Assert.Equal(QuestStatus.Complete, quests.GetStatus("tea"));
            Assert.Equal(new[] { QuestStatus.Active, QuestStatus.Complete }, seen);
        }

        [Fact]
        public void Collectible_id_counts_once()
        {
            var collectibles = new CollectibleService();
            int total = 0;
            collectibles.OnCollected += (_, n) => total = n;
            collectibles.Collect(CollectibleType.ConfettiCoin, "coin_1", 5);
            // The same id collected twice counts once. The event's number is the running total for
            // that type, not the amount just added.
            collectibles.Collect(CollectibleType.ConfettiCoin, "coin_1", 5);
            Assert.Equal(5, collectibles.GetCount(CollectibleType.ConfettiCoin));
            Assert.Equal(5, total);
            Assert.True(collectibles.IsCollected("coin_1"));
        }

        [Fact]
        public void Throwables_use_ammo_regenerate_and_cycle()
        {
            var clock = new FakeClock { DeltaTime = 0.1f };
            var throwables = new ThrowableService(ThrowableCatalog.Defaults(), clock);
            Assert.Equal(ThrowableId.Snowball, throwables.Current);
            Assert.Equal(6, throwables.CurrentAmmo);
            throwables.Throw();
            // Right after a throw a cooldown blocks the next throw, even though ammo is left.
            Assert.False(throwables.CanThrow);                   // cooldown
            // Eighteen ticks at 0.1 s add up to 1.8 s, which is expected to return the one charge
            // spent.
            for (int i = 0; i < 18; i++) throwables.Tick();      // 1.8 s: one charge back
            Assert.Equal(6, throwables.CurrentAmmo);
            throwables.CycleWeapon();
            Assert.Equal(ThrowableId.WaterBalloon, throwables.Current);
            Assert.Equal("Water Balloon", throwables.DisplayNameOf(throwables.Current));
            // With the default catalog, cycling twice wraps back to the first throwable.
            throwables.CycleWeapon();
            Assert.Equal(ThrowableId.Snowball, throwables.Current);
        }

        [Fact]
        public void Health_ignores_damage_inside_the_invulnerability_window()
        {
            var clock = new FakeClock();
            var health = new HealthService(clock);
            // Both hits happen at start-up time 0. The second falls inside the window, so only one
            // heart of three is lost.
            health.TakeDamage(1);
            health.TakeDamage(1);
            Assert.Equal(2, health.CurrentHearts);
            Assert.True(health.IsInvulnerable);
            // Invulnerability is measured against TimeSinceStartup, so moving it past the window
            // lets the next hit land.
            clock.TimeSinceStartup = HealthService.InvulnerableSeconds + 0.1f;
            health.TakeDamage(1);
            Assert.Equal(1, health.CurrentHearts);
            health.Respawn();
            Assert.Equal(3, health.CurrentHearts);
        }

        [Fact]
        public void Unknown_ids_an_inactive_boss_and_an_idle_dialogue_are_ignored()
        {
            var match = new MatchService(new FakeClock());
            match.Register("Ada", Team.Red);
            // The -1 calls must be ignored without throwing, leaving the score at 0 and one
            // registered player.
            match.Unregister(-1);
            match.ReportSoaked(-1);
            match.AddScore(-1, 3);
            Assert.Equal(0, match.GetScore(-1));
            Assert.Equal(1, match.PlayerCount);

            var boss = new BossService();
            // A hit before Activate is ignored: the phase stays Idle and no hits are counted.
            boss.RegisterHit();
            Assert.Equal(BossPhase.Idle, boss.CurrentPhase);
            Assert.Equal(0, boss.HitsRemaining);

            var dialogue = new DialogueService();
            Assert.False(dialogue.Advance());
            Assert.Null(dialogue.CurrentLine);
        }
    }
}
