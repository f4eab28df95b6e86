/*
 * Runs an in-game pause overlay that Escape, or an on-screen button on touch devices, opens and
 * closes. Start looks up the session service through the scene's VContainer scope and builds the
 * whole canvas in code. Update then handles Escape, keeps the touch open-button visible only while
 * no boot menu is up and the panel is closed, and keeps calling the cursor helper while the panel
 * is open. Opening freezes Time.timeScale only when no network session is active, and Close
 * restores the saved scale. Going back to the menu and quitting both reset timeScale to 1 first.
 */
using JALMENIA.Core.Net;
using JALMENIA.Presentation.UI;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using VContainer;
using VContainer.Unity;

namespace JALMENIA.Presentation.HUD
{
    [DisallowMultipleComponent]
    public sealed class PauseMenu : MonoBehaviour
    {
        /// <summary>
        /// Stays null when no scope exists or resolution throws, and the menu then behaves as if
        /// offline.
        /// </summary>
        private INetworkSessionService _net;
        private GameObject _panel;
        /// <summary>
        /// Created only on touch setups, so Update must tolerate null here.
        /// </summary>
        private GameObject _openBtn;
        private Button _resumeBtn;
        private bool _open;
        /// <summary>
        /// Keeps a second Back to Menu click during the awaited leave from starting another leave
        /// and reload.
        /// </summary>
        private bool _leaving;
        private TextMeshProUGUI _hint;
        private float _hintTime;
        /// <summary>
        /// Written by Open only when offline, and read back by Close.
        /// </summary>
        private float _prevTimeScale = 1f;

        private void Start()
        {
            var scope = FindFirstObjectByType<LifetimeScope>();
            if (scope != null)
            {
                try { _net = scope.Container.Resolve<INetworkSessionService>(); }
                catch { _net = null; }
            }
            BuildUI();
        }

        private void Update()
        {
            var kb = Keyboard.current;
            if (kb != null && kb.escapeKey.wasPressedThisFrame)
                Toggle();

            if (_openBtn != null)
            {
                bool want = !BootMenuActive && !_open;
                if (_openBtn.activeSelf != want) _openBtn.SetActive(want);
            }

            if (_open) UIKit.EnsureCursor();

            // Kontrol ipuçları zamanla söner (4 sn bekle, 1.5 sn'de tam şeffaf).
            if (_hint != null)
            {
                _hintTime += Time.unscaledDeltaTime;
                // For example, at 5 s the alpha is 0.95 - 1/1.5 ≈ 0.28. It reaches 0 at about 5.43
                // s, after which the label is deactivated and dropped for good.
                float a = _hintTime < 4f ? 0.95f : Mathf.Clamp01(0.95f - (_hintTime - 4f) / 1.5f);
                var c = _hint.color;
                c.a = a;
                _hint.color = c;
                if (a <= 0f)
                {
                    _hint.gameObject.SetActive(false);
                    _hint = null;
                }
            }
        }

        /// <summary>
        /// GameObject.Find only sees active objects, so this is true only while an active object
        /// with exactly this name exists. It runs a scene-wide search every frame from Update.
        /// </summary>
        private static bool BootMenuActive => GameObject.Find("CoopMenuCanvas") != null;
        /// <summary>
        /// Connecting and Lobby count as online too, so time is not frozen during session setup
        /// either.
        /// </summary>
        private bool IsOnline => _net != null && (_net.State == NetworkSessionState.InGame
                                               || _net.State == NetworkSessionState.Lobby
                                               || _net.State == NetworkSessionState.Connecting);

        private void Toggle()
        {
            if (_open) Close(); else Open();
        }

        private void Open()
        {
            // Before BuildUI has run there is no panel to show.
            if (_panel == null) return;
            // Pausing is refused while the boot menu is up, which matches the hidden open button.
            if (BootMenuActive) return;
            _open = true;
            _panel.SetActive(true);
            UIKit.EnsureCursor();
            UIKit.Focus(_resumeBtn);
            if (!IsOnline)
            {
                // In a network session the game keeps running under the open panel. Only offline
                // play is frozen.
                _prevTimeScale = Time.timeScale;
                Time.timeScale = 0f;
            }
        }

        private void Close()
        {
            _open = false;
            if (_panel != null) _panel.SetActive(false);
            // A saved scale of 0 or less would leave the game frozen after resuming, so 1 is used
            // instead.
            if (!IsOnline) Time.timeScale = _prevTimeScale <= 0f ? 1f : _prevTimeScale;
        }

        private async void OnBackToMenu()
        {
            if (_leaving) return;
            _leaving = true;
            // Reset before awaiting, so the game is not left frozen during the leave or after the
            // reload.
            Time.timeScale = 1f;

            if (_net != null)
            {
                // Errors from leaving are swallowed so the scene still reloads.
                try { await _net.LeaveAsync(); }
                catch { }
            }

            // Sahne awaiting sırasında yok edilmiş olabilir (MonoBehaviour'lar
            // Destroy'a null sayılır; `this == null` doğru kontrol).
            if (this == null) return;

            // Reloading the active scene by its build index starts it fresh, with this menu
            // rebuilt by Start.
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
        }

        private void OnQuit()
        {
            Time.timeScale = 1f;
            Application.Quit();
        }

        private void BuildUI()
        {
            // Above the team lobby overlay's 900, so the pause panel draws over that overlay.
            const int sortingOrder = 1200;
            var canvasGo = new GameObject("PauseMenu_Canvas");
            canvasGo.transform.SetParent(transform, false);
            var canvas = canvasGo.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = sortingOrder;
            var scaler = canvasGo.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            // All sizes and offsets below are in 1920x1080 reference pixels and scale with the
            // screen.
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            canvasGo.AddComponent<GraphicRaycaster>();

            // Mobilde (ve editörde dokunmatik varsa), oyun sürerken panel kapalıyken
            // menüyü açmak için bir buton — klavye olmadan da panele ulaşılır.
            bool touch = Application.isMobilePlatform
                      || (Application.isEditor && Touchscreen.current != null);
            if (touch)
            {
                var open = UIKit.Button("OpenMenuBtn", canvasGo.transform, "MENÜ",
                    UIKit.ButtonVariant.Secondary, 24f);
                _openBtn = open.gameObject;
                var r = open.GetComponent<RectTransform>();
                // Anchored and pivoted at the top-right corner, then pushed 18 px inward on both
                // axes.
                r.anchorMin = r.anchorMax = r.pivot = new Vector2(1f, 1f);
                r.anchoredPosition = new Vector2(-18f, -18f);
                r.sizeDelta = new Vector2(150f, 52f);
                open.onClick.AddListener(Open);
                // Starts hidden; Update shows it once no boot menu is active and the panel is
                // closed.
                _openBtn.SetActive(false);
            }

            _panel = new GameObject("PausePanel", typeof(RectTransform));
            _panel.transform.SetParent(canvasGo.transform, false);
            UIKit.Stretch(_panel.GetComponent<RectTransform>());

            var dim = UIKit.Backdrop("Dim", _panel.transform,
                new Color(UITheme.BackdropTop.r, UITheme.BackdropTop.g, UITheme.BackdropTop.b, 0.92f),
                new Color(UITheme.BackdropBottom.r, UITheme.BackdropBottom.g, UITheme.BackdropBottom.b, 0.92f));
            // The full-screen backdrop takes clicks so they do not pass through to UI on
            // lower-sorted canvases.
            dim.raycastTarget = true;

            var card = UIKit.RoundedPanel("Card", _panel.transform, UITheme.Panel(0.92f), 28, true);
            UIKit.Place(card.rectTransform, new Vector2(0.5f, 0.5f), new Vector2(680f, 540f));

            // The title sits 188 px above the card centre. The three buttons sit at +56, -56 and
            // -168, each 96 px tall, with 16 px gaps.
            UIKit.Place(UIKit.Label("Title", card.transform, "DURAKLAT", 64f,
                    UITheme.Highlight, FontStyles.Bold).rectTransform,
                new Vector2(0.5f, 0.5f), new Vector2(620f, 96f), new Vector2(0f, 188f));

            var resume = UIKit.Button("Resume", card.transform, "Devam Et",
                UIKit.ButtonVariant.Primary, 34f);
            UIKit.Place(resume.GetComponent<RectTransform>(),
                new Vector2(0.5f, 0.5f), new Vector2(540f, 96f), new Vector2(0f, 56f));
            resume.onClick.AddListener(Close);
            _resumeBtn = resume;

            var menu = UIKit.Button("BackToMenu", card.transform, "Menüye Dön / Yeni Oyun",
                UIKit.ButtonVariant.Secondary, 34f);
            UIKit.Place(menu.GetComponent<RectTransform>(),
                new Vector2(0.5f, 0.5f), new Vector2(540f, 96f), new Vector2(0f, -56f));
            menu.onClick.AddListener(OnBackToMenu);

            var quit = UIKit.Button("Quit", card.transform, "Çıkış",
                UIKit.ButtonVariant.Secondary, 34f);
            UIKit.Place(quit.GetComponent<RectTransform>(),
                new Vector2(0.5f, 0.5f), new Vector2(540f, 96f), new Vector2(0f, -168f));
            quit.GetComponent<Image>().color = UITheme.Danger;
            quit.onClick.AddListener(OnQuit);

            // Hidden until Open runs.
            _panel.SetActive(false);
        }
    }
}
