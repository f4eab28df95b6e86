// The Unity player's part: loads the game's scene, runs the frame loop, feeds the keyboard and mouse from
// commands read on standard input, and prints what the screen shows.
//
// Commands (one a line; '#' starts a comment):
//   hold KEY | release KEY | tap KEY   a key or mouse button: w a s d space leftShift escape e q tab ...,
//                                      mouse.left, mouse.right; tap holds it one frame, then lets go
//   mouse DX DY                        moves the mouse by DX, DY pixels over the next frame
//   click LABEL                        clicks the shown button whose label (or object name) is LABEL
//   drag NAME DX DY                    drags the mouse by DX, DY pixels over the shown object NAME (PreviewImage)
//   type FIELD TEXT                    types TEXT into the input field named FIELD (NickInput, CodeInput)
//   keys TEXT                          types TEXT on the keyboard (the HUD chat: tap enter, keys TEXT, tap enter)
//   disconnect                         the online session's connection drops, as a lost network's would
//   goto NAME                          puts the player beside the scene object NAME (1 m to its -z side, facing +z)
//   wait N                             runs N frames (60 a second; at real time while the game awaits a delay)
//   screen                             prints the screen
// Every command but wait and screen runs one frame; the screen is printed after each command, after the lines
// the frame logged and the sounds it played ("♪ clip").
// Options: --offline (no network root: the local loopback session), --prefs FILE (PlayerPrefs kept in FILE).
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using Fusion;
using JALMENIA.Presentation.Level;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace JALMENIA.Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            bool withNetwork = !args.Contains("--offline");
            int prefs = Array.IndexOf(args, "--prefs");
            if (prefs >= 0 && prefs + 1 < args.Length) PlayerPrefs.FilePath = args[prefs + 1];

            SceneManager.Loader = _ => GameScene.Build(withNetwork);
            GameScene.Build(withNetwork);
            EngineLoop.Step();
            Console.WriteLine(ScreenText.Dump());

            string line;
            while (!Application.QuitRequested && (line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                Console.WriteLine("> " + line);
                try { Run(line); }
                catch (Exception e) when (e is FormatException || e is ArgumentException)
                {
                    Console.WriteLine("? " + e.Message);
                    continue;
                }
                Console.WriteLine(ScreenText.Dump());
            }
            return Application.QuitExitCode;
        }

        private static void Run(string line)
        {
            string[] parts = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string arg = parts.Length > 1 ? parts[1].Trim() : "";
            switch (parts[0].ToLowerInvariant())
            {
                case "hold": Button(arg).SetButton(Control(arg), true); EngineLoop.Step(); break;
                case "release": Button(arg).SetButton(Control(arg), false); EngineLoop.Step(); break;
                case "tap":
                    Button(arg).SetButton(Control(arg), true);
                    EngineLoop.Step();
                    Button(arg).SetButton(Control(arg), false);
                    EngineLoop.Step();
                    break;
                case "mouse":
                    string[] d = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (d.Length != 2) throw new FormatException("mouse DX DY");
                    Mouse.current.delta.Set(new Vector2(Number(d[0]), Number(d[1])));
                    EngineLoop.Step();
                    break;
                case "click":
                    if (!ScreenText.Click(arg)) throw new ArgumentException($"no button '{arg}' on screen");
                    EngineLoop.Step();
                    break;
                case "drag":
                    string[] g = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (g.Length != 3) throw new FormatException("drag NAME DX DY");
                    GameObject target = GameObject.Find(g[0]);
                    if (target == null) throw new ArgumentException($"no object '{g[0]}' on screen");
                    var drag = new PointerEventData(EventSystem.current) { delta = new Vector2(Number(g[1]), Number(g[2])) };
                    foreach (IDragHandler h in target.GetComponents<IDragHandler>()) h.OnDrag(drag);
                    EngineLoop.Step();
                    break;
                case "type":
                    string[] f = arg.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                    if (f.Length == 0) throw new FormatException("type FIELD TEXT");
                    var field = UnityEngine.Object.FindObjectsByType<InputField>(FindObjectsSortMode.None)
                        .FirstOrDefault(x => x.name == f[0]);
                    if (field == null) throw new ArgumentException($"no input field '{f[0]}' on screen");
                    field.text = f.Length > 1 ? f[1] : "";
                    EngineLoop.Step();
                    break;
                case "keys":
                    Keyboard.current.Type(arg);
                    EngineLoop.Step();
                    break;
                case "disconnect":
                    var runner = UnityEngine.Object.FindObjectsByType<NetworkRunner>(FindObjectsSortMode.None).FirstOrDefault(r => r.IsRunning);
                    if (runner == null) throw new ArgumentException("no online session");
                    runner.Disconnect();
                    EngineLoop.Step();
                    break;
                case "goto":
                    GameObject place = GameObject.Find(arg);
                    if (place == null) throw new ArgumentException($"no active object '{arg}' in the scene");
                    SafeReseat.Reseat(GameObject.FindWithTag("Player").transform, place.transform.position + Vector3.back, Quaternion.identity);
                    EngineLoop.Step();
                    break;
                case "wait":
                    for (int i = arg.Length == 0 ? 1 : (int)Number(arg); i > 0; i--)
                    {
                        // While the game awaits a real-time delay (the reconnect's), frames keep to real time.
                        if (System.Threading.Timer.ActiveCount > 0) Thread.Sleep((int)(EngineLoop.FrameDeltaTime * 1000f));
                        EngineLoop.Step();
                    }
                    break;
                case "screen":
                    break;
                default:
                    throw new FormatException($"unknown command '{parts[0]}'");
            }
        }

        private static InputDevice Button(string key) =>
            key.StartsWith("mouse.", StringComparison.OrdinalIgnoreCase) ? Mouse.current : Keyboard.current;

        private static string Control(string key)
        {
            if (key.Length == 0) throw new FormatException("which key?");
            if (!key.StartsWith("mouse.", StringComparison.OrdinalIgnoreCase)) return key;
            return key.Substring(6).ToLowerInvariant() == "right" ? "rightButton" : "leftButton";
        }

        private static float Number(string s) => float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
    }
}
