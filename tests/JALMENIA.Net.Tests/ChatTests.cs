/*
 * Hosts a session in a network test scene with a game HUD added, types a chat line on the test
 * keyboard, and looks for the echoed line among all TextMeshPro texts.
 */
using System.Linq;
using System.Threading.Tasks;
using JALMENIA.Net.Tests.Support;
using JALMENIA.Presentation.HUD;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace JALMENIA.Net.Tests
{
    public class ChatTests
    {
        [Fact]
        public async Task ALineTypedInTheHudChatEchoesWithTheSendersNick()
        {
            var scene = NetScene.Build(blueBots: 0, redBots: 0);
            new GameObject("HUD").AddComponent<GameHUD>();
            await scene.Session.HostAsync();
            var keyboard = Keyboard.current;

            // The first Enter opens the chat input and the second sends the typed line.
            Tap(keyboard, "enter");
            keyboard.Type("Su savaşı başlasın, hazır mısınız?!");
            Tap(keyboard, "enter");

            var lines = Object.FindObjectsByType<TextMeshProUGUI>(FindObjectsSortMode.None).Select(t => t.text);
            // The line is cut at 32 characters, the Turkish letters kept.
            Assert.Contains(lines, t => t.Contains("P1:") && t.Contains("Su savaşı başlasın, hazır mısını") && !t.Contains("mısınız"));
        }

        /// <summary>
        /// Press and release each get their own step, so the HUD sees a whole key press.
        /// </summary>
        private static void Tap(Keyboard keyboard, string key)
        {
            keyboard.SetButton(key, true);
            EngineLoop.Step();
            keyboard.SetButton(key, false);
            EngineLoop.Step();
        }
    }
}
