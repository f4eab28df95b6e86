/*
 * Builds the whole game scene through GameScene.Build and plays it the way a player would:
 * clicking labelled buttons found by ScreenText, pressing keys on the test keyboard and advancing
 * time with EngineLoop. Results are read from the container's services, from scene objects found
 * by name or tag, and from the text on screen. The loop, PlayerPrefs and Time.timeScale are shared
 * static state, so each test starts from a reset loop and empty prefs, and parallel runs are off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALMENIA.Bootstrap;
using JALMENIA.Core.Audio;
using JALMENIA.Core.Bots;
using JALMENIA.Core.Characters;
using JALMENIA.Core.Collectibles;
using JALMENIA.Core.Combat;
using JALMENIA.Core.Dialogue;
using JALMENIA.Core.HUD;
using JALMENIA.Core.Input;
using JALMENIA.Core.Localization;
using JALMENIA.Core.Logging;
using JALMENIA.Core.Match;
using JALMENIA.Core.Net;
using JALMENIA.Core.Quest;
using JALMENIA.Core.Story;
using JALMENIA.Core.Time;
using JALMENIA.Domain.Characters;
using JALMENIA.Domain.Combat;
using JALMENIA.Infrastructure.Net;
using JALMENIA.Player;
using JALMENIA.Presentation.Bots;
using JALMENIA.Presentation.Collectibles;
using JALMENIA.Presentation.Combat;
using JALMENIA.Presentation.Level;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using VContainer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JALMENIA.Bootstrap.Tests
{
    /// <summary>The game's scene started as the player starts it, driven through its screen.</summary>
    public sealed class GameStartTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this reset runs before every test, and a
        /// setting saved by an earlier test can't change what the menus show.
        /// </summary>
        public GameStartTests()
        {
            EngineLoop.Reset();
            PlayerPrefs.DeleteAll();
        }

        public void Dispose() => EngineLoop.Reset();

        /// <summary>
        /// Time from entering the game until the match is running: the lobby's auto-start delay,
        /// then the countdown, plus half a second of slack.
        /// </summary>
        private const float MatchServiceStart = JALMENIA.Services.Match.MatchService.LobbyAutoStartSeconds
                                                + JALMENIA.Services.Match.MatchService.CountdownSeconds + 0.5f;

        /// <summary>
        /// One step after building gives the scene a frame to run before the test reads the screen
        /// or clicks.
        /// </summary>
        private static GameLifetimeScope Start(bool withNetwork)
        {
            GameLifetimeScope scope = GameScene.Build(withNetwork);
            EngineLoop.Step();
            return scope;
        }

        /// <summary>
        /// A missing button fails with the whole screen text in the message; the step afterwards
        /// lets the click take effect before the next one.
        /// </summary>
        private static void Click(string label)
        {
            Assert.True(ScreenText.Click(label), $"no button '{label}' on screen:\n{ScreenText.Dump()}");
            EngineLoop.Step();
        }

        [Fact]
        public void The_scope_composes_its_services_and_the_wirer_inits_the_scene()
        {
            // The coin stays at (60, 60, 60) until the test moves it one unit above the player,
            // where a few steps let the pickup count it.
            var coin = new GameObject("Coin");
            coin.transform.position = new Vector3(60f, 60f, 60f);
            coin.AddComponent<SphereCollider>();
            coin.AddComponent<CollectiblePickup>();
            IObjectResolver c = Start(withNetwork: false).Container;

            Type[] services =
            {
                typeof(IGameClock), typeof(ILoggingService), typeof(IInputService), typeof(IAudioService),
                typeof(ILocalizationService), typeof(ICharacterSelectionService), typeof(ICosmeticService),
                typeof(ICollectibleService), typeof(IQuestService), typeof(IDialogueService), typeof(ITossService),
                typeof(ThrowableCatalog), typeof(IThrowableService), typeof(IProjectileNetSync), typeof(IMatchService),
                typeof(IHealthService), typeof(IHUDService), typeof(IBossService), typeof(ICarryService),
                typeof(IStoryService), typeof(IKeyService), typeof(CharacterRoster),
            };
            foreach (Type t in services) Assert.NotNull(c.Resolve(t));
            Assert.Same(c.Resolve<IMatchService>(), c.Resolve<IMatchService>());
            // Without the network, the scope supplies the local loopback session.
            Assert.IsType<LocalLoopbackSessionService>(c.Resolve<INetworkSessionService>());

            // The first PLAY opens the setup screen and the second confirms it with its defaults,
            // entering the game.
            Click("PLAY");
            Click("PLAY");
            coin.transform.position = GameObject.FindWithTag("Player").transform.position + Vector3.up;
            EngineLoop.Step(5);
            Assert.Equal(1, c.Resolve<ICollectibleService>().GetCount(CollectibleType.StarToken));
        }

        [Fact]
        public void Single_player_confirm_stores_the_settings_and_starts_a_match_with_the_chosen_bots()
        {
            IObjectResolver c = Start(withNetwork: false).Container;
            Click("PLAY");
            Click("30 min");
            Click("PENTAGON PLAYGROUND");
            Click("EASY");
            // The three minus clicks per team come first, so the plus clicks count up from the
            // lowest bot count; one red plus and two blue plus clicks give the expected 1 red and
            // 2 blue.
            foreach (string b in new[] { "Minus_KIRMIZI", "Minus_KIRMIZI", "Minus_KIRMIZI", "Minus_MAVI", "Minus_MAVI", "Minus_MAVI", "Plus_KIRMIZI", "Plus_MAVI", "Plus_MAVI" })
                Click(b);
            Click("PLAY");

            Assert.Equal(ArenaId.PentagonPlayground, ArenaRoot.SelectedId);
            Assert.Equal(BotDifficulty.Easy, BotSettings.Difficulty);
            Assert.Equal((1, 2), (BotSettings.RedCount, BotSettings.BlueCount));
            var match = c.Resolve<IMatchService>();
            // The 30 min choice is stored as 1800 seconds.
            Assert.Equal(1800f, match.SetDuration);
            Assert.Equal(1f, Time.timeScale);

            // Both teams have players: the lobby's auto-start, then the countdown.
            EngineLoop.RunFor(MatchServiceStart);
            var bots = UnityEngine.Object.FindObjectsByType<BotBrain>(FindObjectsSortMode.None);
            Assert.Equal(3, bots.Length);
            Assert.Equal(2, bots.Count(b => b.GetComponent<MatchParticipant>().Team == Team.Blue));
            Assert.Equal(MatchState.Active, match.State);
            // Four players: the three bots plus the local player.
            Assert.Equal(4, match.PlayerCount);
        }

        [Fact]
        public void Hosting_from_the_menu_shows_the_party_code_and_the_lobby()
        {
            IObjectResolver c = Start(withNetwork: true).Container;
            Click("PLAY");
            Click("Card_Online");
            Click("PLAY");
            Click("Host a Party");
            // Thirty steps give hosting time to finish before the code and the lobby are read.
            EngineLoop.Step(30);

            var net = c.Resolve<INetworkSessionService>();
            Assert.Equal(NetworkRole.Host, net.Role);
            Assert.True(net.CurrentCode.IsValid);
            string screen = ScreenText.Dump();
            Assert.Contains($"PARTY CODE:  {net.CurrentCode.Value}", screen);
            Assert.NotNull(UnityEngine.Object.FindAnyObjectByType<JALMENIA.Presentation.HUD.TeamLobbyOverlay>());
        }

        [Fact]
        public void The_pause_menu_pauses_and_resume_restores_time()
        {
            Start(withNetwork: false);
            Click("PLAY");
            Click("PLAY");
            // Escape is held for one step and released for another, so the pause sees a full
            // press.
            Keyboard.current.SetButton("escape", true);
            EngineLoop.Step();
            Keyboard.current.SetButton("escape", false);
            EngineLoop.Step();
            Assert.Equal(0f, Time.timeScale);

            Click("Devam Et");
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void Walking_into_the_pool_day_pool_swims_and_shows_the_breath_bar()
        {
            Start(withNetwork: false);
            Click("PLAY");
            Click("KAPALI");
            Click("PLAY");
            EngineLoop.RunFor(MatchServiceStart);
            GameObject player = GameObject.FindWithTag("Player");
            // At (0, 0, -6) no AIR label is shown, so the breath bar starts hidden.
            player.transform.position = new Vector3(0f, 0f, -6f);
            Assert.DoesNotContain("AIR", ScreenText.Dump());

            Keyboard.current.SetButton("w", true);
            // Holding W for 0.6 s walks the player into the water, and the following second lets
            // the swim state and the breath bar appear.
            EngineLoop.RunFor(0.6f);
            Keyboard.current.SetButton("w", false);
            EngineLoop.RunFor(1f);

            Assert.Equal(JALMENIA.Domain.Movement.MovementState.Swimming, player.GetComponent<JALMENIA.Services.Movement.MovementService>().CurrentState);
            Assert.Contains("AIR", ScreenText.Dump());
            // Between 0.8 and 0.99: breath has started to drain, but only a little of it is gone.
            Assert.InRange(player.GetComponent<PlayerBreathController>().BreathFraction01, 0.8f, 0.99f);
        }

        [Fact]
        public void Under_water_past_the_breath_each_drown_tick_costs_a_heart()
        {
            IObjectResolver c = Start(withNetwork: false).Container;
            Click("PLAY");
            Click("KAPALI");
            Click("PLAY");
            EngineLoop.RunFor(MatchServiceStart);
            GameObject.FindWithTag("Player").transform.position = new Vector3(0f, 0f, 0f);
            var health = c.Resolve<IHealthService>();

            // C is held for the whole run. 18 s of breath plus two 1.2 s ticks plus 0.1 s of slack
            // is 20.5 s, which is past the second tick (20.4 s) and before a third (21.6 s), so
            // exactly two hearts are lost.
            Keyboard.current.SetButton("c", true);
            EngineLoop.RunFor(18f + 2 * 1.2f + 0.1f); // the breath, then two drown ticks
            Keyboard.current.SetButton("c", false);

            Assert.Equal(health.MaxHearts - 2, health.CurrentHearts);
        }

        [Fact]
        public void A_ground_pound_onto_a_yard_mook_knocks_it_out()
        {
            Start(withNetwork: false);
            Click("PLAY");
            Click("KAPALI");
            Click("PLAY");
            EngineLoop.RunFor(15f); // the intro
            GameObject mook = GameObject.Find("Mook1");
            // SafeReseat puts the player four units above Mook1, and three steps pass before C is
            // tapped for one step to start the ground pound.
            SafeReseat.Reseat(GameObject.FindWithTag("Player").transform, mook.transform.position + new Vector3(0f, 4f, 0f), Quaternion.identity);
            EngineLoop.Step(3);
            Keyboard.current.SetButton("c", true);
            EngineLoop.Step();
            Keyboard.current.SetButton("c", false);
            EngineLoop.RunFor(3f);

            // The mook is checked through the reference taken earlier, since GameObject.Find skips
            // inactive objects.
            Assert.False(mook.activeSelf);
        }

        [Fact]
        public void The_story_levels_disco_ball_stomped_through_its_phases_moves_the_story_on()
        {
            IObjectResolver c = Start(withNetwork: false).Container;
            Click("PLAY");
            Click("KAPALI");
            Click("PLAY");
            EngineLoop.RunFor(15f); // the intro
            var boss = c.Resolve<IBossService>();
            var phases = new List<BossPhase>();
            // Recording every phase change checks both the order and that no phase is skipped or
            // repeated.
            boss.OnPhaseChanged += phases.Add;
            Transform player = GameObject.FindWithTag("Player").transform;
            // The player goes first to the booth entrance, then after three steps to two units
            // above the weak point and one unit toward -z. From there, ten seconds of play carry
            // the boss through all its phases.
            SafeReseat.Reseat(player, GameObject.Find("DjBoothEntrance").transform.position, Quaternion.identity);
            EngineLoop.Step(3);
            SafeReseat.Reseat(player, GameObject.Find("WeakPoint").transform.position + new Vector3(0f, 2f, -1f), Quaternion.identity);
            EngineLoop.RunFor(10f);

            Assert.Equal(new[] { BossPhase.Phase1, BossPhase.Phase2, BossPhase.Phase3, BossPhase.Defeated }, phases);
            Assert.Null(GameObject.Find("DiscoBall"));
            Assert.Equal(StoryPhase.BossVictory, c.Resolve<IStoryService>().Phase);
        }
    }
}
