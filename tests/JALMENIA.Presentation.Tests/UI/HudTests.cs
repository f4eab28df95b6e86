using System.Linq;
using JALMENIA.Core.Audio;
using JALMENIA.Core.Input;
using JALMENIA.Core.Match;
using JALMENIA.Presentation.HUD;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace JALMENIA.Presentation.Tests.UI
{
    public sealed class HudTests
    {
        [Fact]
        public void The_match_bar_reads_the_lobby_then_the_countdown_then_the_round_clock()
        {
            using var s = new HudScene();
            s.Match.SetDuration = 600f;
            s.Match.Register("Ali", Team.Red);
            s.Match.Register("Can", Team.Blue);
            // One step lets the HUD draw the lobby before any round has started.
            EngineLoop.Step();
            string screen = ScreenText.Dump();
            Assert.Equal(MatchState.Lobby, s.Match.State);
            Assert.Contains("Otomatik başlıyor… 5\n(host BAŞLAT)", screen);
            Assert.Contains("MAVİ", screen);
            Assert.Contains("KIRMIZI", screen);

            s.Match.StartRound();
            EngineLoop.Step();
            screen = ScreenText.Dump();
            Assert.Contains("0:03", screen);
            Assert.Contains("HAZIRLAN", screen);

            // 3.5 seconds outlasts the countdown, which showed 0:03, so the match is Active and
            // the clock shows SetDuration: 600 seconds reads 10:00.
            EngineLoop.RunFor(3.5f);
            screen = ScreenText.Dump();
            Assert.Equal(MatchState.Active, s.Match.State);
            Assert.Contains("10:00", screen);
            Assert.DoesNotContain("HAZIRLAN", screen);
        }

        [Fact]
        public void The_set_results_list_each_team_with_its_players_and_the_new_set_button_restarts()
        {
            using var s = new HudScene();
            bool restart = false;
            s.Match.RestartRequested += () => restart = true;
            // Network-driven mode lets the snapshot set SetOver and the standings directly; its
            // trailing 2 and 1 show up as the red and blue win counts.
            s.Match.SetNetworkDriven(true);
            s.Match.ApplyNetworkSnapshot(MatchState.SetOver, 0f, "KIRMIZI", new[]
            {
                new MatchStanding(1, "Ali", 3, 0, false, Team.Red),
                new MatchStanding(2, "Can", 1, 0, true, Team.Blue),
                new MatchStanding(3, "Zed", 2, 0, false, Team.None),
            }, Team.Red, 2, 1);
            EngineLoop.RunFor(0.5f);

            string screen = ScreenText.Dump();
            Assert.Contains("KIRMIZI TAKIMI seti kazandı!", screen);
            Assert.Contains(AudioCue.RoundWin, s.Heard);
            Assert.Contains("KIRMIZI — 2 galibiyet", screen);
            Assert.Contains("   Ali  2  1  3", screen);
            Assert.Contains("MAVİ — 1 galibiyet", screen);
            Assert.Contains("   X Can  1  2  1", screen);
            // A Team.None player is still listed, in a row format of its own.
            Assert.Contains("   Zed    E 2", screen);
            Assert.True(ScreenText.Click("Yeni Set"));
            Assert.True(restart);
        }

        [Fact]
        public void Chat_composes_from_typed_text_sends_it_through_the_relay_and_shows_incoming_lines()
        {
            using var s = new HudScene();
            string sent = null;
            GameHUD.SetChatSender(m => sent = m);

            // Each Keys.Press spends two frames, so the first Enter has opened chat capture before
            // the typing.
            Keys.Press("enter");
            Keyboard.current.Type("selam");
            EngineLoop.Step();
            Assert.True(InputGate.TextCaptureActive);
            Assert.Contains("› selam_", ScreenText.Dump());

            // The second Enter sends the composed text and releases text capture.
            Keys.Press("enter");
            Assert.Equal("selam", sent);
            Assert.False(InputGate.TextCaptureActive);

            GameHUD.PushChat("Ali", "merhaba");
            EngineLoop.Step();
            Assert.Contains("Ali: merhaba", ScreenText.Dump());
            // Incoming chat lines are gone within five seconds.
            EngineLoop.RunFor(5f);
            Assert.DoesNotContain("Ali: merhaba", ScreenText.Dump());
        }

        [Fact]
        public void The_hearts_follow_the_health_service()
        {
            using var s = new HudScene();
            // Sorting by name makes each array index follow the heart's name, so hearts[2] is the
            // last heart.
            Image[] hearts = s.View.GetComponentsInChildren<Image>().Where(i => i.name.StartsWith("Heart_")).OrderBy(i => i.name).ToArray();
            Assert.Equal(3, hearts.Length);
            Color full = hearts[0].color;

            // One point of damage changes the last heart's colour while the middle heart keeps the
            // full colour.
            s.Health.TakeDamage(1);
            Assert.Equal(full, hearts[1].color);
            Assert.NotEqual(full, hearts[2].color);
        }
    }
}
