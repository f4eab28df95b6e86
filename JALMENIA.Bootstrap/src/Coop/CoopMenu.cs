/*
 * Builds the game's start menu in code at runtime, on a screen-space canvas created in Start, and
 * pauses the game by setting the time scale to zero. Only the home panel is built up front. The
 * play, character and online panels are built the first time they are opened and are shown or
 * hidden with SetActive after that. Choices are held in fields and are written to static settings
 * and services only when the player confirms. In the online flow, events from the network session
 * drive the status text, a host-only party-code badge and the closing of the menu. Close restores
 * the time scale and destroys the canvas, the preview rig and this component.
 */
using JALMENIA.Core.Audio;
using JALMENIA.Core.Bots;
using JALMENIA.Core.Characters;
using JALMENIA.Core.Localization;
using JALMENIA.Core.Match;
using JALMENIA.Core.Net;
using JALMENIA.Domain.Characters;
using JALMENIA.Presentation.Bots;
using JALMENIA.Presentation.Character;
using JALMENIA.Presentation.Level;
using JALMENIA.Presentation.UI;
using System;
using System.Collections.Generic;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VContainer;
using UIKit = JALMENIA.Presentation.UI.UIKit;

namespace JALMENIA.Bootstrap.Coop
{
    // In-game main menu: home screen, play setup, character selection and the online party panel.
    [DisallowMultipleComponent]
    public sealed class CoopMenu : MonoBehaviour
    {
        /// <summary>
        /// Chosen on the play panel and dispatched in OnPlayConfirm: Single starts a local match,
        /// Coop starts local co-op, and Online opens the party panel instead of starting anything.
        /// </summary>
        private enum PlayMode { Single, Coop, Online }

        /// <summary>
        /// Canvas that owns every panel. Close destroys it, and Update reads its active state to
        /// decide whether to keep the cursor available.
        /// </summary>
        private GameObject? _root;
        /// <summary>
        /// Panel roots. Only home exists after BuildMenu; the others stay null until their Show or
        /// Open method first builds them, and that null check is how those methods choose between
        /// building and reactivating.
        /// </summary>
        private GameObject? _homePanel;
        private GameObject? _playPanel;
        private GameObject? _customizePanel;
        private GameObject? _onlinePanel;
        /// <summary>
        /// Created at most once and only for the host, under its own canvas rather than _root, so
        /// Close leaves it on screen.
        /// </summary>
        private GameObject? _partyBadge;        // persistent party code badge
        /// <summary>
        /// Status line on the online card. SetStatus writes nothing while this is null, which is
        /// the case before the online panel exists.
        /// </summary>
        private TextMeshProUGUI? _onlineStatus;
        /// <summary>
        /// Party code entry with integer content, limited to PartyCode.Length characters. OnJoin
        /// parses it with PartyCode.TryParse.
        /// </summary>
        private InputField? _codeInput;
        private InputField? _nickInput;         // player-chosen name (limit 12)
        /// <summary>
        /// Kept so that SetConnecting can disable both buttons while a host or join request is
        /// pending.
        /// </summary>
        private Button? _hostButton;
        private Button? _joinButton;
        /// <summary>
        /// Swatch highlight frames per selection slot, in the order of the selection service's
        /// options, so that HighlightSwatch can match frame i to option i.
        /// </summary>
        private readonly Dictionary<int, List<Image>> _swatchFrames = new Dictionary<int, List<Image>>();
        // Round-duration selection (menu-only; values in seconds).
        private int _selectedSetSeconds = 600;
        /// <summary>
        /// Fill images of the length segments in button order; index i matches the i-th minute
        /// option.
        /// </summary>
        private readonly List<Image> _roundButtons = new List<Image>();
        // Arena / bot selection.
        private ArenaId _selectedArena;
        private BotDifficulty _selectedBots;
        /// <summary>
        /// Segment images in option order, recolored by index in HighlightArena and HighlightBots.
        /// </summary>
        private readonly List<Image> _arenaButtons = new List<Image>();
        private readonly List<Image> _botButtons = new List<Image>();
        // Per-team bot count chooser (hidden at BotDifficulty.Off).
        private int _redBots;
        private int _blueBots;
        /// <summary>
        /// Container for the whole count row, so UpdateBotCountVisibility can toggle it as one
        /// unit.
        /// </summary>
        private GameObject? _botCountRow;
        // PLAY setup mode cards — remembers which modes were built so
        // HighlightMode doesn't have to sift through the tree every time.
        private readonly List<Image> _modeFrames = new List<Image>(3);
        private readonly List<PlayMode> _modeCardModes = new List<PlayMode>(3);
        /// <summary>
        /// Defaults to Single, the first enum value, until a card is clicked.
        /// </summary>
        private PlayMode _playMode;
        /// <summary>
        /// Assigned in the inspector. Each call on it is null-checked, so a missing reference only
        /// means that the start and online-mode calls are skipped.
        /// </summary>
        [SerializeField]
        private CoopManager? coopManager;
        /// <summary>
        /// Services resolved in Start. Any of them may be null, and each use checks for null or
        /// sits behind an earlier check.
        /// </summary>
        private ILocalizationService? _loc;
        private INetworkSessionService? _net;
        private ICharacterSelectionService? _sel;
        private CharacterRoster? _roster;
        private IMatchService? _match;
        private IAudioService? _audio;
        /// <summary>
        /// Set when a host or join request starts and cleared when it fails. It blocks further
        /// requests and matches the disabled state of the buttons.
        /// </summary>
        private bool _connecting;
        /// <summary>
        /// Time scale in effect before the menu paused the game; Close restores it.
        /// </summary>
        private float _prevTimeScale = 1f;

        // Character preview rig + name label in the character screen.
        private CharacterPreviewRig? _preview;
        /// <summary>
        /// Null until the character panel is built; name updates are skipped while it is null.
        /// </summary>
        private TextMeshProUGUI? _charNameLabel;

        /// <summary>
        /// Resolves the services, seeds the selections, builds the home screen and then pauses. The
        /// time scale is recorded right before it is set to zero, so Close can restore it.
        /// </summary>
        private void Start()
        {
            // Without a lifetime scope no service is resolved. The menu then runs with every
            // service field null, uses the fallback texts and skips the network and match calls.
            var scope = FindFirstObjectByType<GameLifetimeScope>();
            if (scope != null)
            {
                // Each resolve has its own try, so one missing registration nulls only that field
                // instead of stopping the remaining resolves.
                try { _loc = scope.Container.Resolve<ILocalizationService>(); } catch { _loc = null; }
                try { _net = scope.Container.Resolve<INetworkSessionService>(); } catch { _net = null; }
                try { _sel = scope.Container.Resolve<ICharacterSelectionService>(); } catch { _sel = null; }
                try { _roster = scope.Container.Resolve<CharacterRoster>(); } catch { _roster = null; }
                try { _match = scope.Container.Resolve<IMatchService>(); } catch { _match = null; }
                try { _audio = scope.Container.Resolve<IAudioService>(); } catch { _audio = null; }
            }
            // Default round length = service setting (seconds).
            if (_match != null) _selectedSetSeconds = Mathf.RoundToInt(_match.SetDuration);

            // Reuse the selections from the previous session (arena/bot) — applied in OnPlayConfirm.
            _selectedArena = ArenaRoot.SelectedId;
            // Bot settings are static, so values chosen in an earlier menu session become the
            // defaults here.
            _selectedBots = BotSettings.Difficulty;
            _redBots = BotSettings.RedCount;
            _blueBots = BotSettings.BlueCount;
            BuildMenu();
            _prevTimeScale = Time.timeScale;
            // A zero time scale halts scaled-time gameplay behind the menu until Close sets it
            // back.
            Time.timeScale = 0f;
        }

        // Keep the cursor available while the menu is shown.
        private void Update()
        {
            // Runs every frame while the canvas is active in the hierarchy, and stops once Close
            // has destroyed _root.
            if (_root != null && _root.activeInHierarchy) UIKit.EnsureCursor();
        }

        /// <summary>
        /// Focuses the first active Button under the panel in hierarchy order, for example PLAY on
        /// home or the 10 min segment on the play panel. Input fields are not Buttons, so on the
        /// online panel focus goes to Host.
        /// </summary>
        private static void FocusFirst(GameObject? panel)
        {
            if (panel == null) return;
            UIKit.Focus(panel.GetComponentInChildren<Button>());
        }

        /// <summary>
        /// Also runs when Close calls Destroy(this), which makes it the one place where the network
        /// handlers are removed. If the online panel was never opened, removing handlers that were
        /// never added leaves the events unchanged.
        /// </summary>
        private void OnDestroy()
        {
            // Drop the static click-sound hook so it can't outlive this canvas (re-entrant Play
            // rebuilds register a fresh one in BuildMenu).
            UIKit.OnAnyClick = null;

            if (_net != null)
            {
                _net.StateChanged -= OnNetStateChanged;
                _net.ErrorRaised -= OnNetError;
            }
        }

        // Localized text look-up with fallback (until the locale catalog loads, show the built-in text).
        private string T(string key, string fallback)
        {
            // With no localization service, T("menu.play", "PLAY") returns PLAY straight away.
            if (_loc == null) return fallback;
            string s = _loc.Get(key);
            // A null or empty result, or one beginning with "[[", is treated as a missing entry
            // and the fallback is used.
            return string.IsNullOrEmpty(s) || s.StartsWith("[[") ? fallback : s;
        }

        // ---- UI build ----
        private void BuildMenu()
        {
            // The canvas is a new root object, not a child of this component, so Close has to
            // destroy it explicitly.
            _root = new GameObject("CoopMenuCanvas");
            var canvas = _root.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Sorting order 1000 draws the menu over overlay canvases with lower order. The host
            // badge uses 1500 so that it sits above the menu.
            canvas.sortingOrder = 1000;
            var scaler = _root.AddComponent<CanvasScaler>();
            // Scaling against 1920x1080 with match 0.5 blends width and height, so all pixel sizes
            // below are in reference units.
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            scaler.matchWidthOrHeight = 0.5f;
            // Lets this canvas receive pointer clicks; the event system ensured next dispatches
            // them.
            _root.AddComponent<GraphicRaycaster>();

            EnsureEventSystem();

            // Universal button-press sound — wired to every UIKit button built below.
            UIKit.OnAnyClick = () => _audio?.Play(AudioCue.UiClick);

            // Near-opaque backdrop so the in-scene menu stage (character + stage behind the panel) doesn't bleed through.
            UIKit.Backdrop("Backdrop", _root.transform, UITheme.BackdropTop, UITheme.BackdropBottom);

            // Home is the only panel built here; the click hook is set above, before any button
            // exists, so the buttons built from here on are covered by it.
            BuildHome();
            FocusFirst(_homePanel);
        }

        // ---------- HOME SCREEN ----------
        private void BuildHome()
        {
            // Full-screen child of _root. The null-forgiving access relies on BuildMenu having
            // created _root first.
            _homePanel = new GameObject("Home", typeof(RectTransform));
            _homePanel.transform.SetParent(_root!.transform, false);
            UIKit.Stretch(_homePanel.GetComponent<RectTransform>());

            BuildLogo(_homePanel.transform);

            // Vertical anchors on this screen, from top to bottom: logo 0.8, tagline 0.62, PLAY
            // 0.45, character 0.33, exit 0.22.
            var subtitle = UIKit.Label(
                "Subtitle",
                _homePanel.transform,
                T("menu.tagline", "KIRMIZI vs MAVI — son kuru takım kazanır!"),
                26f,
                UITheme.TextMuted,
                TMPro.FontStyles.Bold,
                TMPro.TextAlignmentOptions.Center);
            var subRt = subtitle.rectTransform;
            UIKit.Place(subRt,
                new Vector2(0.5f, 0.62f),
                new Vector2(1200f, 50f));

            var play = UIKit.Button("BtnPlay", _homePanel.transform, T("menu.play", "PLAY"), UIKit.ButtonVariant.Primary, 44f);
            var playRt = play.GetComponent<RectTransform>();
            UIKit.Place(playRt,
                new Vector2(0.5f, 0.45f),
                new Vector2(560f, 116f));
            // Opens the play panel, building it on first use.
            play.onClick.AddListener(ShowPlay);

            var character = UIKit.Button("BtnSelectChar", _homePanel.transform, T("menu.select_character", "SELECT CHARACTER"), UIKit.ButtonVariant.Secondary, 34f);
            var charRt = character.GetComponent<RectTransform>();
            UIKit.Place(charRt,
                new Vector2(0.5f, 0.33f),
                new Vector2(560f, 92f));
            // Opens character selection, which refreshes its preview on every visit.
            character.onClick.AddListener(ShowCustomize);

            var quit = UIKit.Button("BtnExit", _homePanel.transform, T("menu.exit", "EXIT"), UIKit.ButtonVariant.Secondary, 28f);
            var quitRt = quit.GetComponent<RectTransform>();
            UIKit.Place(quitRt,
                new Vector2(0.5f, 0.22f),
                new Vector2(300f, 70f));
            quit.onClick.AddListener(QuitGame);

            // Version label (Top-Right Corner)
            var verLbl = UIKit.Label("Version", _homePanel.transform, $"v{Application.version}   ·   {Application.platform}", 20f, UITheme.TextMuted, TMPro.FontStyles.Normal, TMPro.TextAlignmentOptions.Right);
            // The top-right pivot and anchors make the negative offset place the label 28 units
            // left of that corner and 22 units below it. Right alignment makes the text grow
            // leftwards.
            var verRt = verLbl.rectTransform;
            verRt.pivot = new Vector2(1f, 1f);
            verRt.anchorMax = verRt.anchorMin = new Vector2(1f, 1f);
            verRt.anchoredPosition = new Vector2(-28f, -22f);
            verRt.sizeDelta = new Vector2(560f, 36f);
        }

        // Big logo plate with subtle tilt + drop shadow.
        private void BuildLogo(Transform parent)
        {
            // The plate is rotated three degrees clockwise. The dot, shadow and title are its
            // children and share that tilt.
            var plate = UIKit.RoundedPanel("LogoPlate", parent, UITheme.Accent, 28);
            var plateRt = plate.rectTransform;
            UIKit.Place(plateRt,
                new Vector2(0.5f, 0.8f),
                new Vector2(900f, 230f));
            plateRt.localRotation = Quaternion.Euler(0f, 0f, -3f);

            // Small accent dot above the title.
            var dot = new GameObject("Drop", typeof(RectTransform), typeof(Image));
            // Anchored to the plate's top edge and moved 6 units up, so the circle straddles the
            // upper border.
            dot.transform.SetParent(plate.transform, false);
            var dotImg = dot.GetComponent<Image>();
            dotImg.sprite = UISprites.Circle();
            dotImg.color = UITheme.Primary;
            // Decoration only: it is not a raycast target, so it does not catch clicks.
            dotImg.raycastTarget = false;
            UIKit.Place(dotImg.rectTransform,
                new Vector2(0.5f, 1f),
                new Vector2(64f, 64f),
                new Vector2(0f, 6f));

            // Shadow text (offset, dark, alpha) + white main text on top.
            var shadow = UIKit.Label(
                "LogoShadow",
                plate.transform,
                "SPLASH SQUAD",
                72f,
                new Color(0f, 0f, 0f, 0.4f),
                TMPro.FontStyles.Bold,
                TMPro.TextAlignmentOptions.Center);
            // Same size as the title, offset 5 right and 5 down. It is built first so the title, a
            // later sibling, draws over it.
            UIKit.Place(shadow.rectTransform,
                new Vector2(0.5f, 0.5f),
                new Vector2(880f, 200f),
                new Vector2(5f, -5f));

            var main = UIKit.Label(
                "LogoWord",
                plate.transform,
                T("menu.title", "SPLASH SQUAD"),
                72f,
                UITheme.White,
                TMPro.FontStyles.Bold,
                TMPro.TextAlignmentOptions.Center);
            UIKit.Place(main.rectTransform,
                new Vector2(0.5f, 0.5f),
                new Vector2(880f, 200f));
        }

        /// <summary>
        /// Hides whichever other panels exist; the null checks cover panels that were never opened.
        /// </summary>
        private void ShowHome()
        {
            _homePanel!.SetActive(true);
            if (_playPanel != null) _playPanel.SetActive(false);
            if (_customizePanel != null) _customizePanel.SetActive(false);
            if (_onlinePanel != null) _onlinePanel.SetActive(false);
            FocusFirst(_homePanel);
        }

        private void ShowPlay()
        {
            // The first visit builds the panel. Later visits only reactivate it, so earlier
            // highlights and selections remain.
            if (_playPanel == null) BuildPlayPanel();
            _homePanel!.SetActive(false);
            _playPanel!.SetActive(true);
            FocusFirst(_playPanel);
        }

        private void ShowCustomize()
        {
            // Same lazy build as ShowPlay.
            if (_customizePanel == null) BuildCustomizePanel();
            _homePanel!.SetActive(false);
            _customizePanel!.SetActive(true);

            // Refreshes on every visit so the model and name follow the current selection, even if
            // it changed since the panel was built.
            RefreshPreview();
            FocusFirst(_customizePanel);
        }

        private void QuitGame()
        {
            Application.Quit();
        }


        // ---------- PLAY PANEL ----------
        private void BuildPlayPanel()
        {
            // Built at most once, by ShowPlay. Each helper below clears its image list first, so
            // the highlights address only this set of buttons.
            _playPanel = new GameObject("PlayPanel", typeof(RectTransform));
            _playPanel.transform.SetParent(_root!.transform, false);
            UIKit.Stretch(_playPanel.GetComponent<RectTransform>());

            var title = UIKit.Label(
                "PlayTitle",
                _playPanel.transform,
                T("menu.play", "PLAY"),
                52f,
                default,
                TMPro.FontStyles.Bold,
                TMPro.TextAlignmentOptions.Center);
            var titleRt = title.rectTransform;
            UIKit.Place(titleRt,
                new Vector2(0.5f, 0.95f),
                new Vector2(900f, 80f));

            // 1) Match length — 3 options: 10 / 20 / 30 min.
            BuildLengthSegmented(_playPanel.transform, 0.85f);

            // 2) Arena selector (Pool Day / Pentagon).
            BuildArenaSegmented(_playPanel.transform, anchorY: 0.73f);

            // 3) Bot difficulty (Off / Easy / Medium / Hard) + per-team bot count.
            BuildBotSegmented(_playPanel.transform, anchorY: 0.61f);
            // One row below difficulty, keeping the 0.12 step between rows used above.
            BuildBotCountRow(_playPanel.transform, anchorY: 0.49f);

            // 4) Play mode (Single / Online) as big cards.
            _modeFrames.Clear();
            _modeCardModes.Clear();
            // Both cards share one anchor and size. Offsets of -245 and +245 on 470-wide cards put
            // the inner edges 10 units either side of centre, which leaves a 20-unit gap.
            BuildModeCard(
                _playPanel.transform,
                new Vector2(0.5f, 0.34f),
                new Vector2(470f, 150f),
                new Vector2(-245f, 0f),
                "1P",
                T("menu.single", "Tek Oyuncu"),
                T("menu.single_sub", "Arenada tek başına / botlara karşı"),
                PlayMode.Single);
            BuildModeCard(
                _playPanel.transform,
                new Vector2(0.5f, 0.34f),
                new Vector2(470f, 150f),
                new Vector2(245f, 0f),
                "ON",
                T("menu.online", "Online"),
                T("menu.online_sub", "Oda kur/katıl · KIRMIZI vs MAVI"),
                PlayMode.Online);
            // Local co-op has no card of its own — fall back to single player.
            if (_playMode == PlayMode.Coop) _playMode = PlayMode.Single;
            // Applies the initial highlight so that one card already looks selected before any
            // click.
            HighlightMode(_playMode);

            // START button
            var confirm = UIKit.Button("BtnConfirmPlay", _playPanel.transform, T("menu.play", "PLAY"), UIKit.ButtonVariant.Primary, 40f);
            var confirmRt = confirm.GetComponent<RectTransform>();
            UIKit.Place(confirmRt,
                new Vector2(0.5f, 0.17f),
                new Vector2(520f, 104f));
            // Commits the selections and then acts on the chosen mode.
            confirm.onClick.AddListener(OnPlayConfirm);

            var back = UIKit.Button("BtnBackPlay", _playPanel.transform, T("menu.back", "Back"), UIKit.ButtonVariant.Secondary, 26f);
            var backRt = back.GetComponent<RectTransform>();
            // The bottom-left pivot and anchor place Back 28 units right of that corner and 22
            // units above it.
            backRt.pivot = new Vector2(0f, 0f);
            backRt.anchorMax = backRt.anchorMin = new Vector2(0f, 0f);
            backRt.anchoredPosition = new Vector2(28f, 22f);
            backRt.sizeDelta = new Vector2(180f, 64f);
            back.onClick.AddListener(ShowHome);
        }

        /// <summary>
        /// Arena and bot settings are written before the mode switch for every mode, Online
        /// included, where the match starts later through the network flow.
        /// </summary>
        private void OnPlayConfirm()
        {
            // Commit the selected arena so the next level load reads the right prefab.
            ArenaRoot.SelectedId = _selectedArena;

            // Commit the selected bot difficulty for the next match.
            BotSettings.Difficulty = _selectedBots;
            // Per-team bot counts for the next match.
            BotSettings.RedCount = _redBots;
            BotSettings.BlueCount = _blueBots;

            // There is no default branch: a value outside the three modes does nothing and the
            // menu stays open.
            switch (_playMode)
            {
                case PlayMode.Single: OnSingle(); break;
                case PlayMode.Coop:   OnCoop();   break;
                case PlayMode.Online: OpenOnlinePanel(); break;
            }
        }

        // 3 rounded segments (10/20/30 min) — visual segmented control.
        private void BuildLengthSegmented(Transform parent, float anchorY)
        {
            // The caption sits 0.052 of the screen height above its track; the arena, bot and
            // count rows use the same offset.
            var lbl = UIKit.Label("LenLabel", parent, T("menu.set_len", "MATCH LENGTH"), 20f, UITheme.TextMuted, TMPro.FontStyles.Bold, TMPro.TextAlignmentOptions.Center);
            UIKit.Place(lbl.rectTransform,
                new Vector2(0.5f, anchorY + 0.052f),
                new Vector2(700f, 40f));

            var track = UIKit.RoundedPanel("LenTrack", parent, UITheme.Panel(0.5f), 22, ring: true);
            var trackRt = track.rectTransform;
            UIKit.Place(trackRt,
                new Vector2(0.5f, anchorY),
                new Vector2(636f, 76f));

            // The layout group sizes the segments. On a 636-wide track with 8 padding each side
            // and two 8 gaps, each of the three buttons gets (636-16-16)/3, about 201 units.
            var horiz = track.gameObject.AddComponent<HorizontalLayoutGroup>();
            horiz.padding = new RectOffset(8, 8, 8, 8);
            horiz.spacing = 8f;
            horiz.childForceExpandWidth = true;
            horiz.childForceExpandHeight = true;
            horiz.childControlWidth = true;
            horiz.childControlHeight = true;

            // Options are in minutes, and each button stores seconds: 20 becomes 1200.
            int[] roundLengths = { 10, 20, 30 };
            _roundButtons.Clear();
            for (int i = 0; i < roundLengths.Length; i++)
            {
                var secs = roundLengths[i] * 60;
                // Copied on each iteration because a lambda would otherwise capture the shared
                // loop variable i and see its final value.
                int idx = i;
                var btn = UIKit.Button(
                    $"Seg{roundLengths[i]}",
                    track.transform,
                    $"{roundLengths[i]} min",
                    UIKit.ButtonVariant.Segment,
                    28f);
                // The button's Image is the segment fill that HighlightRound recolors.
                _roundButtons.Add(btn.GetComponent<Image>());
                btn.onClick.AddListener(() =>
                {
                    // The click only stores the value and moves the highlight; the service
                    // receives it later through ApplyRoundDuration.
                    _selectedSetSeconds = secs;
                    HighlightRound(idx);
                });
            }

            // Default: the service's current value (or the first option).
            var defIdx = Array.IndexOf(roundLengths, Mathf.RoundToInt(_selectedSetSeconds / 60f));
            // Seconds are rounded to minutes to find the button: 1200 gives 20, which is index 1.
            // A length such as 900 gives 15, which is not an option, so index -1 falls back to
            // highlighting 10 min while _selectedSetSeconds stays 900 until a segment is clicked.
            HighlightRound(defIdx < 0 ? 0 : defIdx);
        }

        /// <summary>
        /// The selected segment gets the selected fill and light-background text; the others get
        /// the unselected fill and primary text. An index outside the list, such as -1, leaves
        /// every segment unselected.
        /// </summary>
        private void HighlightRound(int idx)
        {
            for (int i = 0; i < _roundButtons.Count; i++)
            {
                bool sel = i == idx;
                _roundButtons[i].color = sel ? UITheme.BtnSelectedFill : UITheme.BtnUnselectedFill;
                // The label is looked up under the segment image, and a segment without one is
                // only recolored.
                var txt = _roundButtons[i].GetComponentInChildren<TextMeshProUGUI>();
                if (txt != null) txt.color = sel ? UITheme.TextOnLight : UITheme.TextPrimary;
            }
        }

        // Arena selector: 2 rounded segments (Pool Day / Pentagon).
        private void BuildArenaSegmented(Transform parent, float anchorY)
        {
            var lbl = UIKit.Label("ArenaLabel", parent, T("menu.arena", "ARENA"), 20f, UITheme.TextMuted, TMPro.FontStyles.Bold, TMPro.TextAlignmentOptions.Center);
            UIKit.Place(lbl.rectTransform,
                new Vector2(0.5f, anchorY + 0.052f),
                new Vector2(700f, 40f));

            var track = UIKit.RoundedPanel("ArenaTrack", parent, UITheme.Panel(0.5f), 22, ring: true);
            var trackRt = track.rectTransform;
            UIKit.Place(trackRt,
                new Vector2(0.5f, anchorY),
                new Vector2(720f, 76f));

            // Two segments on a 720-wide track with 8 padding each side and one 8 gap get
            // (720-16-8)/2 = 348 units each.
            var horiz = track.gameObject.AddComponent<HorizontalLayoutGroup>();
            horiz.padding = new RectOffset(8, 8, 8, 8);
            horiz.spacing = 8f;
            horiz.childForceExpandWidth = true;
            horiz.childForceExpandHeight = true;
            horiz.childControlWidth = true;
            horiz.childControlHeight = true;

            // Option order defines the button index that both the click handler and HighlightArena
            // use.
            var options = new (ArenaId arena, string label)[]
            {
                (ArenaId.PoolDay, T("menu.arena_poolday", "POOL DAY")),
                (ArenaId.PentagonPlayground, T("menu.arena_pentagon", "PENTAGON PLAYGROUND")),
            };

            _arenaButtons.Clear();
            // If the stored arena matches no option, the first segment is highlighted while
            // _selectedArena keeps its value.
            int defIdx = 0;
            for (int i = 0; i < options.Length; i++)
            {
                var arena = options[i].arena;
                int idx = i;
                var btn = UIKit.Button(
                    $"SegArena{i}",
                    track.transform,
                    options[i].label,
                    UIKit.ButtonVariant.Segment,
                    22f);
                var txt = btn.GetComponentInChildren<TextMeshProUGUI>();
                if (txt != null)
                {
                    // Auto sizing between 12 and 22 lets a long arena name shrink to fit its
                    // segment instead of overflowing it.
                    txt.enableAutoSizing = true;
                    txt.fontSizeMin = 12f;
                    txt.fontSizeMax = 22f;
                    // Stretched with a 10-unit inset so the text keeps a margin inside the
                    // segment.
                    UIKit.Stretch(txt.rectTransform, 10f);
                }
                _arenaButtons.Add(btn.GetComponent<Image>());
                btn.onClick.AddListener(() =>
                {
                    _selectedArena = arena;
                    HighlightArena(idx);
                });
                // Finds the segment for the arena carried over from the previous session.
                if (arena == _selectedArena) defIdx = i;
            }
            HighlightArena(defIdx);
        }

        private void HighlightArena(int idx)
        {
            for (int i = 0; i < _arenaButtons.Count; i++)
            {
                bool sel = i == idx;
                _arenaButtons[i].color = sel ? UITheme.BtnSelectedFill : UITheme.BtnUnselectedFill;
                var txt = _arenaButtons[i].GetComponentInChildren<TextMeshProUGUI>();
                if (txt != null) txt.color = sel ? UITheme.TextOnLight : UITheme.TextPrimary;
            }
        }

        // Bot difficulty selector: Off / Easy / Medium / Hard segmented row.
        private void BuildBotSegmented(Transform parent, float anchorY)
        {
            var lbl = UIKit.Label("BotLabel", parent, T("menu.bots", "BOTLAR"), 20f, UITheme.TextMuted, TMPro.FontStyles.Bold, TMPro.TextAlignmentOptions.Center);
            UIKit.Place(lbl.rectTransform,
                new Vector2(0.5f, anchorY + 0.052f),
                new Vector2(700f, 40f));

            var track = UIKit.RoundedPanel("BotTrack", parent, UITheme.Panel(0.5f), 22, ring: true);
            var trackRt = track.rectTransform;
            UIKit.Place(trackRt,
                new Vector2(0.5f, anchorY),
                new Vector2(720f, 76f));

            // Four segments on a 720-wide track with 8 padding each side and three 8 gaps get
            // (720-16-24)/4 = 170 units each.
            var horiz = track.gameObject.AddComponent<HorizontalLayoutGroup>();
            horiz.padding = new RectOffset(8, 8, 8, 8);
            horiz.spacing = 8f;
            horiz.childForceExpandWidth = true;
            horiz.childForceExpandHeight = true;
            horiz.childControlWidth = true;
            horiz.childControlHeight = true;

            var options = new (BotDifficulty diff, string label)[]
            {
                (BotDifficulty.Off,    T("menu.bots_off",    "KAPALI")),
                (BotDifficulty.Easy,   T("menu.bots_easy",   "EASY")),
                (BotDifficulty.Medium, T("menu.bots_med",    "MEDIUM")),
                (BotDifficulty.Hard,   T("menu.bots_hard",   "HARD")),
            };

            _botButtons.Clear();
            int defIdx = 0;
            for (int i = 0; i < options.Length; i++)
            {
                var diff = options[i].diff;
                int idx = i;
                var btn = UIKit.Button(
                    $"SegBot{i}",
                    track.transform,
                    options[i].label,
                    UIKit.ButtonVariant.Segment,
                    22f);
                var txt = btn.GetComponentInChildren<TextMeshProUGUI>();
                if (txt != null)
                {
                    txt.enableAutoSizing = true;
                    txt.fontSizeMin = 12f;
                    txt.fontSizeMax = 22f;
                    UIKit.Stretch(txt.rectTransform, 10f);
                }
                _botButtons.Add(btn.GetComponent<Image>());
                btn.onClick.AddListener(() =>
                {
                    _selectedBots = diff;
                    HighlightBots(idx);
                    // Changing difficulty also shows or hides the count row, so choosing Off hides
                    // the counters at once.
                    UpdateBotCountVisibility();
                });
                // Same carry-over default as the arena row; a difficulty that matches no option
                // highlights Off at index 0.
                if (diff == _selectedBots) defIdx = i;
            }
            HighlightBots(defIdx);
        }

        /// <summary>
        /// Same recoloring rule as HighlightRound, applied to the difficulty segments.
        /// </summary>
        private void HighlightBots(int idx)
        {
            for (int i = 0; i < _botButtons.Count; i++)
            {
                bool sel = i == idx;
                _botButtons[i].color = sel ? UITheme.BtnSelectedFill : UITheme.BtnUnselectedFill;
                var txt = _botButtons[i].GetComponentInChildren<TextMeshProUGUI>();
                if (txt != null) txt.color = sel ? UITheme.TextOnLight : UITheme.TextPrimary;
            }
        }

        // Per-team bot counter. Hidden when difficulty is Off.
        private void BuildBotCountRow(Transform parent, float anchorY)
        {
            // A full-screen container holds the caption and both counters. Hiding this one object
            // hides the whole row, and the children still anchor relative to the screen.
            _botCountRow = new GameObject("BotCountRow", typeof(RectTransform));
            _botCountRow.transform.SetParent(parent, false);
            UIKit.Stretch(_botCountRow.GetComponent<RectTransform>());
            var p = _botCountRow.transform;

            var lbl = UIKit.Label("BotCountLabel", p, T("menu.bot_counts", "BOT SAYISI"), 20f, UITheme.TextMuted, TMPro.FontStyles.Bold, TMPro.TextAlignmentOptions.Center);
            UIKit.Place(lbl.rectTransform, new Vector2(0.5f, anchorY + 0.052f), new Vector2(700f, 40f));

            // Getter and setter delegates let one builder drive either team's field. The red
            // counter sits 190 units left of centre and the blue one 190 units right.
            BuildBotCounter(p, anchorY, xOffset: -190f, T("menu.team_red", "KIRMIZI"), UITheme.TeamRed, () => _redBots, v => _redBots = v);
            BuildBotCounter(p, anchorY, xOffset: +190f, T("menu.team_blue", "MAVI"), UITheme.TeamBlue, () => _blueBots, v => _blueBots = v);

            // Initial visibility follows the difficulty already selected.
            UpdateBotCountVisibility();
        }

        private void UpdateBotCountVisibility()
        {
            // Counts stay in their fields while the row is hidden and are still written to
            // BotSettings in OnPlayConfirm.
            if (_botCountRow != null) _botCountRow.SetActive(_selectedBots != BotDifficulty.Off);
        }

        private void BuildBotCounter(Transform parent, float anchorY, float xOffset,
            string teamName, Color teamColor, Func<int> get, Action<int> set)
        {
            // All four parts share one anchor, and offsets arrange them: the name 28 above, the
            // value at -8, and minus and plus 74 to either side of the value.
            var anchor = new Vector2(0.5f, anchorY);
            var name = UIKit.Label("Team_" + teamName, parent, teamName, 22f, teamColor,
                TMPro.FontStyles.Bold, TMPro.TextAlignmentOptions.Center);
            UIKit.Place(name.rectTransform, anchor, new Vector2(150f, 30f), new Vector2(xOffset, 28f));

            // Shows the count at build time; after that only the two buttons update it.
            var value = UIKit.Label("Val_" + teamName, parent, get().ToString(), 34f,
                UITheme.TextPrimary, TMPro.FontStyles.Bold, TMPro.TextAlignmentOptions.Center);
            UIKit.Place(value.rectTransform, anchor, new Vector2(64f, 50f), new Vector2(xOffset, -8f));

            var minus = UIKit.Button("Minus_" + teamName, parent, "-", UIKit.ButtonVariant.Secondary, 40f);
            UIKit.Place(minus.GetComponent<RectTransform>(), anchor, new Vector2(56f, 56f), new Vector2(xOffset - 74f, -8f));
            minus.onClick.AddListener(() =>
            {
                // Clamped to 0..MaxPerTeam: minus at 0 stays at 0, and plus at MaxPerTeam stays
                // there.
                var v = Mathf.Clamp(get() - 1, 0, BotSettings.MaxPerTeam);
                set(v);
                // Set from the clamped value, so the label matches the stored field.
                value.text = v.ToString();
            });

            var plus = UIKit.Button("Plus_" + teamName, parent, "+", UIKit.ButtonVariant.Secondary, 34f);
            UIKit.Place(plus.GetComponent<RectTransform>(), anchor, new Vector2(56f, 56f), new Vector2(xOffset + 74f, -8f));
            plus.onClick.AddListener(() =>
            {
                var v = Mathf.Clamp(get() + 1, 0, BotSettings.MaxPerTeam);
                set(v);
                value.text = v.ToString();
            });
        }

        // One mode card: icon tile + title/subtitle, clickable as a whole.
        private void BuildModeCard(Transform parent, Vector2 anchor, Vector2 size, Vector2 offset,
            string icon, string title, string subtitle, PlayMode mode)
        {
            // A rounded Image whose fill HighlightMode changes. HighlightMode also looks under it
            // for a child named Outline to recolor.
            var frame = UIKit.RoundedPanel($"Card_{mode}", parent, UITheme.Panel(0.55f), 20, ring: true);
            var frameRt = frame.rectTransform;
            UIKit.Place(frameRt, anchor, size, offset);
            // Frame and mode are added at the same index of the parallel lists.
            _modeFrames.Add(frame);
            _modeCardModes.Add(mode);

            // A Button on the frame makes the whole card clickable. Transition None leaves its
            // colors to HighlightMode.
            var click = frame.gameObject.AddComponent<Button>();
            click.transition = Selectable.Transition.None;
            frame.gameObject.AddComponent<UIKit.ButtonFx>();
            // The click only stores the mode and moves the highlight; nothing starts until PLAY
            // calls OnPlayConfirm.
            click.onClick.AddListener(() =>
            {
                _playMode = mode;
                HighlightMode(mode);
            });

            // Icon tile (left) — the card itself owns the clicks.
            var tile = UIKit.RoundedPanel("Icon", frame.transform, UITheme.PrimaryDeep, 14);
            // The tile ignores raycasts, so clicks on it reach the card's Button.
            tile.raycastTarget = false;
            var tileRt = tile.rectTransform;
            // The left-middle pivot and anchor place the 80x80 tile 18 units in from the card's
            // left edge.
            tileRt.pivot = new Vector2(0f, 0.5f);
            tileRt.anchorMax = tileRt.anchorMin = new Vector2(0f, 0.5f);
            tileRt.anchoredPosition = new Vector2(18f, 0f);
            tileRt.sizeDelta = new Vector2(80f, 80f);
            var iconTxt = UIKit.Label("IconText", tile.transform, icon, 30f, UITheme.White,
                TMPro.FontStyles.Bold, TMPro.TextAlignmentOptions.Center);
            UIKit.Stretch(iconTxt.rectTransform);

            var t = UIKit.Label("Title", frame.transform, title, 28f, UITheme.TextPrimary,
                TMPro.FontStyles.Bold, TMPro.TextAlignmentOptions.Left);
            // Auto sizing from 28 down to 16 lets a long title shrink to fit its area.
            t.enableAutoSizing = true;
            t.fontSizeMin = 16f;
            t.fontSizeMax = 28f;
            var tRt = t.rectTransform;
            // The title fills the top half of the card and the subtitle the bottom half. Both
            // start 116 units from the left, past the tile's 18 plus 80 and an 18-unit gap, and
            // stop 14 units short of the right edge.
            tRt.anchorMin = new Vector2(0f, 0.5f);
            tRt.anchorMax = new Vector2(1f, 1f);
            tRt.offsetMin = new Vector2(116f, 0f);
            tRt.offsetMax = new Vector2(-14f, -12f);

            var s = UIKit.Label("Sub", frame.transform, subtitle, 20f, UITheme.TextOnLight,
                TMPro.FontStyles.Normal, TMPro.TextAlignmentOptions.Left);
            // Wrapping lets the subtitle break into several lines within its half of the card.
            s.textWrappingMode = TMPro.TextWrappingModes.Normal;
            var sRt = s.rectTransform;
            sRt.anchorMin = new Vector2(0f, 0f);
            sRt.anchorMax = new Vector2(1f, 0.5f);
            sRt.offsetMin = new Vector2(116f, 12f);
            sRt.offsetMax = new Vector2(-14f, 0f);
        }

        /// <summary>
        /// The selected card gets a 0.85 panel fill and the highlight outline; the others get 0.45
        /// and the plain outline. The index check treats a frame beyond the mode list as unselected
        /// instead of throwing.
        /// </summary>
        private void HighlightMode(PlayMode mode)
        {
            for (int i = 0; i < _modeFrames.Count; i++)
            {
                bool sel = i < _modeCardModes.Count && _modeCardModes[i] == mode;
                _modeFrames[i].color = sel ? UITheme.Panel(0.85f) : UITheme.Panel(0.45f);
                // If the Outline child or its Image is missing, only the fill changes.
                var hl = _modeFrames[i].transform.Find("Outline");
                if (hl != null && hl.TryGetComponent(out Image ring))
                    ring.color = sel ? UITheme.Highlight : UITheme.Outline;
            }
        }

        /// <summary>
        /// Pushes the chosen seconds to the match service just before a local start or a host or
        /// join request; without a service the choice is not applied.
        /// </summary>
        private void ApplyRoundDuration()
        {
            if (_match != null) _match.SetDuration = _selectedSetSeconds;
        }

        // ---------- CUSTOMIZE PANEL ----------
        private void BuildCustomizePanel()
        {
            // Character selection screen: 3D preview with the selected name, prev/next and a swatch row.
            _customizePanel = new GameObject("CharacterPanel", typeof(RectTransform));
            // Built once by ShowCustomize. The preview rig it creates lives outside the canvas,
            // and Close destroys it separately.
            _customizePanel.transform.SetParent(_root!.transform, false);
            UIKit.Stretch(_customizePanel.GetComponent<RectTransform>());

            var title = UIKit.Label(
                "CharTitle",
                _customizePanel.transform,
                T("menu.select_character", "SELECT CHARACTER"),
                52f,
                default,
                TMPro.FontStyles.Bold,
                TMPro.TextAlignmentOptions.Center);
            var titleRt = title.rectTransform;
            UIKit.Place(titleRt, new Vector2(0.5f, 0.91f), new Vector2(1100f, 90f));

            // Drag-to-rotate preview + selected character name.
            BuildPreview(_customizePanel.transform);
            // The starting name comes from the selection service and is empty when there is no
            // service or no matching option.
            _charNameLabel = UIKit.Label("CharName", _customizePanel.transform, CurrentCharacterName(),
                34f, UITheme.Primary, TMPro.FontStyles.Bold, TMPro.TextAlignmentOptions.Center);
            UIKit.Place(_charNameLabel.rectTransform, new Vector2(0.5f, 0.28f), new Vector2(700f, 50f));

            // Character picker — cycle one at a time.
            if (_sel != null && _sel.Options != null && _sel.Options.Count > 1)
            {
                // Arrows exist only with at least two characters. The -360 and +360 offsets place
                // them either side of the 460-wide preview card, at its height.
                var prev = UIKit.Button("BtnPrev", _customizePanel.transform, "<", UIKit.ButtonVariant.Secondary, 48f);
                UIKit.Place(prev.GetComponent<RectTransform>(), new Vector2(0.5f, 0.58f), new Vector2(96f, 96f),
                    new Vector2(-360f, 0f));
                prev.onClick.AddListener(() => CycleCharacter(-1));
                var next = UIKit.Button("BtnNext", _customizePanel.transform, ">", UIKit.ButtonVariant.Secondary, 48f);
                UIKit.Place(next.GetComponent<RectTransform>(), new Vector2(0.5f, 0.58f), new Vector2(96f, 96f),
                    new Vector2(360f, 0f));
                next.onClick.AddListener(() => CycleCharacter(+1));
            }

            // Swatch row for slot 0, the only slot this menu edits; it is skipped when there are
            // no options.
            BuildCharacterRow(slot: 0, anchorY: 0.19f, parent: _customizePanel.transform);

            var confirm = UIKit.Button(
                "BtnConfirm",
                _customizePanel.transform,
                T("menu.confirm", "CONFIRM"),
                UIKit.ButtonVariant.Primary,
                34f);
            var btnRt = confirm.GetComponent<RectTransform>();
            UIKit.Place(btnRt,
                new Vector2(0.5f, 0.08f),
                new Vector2(360f, 86f));
            // Confirm and Back both return home. Each swatch or arrow click has already applied
            // the selection through the service, so nothing is left to commit.
            confirm.onClick.AddListener(ShowHome);
            var back = UIKit.Button("BtnBackChar", _customizePanel.transform, T("menu.back", "Back"), UIKit.ButtonVariant.Secondary, 26f);
            var backRt = back.GetComponent<RectTransform>();
            backRt.pivot = new Vector2(0f, 0f);
            backRt.anchorMax = backRt.anchorMin = new Vector2(0f, 0f);
            backRt.anchoredPosition = new Vector2(28f, 22f);
            backRt.sizeDelta = new Vector2(180f, 64f);
            back.onClick.AddListener(ShowHome);
        }

        // Name of the currently selected character (preview label syncs alongside the model swap).
        private string CurrentCharacterName()
        {
            // Linear search by id over the options; returns empty when the selected id matches
            // none of them.
            if (_sel == null || _sel.Options == null) return string.Empty;
            int id = _sel.GetSelectedId(0);
            foreach (var o in _sel.Options) if (o.Id == id) return o.DisplayName;
            return string.Empty;
        }

        // Cycle one step backward (−1) / forward (+1) through the roster for slot 0 and swap the preview in place.
        private void CycleCharacter(int dir)
        {
            // Finds the current option's index and steps it by dir with wraparound. It then
            // updates the service, the swatch highlight, the preview and the name.
            if (_sel == null || _sel.Options == null || _sel.Options.Count == 0) return;
            var opts = _sel.Options;
            int cur = _sel.GetSelectedId(0);
            int idx = 0;
            // If the selected id is not among the options, stepping starts from index 0.
            for (int i = 0; i < opts.Count; i++) if (opts[i].Id == cur) { idx = i; break; }
            // Adding Count before the modulo keeps the result non-negative, because C# % keeps the
            // sign of the dividend. With 3 options, index 0 and dir -1 give (0-1+3)%3 = 2, the
            // last option; index 2 and dir +1 give 0.
            idx = (idx + dir + opts.Count) % opts.Count;
            int next = opts[idx].Id;

            _sel.Select(0, next);
            HighlightSwatch(0, next);
            RefreshPreview();
            // Takes the name straight from the option; RefreshPreview above writes the same name
            // through CurrentCharacterName when the rig is built.
            if (_charNameLabel != null) _charNameLabel.text = opts[idx].DisplayName;
        }

        // Build the preview rig (once) and show its render texture on a RawImage.
        private void BuildPreview(Transform parent)
        {
            // The rig object is created at most once and is not parented to the canvas.
            if (_preview == null)
            {
                var rigGo = new GameObject("CharPreviewRig");
                _preview = rigGo.AddComponent<CharacterPreviewRig>();
            }

            // Prefer the roster's selected visual prefab over the live player's.
            if (_roster != null && _roster.Count > 0)
            {
                // Without a selection service, the roster's id 0 is previewed.
                int id = _sel != null ? _sel.GetSelectedId(0) : 0;
                _preview.SetCharacter(_roster.Prefab(id), _roster.VisualScale, _roster.LocomotionController);
            }
            else
            {
                // Fallback: live player visuals.
                var player = GameObject.FindWithTag("Player");
                // The fallback looks for an object tagged Player with a child named Visuals. If
                // either is missing, nothing is built.
                var visuals = player != null ? player.transform.Find("Visuals") : null;
                if (visuals != null) _preview.Build(visuals.gameObject);
            }

            // When neither source builds the rig, no preview card is added and the panel shows
            // only the title, name, picker and buttons.
            if (!_preview.IsBuilt) return;

            var card = UIKit.RoundedPanel("PreviewCard", parent, UITheme.Panel(0.85f), 26, ring: true);
            UIKit.Place(card.rectTransform, new Vector2(0.5f, 0.58f), new Vector2(460f, 600f));

            var imgGo = new GameObject("PreviewImage", typeof(RectTransform), typeof(RawImage));
            imgGo.transform.SetParent(card.transform, false);
            var raw = imgGo.GetComponent<RawImage>();
            // Shows the rig's render texture, inset 12 units inside the card.
            raw.texture = _preview.Texture;
            UIKit.Stretch(imgGo.GetComponent<RectTransform>(), 12f);

            // Drag-to-rotate on the preview (yaw around the character's vertical axis).
            var dragger = imgGo.AddComponent<PreviewDragger>();
            // The dragger keeps a reference to this rig; Close destroys the rig itself.
            dragger.Init(_preview);
        }

        // Refresh the preview model for the selected character (prefab swap — not just material tint).
        private void RefreshPreview()
        {
            // Does nothing until BuildPreview has produced a built rig, and in that case the name
            // label is not updated either.
            if (_preview == null || !_preview.IsBuilt) return;
            // A preview built from the player's visuals is left unchanged here; only roster-based
            // previews swap prefabs.
            if (_roster != null && _roster.Count > 0 && _sel != null)
            {
                int id = _sel.GetSelectedId(0);
                _preview.SetCharacter(_roster.Prefab(id), _roster.VisualScale, _roster.LocomotionController);
            }
            if (_charNameLabel != null) _charNameLabel.text = CurrentCharacterName();
        }

        // Character selection row — a rounded swatch per roster character. Skipped when the
        // selection service has no options.
        private void BuildCharacterRow(int slot, float anchorY, Transform? parent = null, float xCenter = 0.5f)
        {
            if (_sel == null) return;
            var options = _sel.Options;
            if (options == null || options.Count == 0) return;

            // With no parent given, the row goes directly under the canvas root.
            var host = parent != null ? parent : _root!.transform;
            float spacing = 164f;
            // The row is centred on xCenter, and a 164 spacing with 150-wide frames leaves 14-unit
            // gaps. For 4 options, startX = -(3*164)/2 = -246, giving offsets -246, -82, 82 and
            // 246.
            float startX = -((options.Count - 1) * spacing) * 0.5f;
            var frames = new List<Image>(options.Count);
            for (int i = 0; i < options.Count; i++)
            {
                var option = options[i];
                int optId = option.Id;
                // The frame starts fully transparent and acts as the highlight border, which
                // HighlightSwatch colors for the selected option.
                var frame = UIKit.RoundedPanel($"Sw{slot}_{i}_Frame", host, new Color(1f, 1f, 1f, 0f), 16, ring: false);
                // The frame ignores raycasts, so clicks go to the swatch button inside it.
                frame.raycastTarget = false;
                UIKit.Place(frame.rectTransform, new Vector2(xCenter, anchorY), new Vector2(150f, 78f),
                    new Vector2(startX + i * spacing, 0f));
                frames.Add(frame);

                var sw = UIKit.RoundedPanel($"Sw{slot}_{i}", frame.transform, UITheme.Panel(0.7f), 14);
                // Inset by 6, so a colored frame shows as a 6-unit border around the swatch.
                UIKit.Stretch(sw.rectTransform, 6f);
                var btn = sw.gameObject.AddComponent<Button>();
                // No transition: the selection state is shown only through the frame color.
                btn.transition = Selectable.Transition.None;
                sw.gameObject.AddComponent<UIKit.ButtonFx>();

                var name = UIKit.Label(
                    $"Sw{slot}_{i}_Name",
                    sw.transform,
                    option.DisplayName,
                    22f,
                    UITheme.TextPrimary,
                    TMPro.FontStyles.Bold,
                    TMPro.TextAlignmentOptions.Center);
                UIKit.Stretch(name.rectTransform, 4f);

                btn.onClick.AddListener(() =>
                {
                    // _sel was non-null when the row was built. The click selects this option for
                    // the slot, then updates the highlight and the preview.
                    _sel.Select(slot, optId);
                    HighlightSwatch(slot, optId);
                    RefreshPreview();
                });
            }

            // Replaces any earlier frame list for this slot.
            _swatchFrames[slot] = frames;
            // The initial highlight follows the service's current selection.
            HighlightSwatch(slot, _sel.GetSelectedId(slot));
        }

        private void HighlightSwatch(int slot, int selectedId)
        {
            // Does nothing for a slot whose row was never built. Frame i is compared with
            // options[i], so the options are expected to keep their build-time order. The loop
            // stops at the shorter of the two lists.
            if (!_swatchFrames.TryGetValue(slot, out var frames) || _sel == null) return;
            var options = _sel.Options;
            for (int i = 0; i < frames.Count && i < options.Count; i++)
            {
                bool selected = options[i].Id == selectedId;
                // Unselected frames go back to fully transparent.
                frames[i].color = selected ? UITheme.Highlight : new Color(1f, 1f, 1f, 0f);
            }
        }

        // ---------- ONLINE PANEL ----------
        private void OpenOnlinePanel()
        {
            // Later opens only reactivate the panel, so the event subscriptions below happen once.
            if (_onlinePanel != null) { _onlinePanel.SetActive(true); FocusFirst(_onlinePanel); return; }

            // A full-screen dimmed image behind the card. It covers the play panel, which stays
            // active underneath.
            _onlinePanel = new GameObject("OnlinePanel", typeof(RectTransform), typeof(Image));
            _onlinePanel.transform.SetParent(_root!.transform, false);
            UIKit.Stretch(_onlinePanel.GetComponent<RectTransform>());
            _onlinePanel.GetComponent<Image>().color = UITheme.PanelDim;

            var card = UIKit.RoundedPanel("OnlineCard", _onlinePanel.transform, UITheme.PanelSolid, 28, ring: true);
            var cardRt = card.rectTransform;
            UIKit.Place(cardRt, new Vector2(0.5f, 0.5f), new Vector2(760f, 860f));

            var title = UIKit.Label(
                "OnlineTitle",
                card.transform,
                T("menu.online_title", "ONLINE — PARTY CODE"),
                52f,
                default,
                TMPro.FontStyles.Bold,
                TMPro.TextAlignmentOptions.Center);
            var titleRt = title.rectTransform;
            UIKit.Place(titleRt,
                new Vector2(0.5f, 0.91f),
                new Vector2(700f, 80f));

            // Player nick (optional, limit 12); empty → default name at party join.
            var nickHint = UIKit.Label("NickCaption", card.transform,
                T("menu.nick_hint", "Takma adın (boş = P1, P2…)"), 20f, UITheme.TextMuted,
                TMPro.FontStyles.Normal, TMPro.TextAlignmentOptions.Center);
            UIKit.Place(nickHint.rectTransform,
                new Vector2(0.5f, 0.835f),
                new Vector2(560f, 32f));

            // The nick length limit comes from PlayerIdentity.MaxNickLength.
            _nickInput = CreateInputField(
                "NickInput", card.transform,
                T("menu.nick", "Nick"),
                InputField.ContentType.Standard, PlayerIdentity.MaxNickLength);
            var nickRt = _nickInput.GetComponent<RectTransform>();
            UIKit.Place(nickRt,
                new Vector2(0.5f, 0.77f),
                new Vector2(420f, 70f));
            // Prefills the nick stored by SaveNick on an earlier host or join; it is empty when
            // none is stored.
            _nickInput.text = PlayerPrefs.GetString("player.nick", string.Empty);

            // HOST A PARTY (creates party code and enters lobby)
            var host = UIKit.Button("BtnHost", card.transform, T("menu.host", "Host a Party"), UIKit.ButtonVariant.Primary, 34f);
            var hostRt = host.GetComponent<RectTransform>();
            UIKit.Place(hostRt,
                new Vector2(0.5f, 0.665f),
                new Vector2(560f, 88f));
            host.onClick.AddListener(OnHost);
            _hostButton = host;

            var or = UIKit.Label("Or", card.transform, T("menu.or", "— or join with a code —"), 20f, UITheme.TextMuted,
                TMPro.FontStyles.Normal, TMPro.TextAlignmentOptions.Center);
            UIKit.Place(or.rectTransform,
                new Vector2(0.5f, 0.575f),
                new Vector2(560f, 36f));

            // CODE INPUT + JOIN BUTTON (legacy InputField)
            _codeInput = CreateInputField(
                "CodeInput", card.transform,
                T("menu.code_hint", "Enter 6-digit code"),
                InputField.ContentType.IntegerNumber, PartyCode.Length);
            var codeRt = _codeInput.GetComponent<RectTransform>();
            UIKit.Place(codeRt,
                new Vector2(0.5f, 0.5f),
                new Vector2(420f, 80f));

            var join = UIKit.Button("BtnJoin", card.transform, T("menu.join", "Join"), UIKit.ButtonVariant.Primary, 34f);
            var joinRt = join.GetComponent<RectTransform>();
            UIKit.Place(joinRt,
                new Vector2(0.5f, 0.40f),
                new Vector2(560f, 88f));
            join.onClick.AddListener(OnJoin);
            _joinButton = join;

            _onlineStatus = UIKit.Label(
                "OnlineStatus",
                card.transform,
                string.Empty,
                26f,
                UITheme.TextPrimary,
                TMPro.FontStyles.Bold,
                TMPro.TextAlignmentOptions.Center);
            var statusRt = _onlineStatus.rectTransform;
            UIKit.Place(statusRt,
                new Vector2(0.5f, 0.27f),
                new Vector2(680f, 100f));
            // Wrapping lets longer messages from the network service span several lines inside the
            // 680x100 box.
            _onlineStatus.textWrappingMode = TMPro.TextWrappingModes.Normal;

            var back = UIKit.Button("BtnBackOnline", card.transform, T("menu.back", "Back"), UIKit.ButtonVariant.Secondary, 28f);
            var backRt = back.GetComponent<RectTransform>();
            UIKit.Place(backRt,
                new Vector2(0.5f, 0.10f),
                new Vector2(320f, 76f));
            // Back only hides this overlay, so the play panel shows again. Subscriptions and any
            // pending request carry on.
            back.onClick.AddListener(() => _onlinePanel.SetActive(false));

            // Subscribe to session state and errors.
            if (_net != null)
            {
                // These handlers are removed in OnDestroy.
                _net.StateChanged += OnNetStateChanged;
                _net.ErrorRaised += OnNetError;
            }
            else
            {
                // Without a network service, OnHost and OnJoin return at once, and this text tells
                // the player why.
                SetStatus(T("menu.net_missing", "Network service unavailable."));
            }

            FocusFirst(_onlinePanel);
        }

        // Persist nick — empty value deletes the key.
        private void SaveNick()
        {
            if (_nickInput == null) return;
            // The sanitized nick is stored. If sanitizing leaves it empty, the key is deleted, so
            // the field starts blank next time.
            var nick = PlayerIdentity.SanitizeNick(_nickInput.text);
            if (string.IsNullOrEmpty(nick)) PlayerPrefs.DeleteKey("player.nick");
            else PlayerPrefs.SetString("player.nick", nick);
            // Writes the preferences to storage immediately instead of waiting for the application
            // to quit.
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Click handler for Host. The code returned by HostAsync decides the status text; lobby
        /// and in-game progress arrive later through OnNetStateChanged.
        /// </summary>
        private async void OnHost()
        {
            // _connecting drops repeated clicks while a request is in flight.
            if (_net == null || _connecting) return;
            // The nick is saved and the buttons are locked before the request starts.
            SaveNick();
            SetConnecting(true);
            // Round length for the new party.
            ApplyRoundDuration();
            SetStatus(T("menu.hosting", "Creating party..."));

            var code = await _net.HostAsync(CancellationToken.None);
            // Unity's overloaded equality makes a destroyed component compare equal to null. This
            // stops the method if Close ran during the await, for example after the session
            // reached InGame.
            if (this == null) return; // canvas destroyed
            if (code.IsValid)
            {
                // With a valid code the buttons stay disabled, and the host waits in the lobby
                // with the code shown.
                SetStatus(string.Format(T("menu.code_is", "Share this code: {0}"), code.Value));
            }
            else
            {
                // An invalid code only re-enables the buttons. The status keeps its last text,
                // including any message set by OnNetError.
                SetConnecting(false);
            }
        }

        private async void OnJoin()
        {
            if (_net == null || _connecting) return;

            // The input is parsed before any state changes. A missing field passes null to
            // TryParse, and a bad code only shows a message, leaving the buttons enabled.
            if (!PartyCode.TryParse(_codeInput != null ? _codeInput.text : null, out var code))
            {
                SetStatus(T("menu.bad_code", "Enter a valid 6-digit code."));
                return;
            }

            // Same ordering as OnHost: save the nick, lock the buttons and apply the round length
            // before sending the request.
            SaveNick();
            SetConnecting(true);
            ApplyRoundDuration();   // apply round duration on the joiner too
            SetStatus(string.Format(T("menu.joining", "Joining {0}..."), code.Value));

            // On success nothing more happens here, because the InGame state event closes the
            // menu. On failure the buttons return only if the component still exists.
            if (!await _net.JoinAsync(code, CancellationToken.None))
            {
                if (this != null) SetConnecting(false);
            }
        }

        private void SetConnecting(bool busy)
        {
            // The flag and the two buttons always change together, so the lockout shown matches
            // the guard used by OnHost and OnJoin.
            _connecting = busy;
            if (_hostButton != null) _hostButton.interactable = !busy;
            if (_joinButton != null) _joinButton.interactable = !busy;
        }

        private void OnNetStateChanged(NetworkSessionState state)
        {
            switch (state)
            {
                // Connecting needs no change; the status set by OnHost or OnJoin stays on screen.
                case NetworkSessionState.Connecting:
                    break;
                case NetworkSessionState.Lobby:
                    // Only the first Lobby or InGame event creates the badge, and only on the
                    // host; later calls return early.
                    EnsurePartyBadge();
                    SetStatus(T("menu.in_lobby", "In lobby — waiting for players..."));
                    break;
                case NetworkSessionState.InGame:
                    EnsurePartyBadge();
                    // Session connected — switch to online play and close the menu.
                    coopManager?.EnterOnlineMode();
                    // Destroys the canvas and this component. The badge stays because it is not
                    // under _root.
                    Close();
                    break;
                case NetworkSessionState.Failed:
                    SetStatus(T("menu.failed", "Connection failed."));
                    // Re-enables Host and Join so that the player can try again.
                    SetConnecting(false);
                    break;
            }
        }

        // Persistent party code badge, shown to the host only; lives on its own canvas
        // so it survives the menu closing.
        private void EnsurePartyBadge()
        {
            // Returns early if a badge already exists, there is no service, this player is not the
            // host, or the current code is invalid.
            if (_partyBadge != null || _net == null) return;
            if (_net.Role != NetworkRole.Host) return;
            var code = _net.CurrentCode;
            if (!code.IsValid) return;

            var badge = new GameObject(
                "PartyCodeBadge",
                typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            var canvas = badge.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Order 1500 draws the badge above the menu's 1000 while both exist.
            canvas.sortingOrder = 1500;
            var scaler = badge.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);

            var bg = UIKit.RoundedPanel("Bg", badge.transform, UITheme.Panel(0.82f), 14, ring: true);
            var bgRt = bg.rectTransform;
            // Anchored at bottom centre with a top pivot, so the 50-high panel spans from 90 down
            // to 40 units above the bottom of the screen.
            bgRt.anchorMax = bgRt.anchorMin = new Vector2(0.5f, 0f);
            bgRt.pivot = new Vector2(0.5f, 1f);
            bgRt.anchoredPosition = new Vector2(0f, 90f);
            bgRt.sizeDelta = new Vector2(380f, 50f);

            var txt = UIKit.Label("Code", bg.transform,
                string.Format(T("menu.party_badge", "PARTY CODE:  {0}"), code.Value),
                26f, UITheme.Highlight, TMPro.FontStyles.Bold, TMPro.TextAlignmentOptions.Center);
            UIKit.Stretch(txt.rectTransform);

            // Stored only once it is fully built. Close does not destroy it.
            _partyBadge = badge;
        }

        /// <summary>
        /// Shows the service's reason as it is; nothing appears until the online panel, and with it
        /// the status label, exists.
        /// </summary>
        private void OnNetError(string reason) => SetStatus(reason);

        private void SetStatus(string text)
        {
            if (_onlineStatus != null) _onlineStatus.text = text;
        }

        private void OnSingle()
        {
            // The round length is applied first so the local match starts with the chosen length.
            ApplyRoundDuration();
            if (coopManager != null) coopManager.StartSinglePlayer();
            Close();
        }

        private void OnCoop()
        {
            // Same order as OnSingle, but starting local co-op.
            ApplyRoundDuration();
            if (coopManager != null) coopManager.StartLocalCoop();
            Close();
        }

        /// <summary>
        /// Shared exit path: restores time, clears the click hook, then destroys the preview rig,
        /// the canvas and this component. Destroy takes effect at the end of the frame, so the rest
        /// of the calling handler still runs.
        /// </summary>
        private void Close()
        {
            // If the saved scale was zero or negative, as when the game was already paused while
            // the menu opened, play resumes at 1 instead of staying frozen.
            Time.timeScale = _prevTimeScale <= 0f ? 1f : _prevTimeScale;
            UIKit.OnAnyClick = null;                   // don't let the static hook outlive this canvas
            if (_preview != null)
            {
                // The rig lives outside _root, so destroying the canvas alone would leave it
                // behind.
                Destroy(_preview.gameObject);            // offscreen preview rig + its render texture
                _preview = null;
            }
            if (_root != null)
                Destroy(_root);
            // Destroying the component triggers OnDestroy, which clears the hook again and removes
            // the network handlers.
            Destroy(this);
        }

        // ---------- LEGACY INPUT/TEXT HELPERS ----------

        // Rounded container + an InputField wired from legacy Texts.
        private static InputField CreateInputField(string name, Transform parent, string placeholder,
            InputField.ContentType contentType, int charLimit)
        {
            // The rounded white panel is the field's background, and the InputField sits on the
            // same object.
            var panel = UIKit.RoundedPanel(name, parent, UITheme.White, 16);
            var go = panel.gameObject;
            var field = go.AddComponent<InputField>();
            field.contentType = contentType;
            field.characterLimit = charLimit;
            // Single-line, so Enter does not insert line breaks.
            field.lineType = InputField.LineType.SingleLine;

            // The placeholder is smaller and semi-transparent grey; the typed text is larger and
            // dark so it reads on the white panel.
            var ph = NewLegacyText(name + "_Placeholder", go.transform, placeholder, 34, new Color(0.3f, 0.34f, 0.42f, 0.7f));
            var txt = NewLegacyText(name + "_Text", go.transform, string.Empty, 40, UITheme.TextOnLight);
            // InputField draws typed text through textComponent and shows the placeholder only
            // while the field is empty.
            field.textComponent = txt;
            field.placeholder = ph;
            return field;
        }

        // Stretched legacy Text using the built-in runtime font.
        private static Text NewLegacyText(string name, Transform parent, string text, int size, Color color)
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(Text));
            go.transform.SetParent(parent, false);
            var t = go.GetComponent<Text>();
            // Legacy Text needs a font set explicitly; this loads Unity's built-in runtime font.
            t.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            t.text = text;
            t.fontSize = size;
            t.color = color;
            t.alignment = TextAnchor.MiddleCenter;
            // Stretched to its parent with a 12-unit inset, and centred by the alignment above.
            UIKit.Stretch(go.GetComponent<RectTransform>(), 12f);
            return t;
        }

        private static void EnsureEventSystem()
        {
            // Called once from BuildMenu, before any button exists.
            UIKit.EnsureEventSystem();
        }

        // Drag input on the preview — horizontal drag rotates the model
        // (yaw about the vertical axis).
        private sealed class PreviewDragger : MonoBehaviour, IDragHandler
        {
            /// <summary>
            /// Set by Init; drags do nothing until then.
            /// </summary>
            private CharacterPreviewRig? _rig;

            public void Init(CharacterPreviewRig rig) => _rig = rig;

            public void OnDrag(PointerEventData e)
            {
                // Only horizontal movement is used. Each pixel of drag adds half a unit of yaw
                // with the sign flipped, so dragging 20 pixels right adds -10. Drags reach this
                // handler because the RawImage beneath it is a raycast target by default.
                if (_rig != null) _rig.AddYaw(-e.delta.x * 0.5f);
            }
        }
    }
}
