/*
 * Checks standalone menu and overlay components against ScreenText: the pause menu and time scale,
 * the team lobby built through a TestScope container with a loopback network session, the dialogue
 * box, and the boss bar's pips. The constructor and Dispose both reset the engine loop. Dispose
 * also clears the static TestScope.Setup, which would otherwise configure the next test's scope.
 * Components that need services either resolve them through the scope or receive them through
 * Construct before the first frame.
 */
using System.Linq;
using JALMENIA.Core.Combat;
using JALMENIA.Core.Match;
using JALMENIA.Core.Net;
using JALMENIA.Core.Time;
using JALMENIA.Infrastructure.Net;
using JALMENIA.Infrastructure.Time;
using JALMENIA.Presentation.Dialogue;
using JALMENIA.Presentation.HUD;
using JALMENIA.Presentation.Tests.Combat;
using JALMENIA.Services.Combat;
using JALMENIA.Services.Dialogue;
using JALMENIA.Services.Match;
using UnityEngine;
using UnityEngine.UI;
using VContainer;
using Xunit;

namespace JALMENIA.Presentation.Tests.UI
{
    public sealed class MenuTests : System.IDisposable
    {
        public MenuTests() => EngineLoop.Reset();

        public void Dispose()
        {
            TestScope.Setup = null;
            EngineLoop.Reset();
        }

        [Fact]
        public void Escape_opens_the_pause_menu_which_freezes_time_offline_and_resume_closes_it()
        {
            new GameObject("Pause").AddComponent<PauseMenu>();
            EngineLoop.Step();
            Assert.DoesNotContain("DURAKLAT", ScreenText.Dump());

            Keys.Press("escape");
            string screen = ScreenText.Dump();
            Assert.Contains("DURAKLAT", screen);
            Assert.Contains("[Devam Et]", screen);
            Assert.Contains("[Menüye Dön / Yeni Oyun]", screen);
            // Offline, pausing sets time scale to 0 and frees the cursor; the resume button
            // restores scale 1 and closes the menu.
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);

            Assert.True(ScreenText.Click("Devam Et"));
            Assert.Equal(1f, Time.timeScale);
            Assert.DoesNotContain("DURAKLAT", ScreenText.Dump());
        }

        [Fact]
        public void The_team_lobby_lists_the_teams_and_shows_the_start_button_to_the_host_only()
        {
            var net = new LocalLoopbackSessionService();
            // Setup is read when TestScope builds its container, so it is assigned before
            // AddComponent; the session instance is shared so the test can host through it later.
            TestScope.Setup = b =>
            {
                b.RegisterInstance<IGameClock>(new UnityGameClock());
                b.RegisterEntryPoint<MatchService>(Lifetime.Singleton).As<IMatchService>();
                b.RegisterInstance<INetworkSessionService>(net);
            };
            var scope = new GameObject("Scope").AddComponent<TestScope>();
            var match = scope.Container.Resolve<IMatchService>();
            match.Register("Ali", Team.Red);
            match.Register("Can", Team.Blue);
            new GameObject("TeamLobbyOverlay").AddComponent<TeamLobbyOverlay>();
            EngineLoop.Step(2);

            string screen = ScreenText.Dump();
            Assert.Contains("TAKIM LOBİSİ", screen);
            Assert.Contains("Ali", screen);
            Assert.Contains("Can", screen);
            Assert.Contains("Host başlatınca ya da 5 sn sonra başlar", screen);
            // Before hosting, the local side is not host, so no start button is drawn.
            Assert.DoesNotContain("[BAŞLAT]", screen);

            // HostAsync is not awaited; one frame later the overlay shows the new code and the
            // start button, whose click sets StartRequested.
            net.HostAsync();
            EngineLoop.Step();
            screen = ScreenText.Dump();
            Assert.Contains("PARTY CODE:  " + net.CurrentCode.Value, screen);
            Assert.Contains("[BAŞLAT]", screen);
            Assert.True(ScreenText.Click("BAŞLAT"));
            Assert.True(net.StartRequested);
        }

        [Fact]
        public void The_dialogue_box_follows_the_dialogue_service_line_by_line()
        {
            var dialogue = new DialogueService();
            // Construct hands the service in directly, with null as the second argument.
            new GameObject("Scope").AddComponent<DialogueView>().Construct(dialogue, null);
            dialogue.Show("ISOT", new[] { "Merhaba!", "Gidelim." });
            EngineLoop.RunFor(0.3f);
            string screen = ScreenText.Dump();
            Assert.Contains("ISOT\nMerhaba!", screen);

            dialogue.Advance();
            EngineLoop.Step();
            Assert.Contains("Gidelim.", ScreenText.Dump());

            // Advancing past the last line ends the dialogue, and the box hides within 0.3 s.
            dialogue.Advance();
            EngineLoop.RunFor(0.3f);
            Assert.DoesNotContain("Gidelim.", ScreenText.Dump());
        }

        [Fact]
        public void The_boss_bar_empties_one_pip_per_phase_and_fades_after_the_defeat()
        {
            var boss = new BossService();
            var view = new GameObject("Scope").AddComponent<BossHUD>();
            view.Construct(boss, null);
            // Pips are read in child order, so pips[0] belongs to the first phase.
            Image[] pips = view.GetComponentsInChildren<Image>().Where(i => i.name.StartsWith("Pip_")).ToArray();
            EngineLoop.Step();
            Assert.DoesNotContain("BOSS", ScreenText.Dump());

            boss.Activate();
            EngineLoop.RunFor(0.3f);
            Assert.Contains("BOSS", ScreenText.Dump());
            Color white = pips[0].color, empty = default, amber = default;
            // After one phase of hits, pip 0 turns to the emptied colour and pips 1 and 2 both
            // take the current colour; the later checks reuse these colours.
            for (int i = 0; i < BossService.HitsPerPhase; i++) boss.RegisterHit();
            empty = pips[0].color;
            amber = pips[1].color;
            Assert.NotEqual(white, empty);
            Assert.Equal(amber, pips[2].color);
            Assert.NotEqual(white, amber);

            // The second phase empties pip 1 and moves pip 2 off the current colour.
            for (int i = 0; i < BossService.HitsPerPhase; i++) boss.RegisterHit();
            Assert.Equal(empty, pips[1].color);
            Assert.NotEqual(amber, pips[2].color);

            for (int i = 0; i < BossService.HitsPerPhase; i++) boss.RegisterHit();
            Assert.Equal(BossPhase.Defeated, boss.CurrentPhase);
            Assert.All(pips, p => Assert.Equal(empty, p.color));
            // The bar stays up for a second after defeat and is gone by 2.5 s.
            EngineLoop.RunFor(1f);
            Assert.Contains("BOSS", ScreenText.Dump());
            EngineLoop.RunFor(1.5f);
            Assert.DoesNotContain("BOSS", ScreenText.Dump());
        }
    }
}
