/*
 * Holds the HUD's shared state, its lifecycle, the static entry points other code calls, and the
 * per-frame stat refresh. Whichever of Awake or Construct runs first builds the canvas once and
 * registers the static _instance; the static Notify, Push and Set methods forward to that instance
 * and do nothing while it is null. Construct receives the services, fills the stat cards and
 * subscribes to their events. OnDestroy removes the same handlers and clears the static instance
 * and chat relay. Update polls the water gauge, wetness, combat feedback, crosshair, results check
 * and chat each frame, then handles the standings key, the countdown settle and the restart keys.
 */
using System;
using System.Collections;
using JALMENIA.Core.Audio;
using JALMENIA.Core.Combat;
using JALMENIA.Core.HUD;
using JALMENIA.Core.Localization;
using JALMENIA.Core.Match;
using JALMENIA.Presentation.Combat;
using JALMENIA.Presentation.UI;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using VContainer;

namespace JALMENIA.Presentation.HUD
{
    /// <summary>
    /// In-game HUD: brand badge, water and weapon cards, prompt, health bar, round timer,
    /// hit/kill feedback, chat, spectate banner, standings, round results and the victory
    /// overlay. The whole Canvas is built from code. This part holds the fields, the
    /// lifecycle, the static entry points and the live stat refresh.
    /// </summary>
    public sealed partial class GameHUD : MonoBehaviour
    {
        // HUD palette — fixed visual constants.
        private static readonly Color HeartFull = new Color(0.92f, 0.15f, 0.18f, 1f);
        private static readonly Color HeartEmpty = new Color(0.22f, 0.08f, 0.09f, 1f);
        private static readonly Color TextMain = UITheme.TextPrimary;
        private static readonly Color PromptBg = UITheme.Panel(0.86f);
        private static readonly Color PromptText = UITheme.Highlight;
        private static readonly Color SnowTint = new Color(0.85f, 0.93f, 1f, 1f);
        private static readonly Color WaterTint = UITheme.Primary;
        private static readonly Color WaterEmpty = new Color(0.96f, 0.27f, 0.27f, 1f);
        private static readonly Color WetFlashColor = new Color(0.3f, 0.62f, 1f, 1f);   // blue wet
        private static readonly Color HitNormal = new Color(0.95f, 0.99f, 1f, 1f);
        private static readonly Color HitElim = new Color(1f, 0.84f, 0.18f, 1f);

        // Wetness/HP bar colors
        private static readonly Color HpFull = UITheme.Success;
        private static readonly Color HpLow = new Color(0.95f, 0.25f, 0.2f, 1f);
        private static readonly Color CrossOutline = new Color(0f, 0f, 0f, 0.8f);
        /// <summary>
        /// Hex colors without '#', inserted after '&lt;color=#' in the standings and kill-feed rich
        /// text.
        /// </summary>
        private static readonly string WinHex = "FFD43B";
        private static readonly string LossHex = "AAB7CC";
        private static readonly string ElimHex = "9BE7FF";

        private IThrowableService _throwables;
        private IHealthService _health;
        private IHUDService _hud;
        private ILocalizationService _loc;
        private IAudioService _audio;
        private IMatchService _match;

        // Stat cards
        private TextMeshProUGUI _weaponNameLabel;
        private TextMeshProUGUI _ammoText;
        private Image _weaponDot;
        private TextMeshProUGUI _waterPrefix;
        private RectTransform _waterFillRT;
        private Image _waterFill;
        private TextMeshProUGUI _waterCount;
        private ThrowController _throwCtrl;
        /// <summary>
        /// Three fixed slots. BuildStatsPanel lays out one circle per slot, and RefreshHearts
        /// colors the first count of them as full.
        /// </summary>
        private readonly Image[] _hearts = new Image[3];
        /// <summary>
        /// -2 matches neither the -1 "no gun" marker nor any ammo count, so the first
        /// UpdateWaterGauge always writes the label and colors.
        /// </summary>
        private int _lastWaterShown = -2;

        // Crosshair
        private RectTransform _crossRing;
        private float _crossBloom;
        /// <summary>
        /// Static, so the generated ring texture is built once and shared by every HUD instance.
        /// </summary>
        private static Sprite _crossRingSprite;

        // Wetness / health bar and its screen effects
        private Image _wetnessFill;
        private float _wetnessFillWidth;
        private TextMeshProUGUI _wetnessLabel;
        private PlayerWetness _wetnessRef;
        private RectTransform _wetnessPanel;
        private Image _wetFlash;
        private float _wetFlashAlpha;
        private float _lastWet01;
        /// <summary>
        /// Starts far past the 0.25 s punch window, so no punch or white flash plays on the first
        /// frame.
        /// </summary>
        private float _wetPunchT = 99f;
        private float _lastHp01 = 1f;
        /// <summary>
        /// int.MinValue never equals a shown value (-1 or 0..100), so the first update always
        /// writes the label.
        /// </summary>
        private int _lastHpShown = int.MinValue;   // last displayed HP 0..100
        private Image _hpVignette;
        private float _hpVignettePulse;
        private RawImage _soakDrips;
        private float _soakAlpha;
        private bool _wasSoaked;
        private TextMeshProUGUI _refillHint;

        // Spectate banner
        private GameObject _spectateBanner;
        private TextMeshProUGUI _spectateLabel;

        // Live feedback: central hit marker, top kill feed.
        private RectTransform _hitMarker;
        private Image[] _hitMarkerBars;
        private float _hitMarkerAlpha;
        private float _hitMarkerScale = 1f;
        private readonly TextMeshProUGUI[] _feed = new TextMeshProUGUI[FeedLines];
        private readonly float[] _feedAge = new float[FeedLines];

        // Chat toasts: 4 stacked lines (newest on top) + the compose pill.
        private readonly TextMeshProUGUI[] _chatToasts = new TextMeshProUGUI[ChatToastLines];
        private readonly CanvasGroup[] _chatToastGroups = new CanvasGroup[ChatToastLines];
        private readonly RectTransform[] _chatToastRects = new RectTransform[ChatToastLines];
        private readonly float[] _chatToastAge = new float[ChatToastLines];
        private TextMeshProUGUI _chatComposeLabel;
        private CanvasGroup _chatComposeGroup;
        private RectTransform _chatComposeRect;
        private bool _chatComposing;
        private readonly System.Text.StringBuilder _chatBuffer = new System.Text.StringBuilder(ChatMaxLen);
        /// <summary>
        /// Puts the last send far in the past, so the first message is never held back by the 0.8 s
        /// cooldown.
        /// </summary>
        private float _lastChatSentTime = -10f;

        /// <summary>
        /// The HUD that most recently built its canvas; every static entry point forwards to it.
        /// </summary>
        private static GameHUD _instance;

        // Connection status + ping chip
        private TextMeshProUGUI _pingLabel;
        /// <summary>
        /// Like _lastHpShown, this guarantees the first ping is always applied.
        /// </summary>
        private int _lastPingShown = int.MinValue;
        private RectTransform _connPanel;
        private TextMeshProUGUI _connLabel;

        private Transform _canvasRoot;

        // Match bar, winner banner, countdown
        private TextMeshProUGUI _timerLabel;
        private TextMeshProUGUI _blueWinsText;
        private TextMeshProUGUI _redWinsText;
        private GameObject _blueSide;
        private GameObject _redSide;
        private CanvasGroup _winnerGroup;
        private RectTransform _winnerRoot;
        private TextMeshProUGUI _winnerCaption;
        private Image _winnerChip;
        private TextMeshProUGUI _winnerChipText;
        private Coroutine _winnerAnim;
        private CanvasGroup _countGroup;
        private TextMeshProUGUI _countLabel;
        private int _lastCount = -1;

        // Round results
        private CanvasGroup _resultsGroup;
        private TextMeshProUGUI _resultsTitle;
        private TextMeshProUGUI _resultsBody;
        private Image _resultsGlowOuter;
        private Image _resultsGlowInner;
        private bool _resultsShown;
        /// <summary>
        /// Cached match state, written by OnMatchStateChanged and seeded in Construct. The timer
        /// and score code read this copy.
        /// </summary>
        private MatchState _matchState;

        // Standings overlay
        private CanvasGroup _standingsGroup;
        private TextMeshProUGUI _redColHead;
        private TextMeshProUGUI _blueColHead;
        private TextMeshProUGUI _redColBody;
        private TextMeshProUGUI _blueColBody;
        private TextMeshProUGUI _standingsFootnote;
        private bool _standingsOpen;

        // Prompt, fade, breath, victory
        private CanvasGroup _promptGroup;
        private TextMeshProUGUI _promptLabel;
        private Image _fadeOverlay;
        private CanvasGroup _breathGroup;
        private Image _breathFill;
        private float _breathFillWidth;
        private CanvasGroup _victoryGroup;
        private TextMeshProUGUI _victoryTitle;
        private TextMeshProUGUI _victorySubtitle;
        private TextMeshProUGUI _victoryHint;
        private bool _victoryVisible;
        private Coroutine _promptFade;
        private Coroutine _victoryFade;
        /// <summary>
        /// Lets EnsureCanvas run from both Awake and Construct while building the canvas only once.
        /// </summary>
        private bool _canvasBuilt;

        private const int FeedLines = 4;                  // visible kill-feed rows (older entries age out)
        private const int ChatToastLines = 4;             // log lines stacked above the compose pill
        private const float ChatToastHold = 4f;           // stay readable
        private const float ChatToastFade = 0.7f;         // then a short fade so the log never lingers
        private const float ChatSendCooldown = 0.8f;      // client spam guard
        private const int ChatMaxLen = 32;                // max chat message length

        // Chat layout (bottom-left)
        private const float ChatX = 26f, ChatBottom = 26f;
        /// <summary>
        /// The compose pill sits 26 units up. Toasts start at 26 + 44 + 8 = 78 and step 36 upward,
        /// so toast 3 sits at 186.
        /// </summary>
        private const float ChatComposeH = 44f, ChatLineH = 36f, ChatGap = 8f, ChatMaxWidth = 720f;

        // Standings table column stops
        private const string ColW = "<pos=48%>", ColL = "<pos=64%>", ColE = "<pos=80%>";
        /// <summary>
        /// Red bold X with a trailing space, placed before the names of players who are out.
        /// </summary>
        private const string OutMark = "<color=#FF5A5A><b>X</b></color> ";

        /// <summary>
        /// Static, so callers need no HUD reference. A call made before any HUD has built its
        /// canvas, or after it was destroyed, is dropped.
        /// </summary>
        public static void NotifyLocalHit(bool eliminated, string victimName = null)
        {
            if (_instance != null) _instance.ShowHitMarker(eliminated, victimName);
        }

        /// <summary>Remote kill line ("attacker → victim", names in team colors).</summary>
        public static void PushKillFeed(string attacker, Team attackerTeam, string victim, Team victimTeam)
        {
            if (_instance != null) _instance.ShowKillFeed(attacker, attackerTeam, victim, victimTeam);
        }

        /// <summary>
        /// Null or empty names become "?". The line goes in with white as the base color, so only
        /// the tagged names and the arrow carry color.
        /// </summary>
        private void ShowKillFeed(string attacker, Team attackerTeam, string victim, Team victimTeam)
        {
            // Names in their team color; the arrow stays elimination-tinted.
            string a = string.IsNullOrEmpty(attacker) ? "?" : attacker;
            string v = string.IsNullOrEmpty(victim) ? "?" : victim;
            PushFeed($"<color=#{KillNameHex(attackerTeam)}>{a}</color> <color=#{ElimHex}>→</color> <color=#{KillNameHex(victimTeam)}>{v}</color>", Color.white);
        }

        /// <summary>
        /// Team.None gets a fixed light gray; any other team uses its palette color as hex.
        /// </summary>
        private static string KillNameHex(Team t)
        {
            // No team = neutral light gray.
            return t == Team.None ? "E6ECF5" : Hex(TeamPalette.Of(t));
        }

        /// <summary>Name of the player being spectated. null/empty = spectate finished.</summary>
        public static void SetSpectateName(string watchedName)
        {
            if (_instance != null) _instance.ApplySpectateName(watchedName);
        }

        // Chat relay. Cleared in OnDestroy so a new match never echoes into a torn-down network.
        private static Action<string> _chatSender;

        /// <summary>
        /// Removing the relay with null also closes an open compose box, releasing the keyboard
        /// handler and the input gate.
        /// </summary>
        public static void SetChatSender(Action<string> sender)
        {
            _chatSender = sender;
            if (sender == null && _instance != null) _instance.EndChatCompose();
        }

        /// <summary>Incoming peer line, or the local echo.</summary>
        public static void PushChat(string nick, string message)
        {
            if (_instance != null) _instance.ShowChatToast(nick, message);
        }

        /// <summary>Connection banner. null/empty = connected again → hidden.</summary>
        public static void NotifyConnectionStatus(string message)
        {
            if (_instance != null) _instance.ShowConnectionStatus(message);
        }

        /// <summary>Top-right ping chip. ms &lt; 0 → hide. Colors: green &lt;80,
        /// amber &lt;160, red above.</summary>
        public static void NotifyPing(int milliseconds)
        {
            if (_instance != null) _instance.ShowPing(milliseconds);
        }

        /// <summary>
        /// Skips repeated values, then builds the chip lazily on the first non-negative ping; a
        /// negative value before that builds nothing. Thresholds: 79 ms is green, 80 to 159 is
        /// amber, and 160 or more is red. Visibility is toggled on the chip's parent, the rect
        /// MakeRect created.
        /// </summary>
        private void ShowPing(int ms)
        {
            if (ms == _lastPingShown) return; // per-frame caller, usually unchanged
            _lastPingShown = ms;
            if (_pingLabel == null)
            {
                if (ms < 0) return; // nothing ever shown — don't build a chip for it
                var pingChip = MakeRect(_canvasRoot, "PingLabel", new Vector2(1f, 1f), new Vector2(1f, 1f), new Vector2(1f, 1f),
                    new Vector2(-14f, -8f), new Vector2(170f, 30f));
                _pingLabel = MakeCenteredLabel(pingChip, string.Empty, 18f, Vector2.zero, new Vector2(170f, 30f));
                _pingLabel.alignment = TextAlignmentOptions.MidlineRight;
                _pingLabel.fontStyle = FontStyles.Normal;
            }
            bool on = ms >= 0;
            if (_pingLabel.transform.parent.gameObject.activeSelf != on)
                _pingLabel.transform.parent.gameObject.SetActive(on);
            if (!on) return;
            _pingLabel.text = $"{ms} ms";
            _pingLabel.color = ms < 80 ? UITheme.Success
                             : ms < 160 ? new Color(1f, 0.76f, 0.22f, 1f)
                             : new Color(0.96f, 0.27f, 0.27f, 1f);
        }

        /// <summary>
        /// The red banner is built on the first non-empty message and hidden by any null or empty
        /// one. A hide request before it exists creates nothing.
        /// </summary>
        private void ShowConnectionStatus(string message)
        {
            bool on = !string.IsNullOrEmpty(message);
            if (_connPanel == null)
            {
                if (!on) return;
                _connPanel = MakeRect(_canvasRoot, "ConnBanner", new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0.5f, 1f),
                    new Vector2(0f, -150f), new Vector2(760f, 64f));
                AddBg(_connPanel, UITheme.Danger, true);
                _connLabel = MakeCenteredLabel(_connPanel, string.Empty, 28f, Vector2.zero, new Vector2(740f, 60f));
            }
            _connPanel.gameObject.SetActive(on);
            if (on) _connLabel.text = message;
        }

        private void Awake()
        {
            EnsureCanvas();
        }

        /// <summary>
        /// Either Awake or Construct may run first, and the flag makes the second call a no-op.
        /// _instance is set here, so the most recently built HUD becomes the target of the static
        /// calls.
        /// </summary>
        private void EnsureCanvas()
        {
            if (_canvasBuilt) return;
            _canvasBuilt = true;
            _instance = this;
            BuildCanvas();
        }

        /// <summary>
        /// Injection entry point. The canvas is ensured first because the refreshes below write
        /// into its widgets. Health and throwables are used without null checks. The match service
        /// is optional: without it, the timer, match bar and results are never driven.
        /// </summary>
        [Inject]
        public void Construct(IThrowableService throwables, IHealthService health, IHUDService hud,
                              ILocalizationService loc, IMatchService match, IAudioService audio)
        {
            EnsureCanvas();
            _throwables = throwables;
            _health = health;
            _hud = hud;
            _loc = loc;
            _match = match;
            _audio = audio;

            ApplyLocalizedText();
            RefreshHearts(_health.CurrentHearts);
            RefreshWeapon();

            _throwables.OnWeaponChanged += OnWeaponChanged;
            _throwables.OnAmmoChanged += OnAmmoChanged;
            _health.OnHeartsChanged += OnHeartsChanged;
            _hud.OnShowPrompt += ShowPrompt;
            _hud.OnHidePrompt += HidePrompt;
            _hud.OnFadeAlpha += SetFadeAlpha;
            _hud.OnShowVictory += ShowVictoryOverlay;

            if (_match != null)
            {
                _match.OnTimeChanged += OnRoundTimeChanged;
                _match.OnStateChanged += OnMatchStateChanged;
                _match.OnScoreChanged += OnScoreChanged;
                _match.OnRoundOver += OnRoundOver;
                // Seeds the cached state before the first refresh, because no state event has
                // fired for the state the match is already in.
                _matchState = _match.State;
                RefreshTimerLabel();
                OnScoreChanged();
            }
        }

        /// <summary>
        /// Chat is ended first so the keyboard text handler and the input gate are released. Static
        /// state is cleared only if this object is still the registered instance, so destroying an
        /// older HUD doesn't disconnect a newer one.
        /// </summary>
        private void OnDestroy()
        {
            EndChatCompose();
            if (_instance == this)
            {
                _instance = null;
                _chatSender = null;
            }
            if (_throwables != null)
            {
                _throwables.OnWeaponChanged -= OnWeaponChanged;
                _throwables.OnAmmoChanged -= OnAmmoChanged;
            }
            if (_health != null) _health.OnHeartsChanged -= OnHeartsChanged;
            if (_match != null)
            {
                _match.OnTimeChanged -= OnRoundTimeChanged;
                _match.OnStateChanged -= OnMatchStateChanged;
                _match.OnScoreChanged -= OnScoreChanged;
                _match.OnRoundOver -= OnRoundOver;
            }
            if (_hud != null)
            {
                _hud.OnShowPrompt -= ShowPrompt;
                _hud.OnHidePrompt -= HidePrompt;
                _hud.OnFadeAlpha -= SetFadeAlpha;
                _hud.OnShowVictory -= ShowVictoryOverlay;
            }
        }

        private void Update()
        {
            UpdateWaterGauge();
            UpdateWetness();
            UpdateCombatFeedback();
            UpdateCrosshair();
            EnsureResultsVisible();
            UpdateChat();

            var kb = UnityEngine.InputSystem.Keyboard.current;
            // The backquote key toggles standings only while chat is closed, so typing that key
            // goes into the message instead.
            if (!_chatComposing && kb != null && kb.backquoteKey.wasPressedThisFrame)
                ToggleStandings();

            // Countdown digit settles back from its pop
            if (_countGroup != null && _countGroup.alpha > 0f && _countLabel != null)
            {
                // Shrinks the countdown digit from the 1.45 pop set in DriveCountdownCounter back
                // to 1.
                float s = Mathf.MoveTowards(_countLabel.rectTransform.localScale.x, 1f, Time.deltaTime * 2.4f);
                _countLabel.rectTransform.localScale = new Vector3(s, s, 1f);
            }

            // The restart keys work only while the victory overlay is up and chat is closed.
            // Space, R or Enter reloads the active scene by name.
            if (!_victoryVisible || kb == null || _chatComposing) return;
            if (kb.spaceKey.wasPressedThisFrame || kb.rKey.wasPressedThisFrame || kb.enterKey.wasPressedThisFrame)
                SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }

        private void OnWeaponChanged(ThrowableId id)
        {
            RefreshWeapon();
        }

        /// <summary>
        /// Ammo changes for weapons that aren't equipped are ignored, because the card only shows
        /// the current weapon.
        /// </summary>
        private void OnAmmoChanged(ThrowableId id, int count)
        {
            if (_throwables != null && id == _throwables.Current) RefreshWeapon();
        }

        /// <summary>
        /// Writes the upper-cased display name, the "current / max" ammo, and the dot tint, which
        /// is the water color for the water gun and the snow color for anything else.
        /// </summary>
        private void RefreshWeapon()
        {
            if (_throwables == null) return;
            ThrowableId id = _throwables.Current;
            if (_weaponNameLabel != null) _weaponNameLabel.text = _throwables.DisplayNameOf(id).ToUpperInvariant();
            if (_ammoText != null) _ammoText.text = $"{_throwables.CurrentAmmo} / {_throwables.CurrentMaxAmmo}";
            if (_weaponDot != null) _weaponDot.color = WeaponTint(id);
        }

        private static Color WeaponTint(ThrowableId id)
        {
            return id == ThrowableId.WaterGun ? WaterTint : SnowTint;
        }

        /// <summary>Water tank card: fill + "current/max" from the local ThrowController;
        /// greyed out without a water gun. The refill hint shows while the tank is empty.</summary>
        private void UpdateWaterGauge()
        {
            if (_waterFill == null) return;
            // While no ThrowController is cached, each frame searches the scene for one; the first
            // found is kept.
            if (_throwCtrl == null) _throwCtrl = FindAnyObjectByType<ThrowController>();

            // Without a controller or water gun, the bar is emptied every frame. The grey colors
            // and dash are written only once, keyed on -1 in _lastWaterShown, and the refill hint
            // is hidden.
            if (_throwCtrl == null || !_throwCtrl.HasWaterGun)
            {
                SetWaterFrac(0f);
                if (_lastWaterShown != -1)
                {
                    _waterCount.text = "—";
                    _waterCount.color = new Color(0.55f, 0.55f, 0.6f, 1f);
                    _waterFill.color = new Color(0.3f, 0.34f, 0.4f, 1f);
                    _waterPrefix.color = new Color(0.5f, 0.5f, 0.55f, 1f);
                    _lastWaterShown = -1;
                }
                if (_refillHint != null && _refillHint.gameObject.activeSelf) _refillHint.gameObject.SetActive(false);
                return;
            }

            int ammo = _throwCtrl.WaterAmmo;
            // Max is at least 1 so the fraction never divides by zero; for example, 30 of 120
            // gives 0.25.
            int max = Mathf.Max(1, _throwCtrl.WaterAmmoMax);
            bool active = _throwCtrl.WaterGunActive;
            SetWaterFrac((float)ammo / max);
            Color tint = GunUiTint(_throwCtrl.CurrentGunKind);
            // An empty tank is red, an active gun uses its kind's tint, and a holstered gun shows
            // that tint at 60% brightness.
            _waterFill.color = ammo <= 0 ? WaterEmpty
                             : active ? tint
                             : new Color(tint.r * 0.6f, tint.g * 0.6f, tint.b * 0.6f, 1f);
            _waterPrefix.color = active ? new Color(0.85f, 0.9f, 1f, 1f) : new Color(0.6f, 0.6f, 0.66f, 1f);

            if (ammo != _lastWaterShown)
            {
                // A drop in ammo since the last shown value counts as a shot and triggers the
                // crosshair bloom. The >= 0 check skips the first reading after -2 or -1, so
                // showing a gun for the first time doesn't bloom.
                if (_lastWaterShown >= 0 && ammo < _lastWaterShown) _crossBloom = 1f;   // a shot went out
                _waterCount.text = ammo <= 0 ? "BOŞ" : $"{ammo}/{max}";
                _waterCount.color = ammo <= 0 ? WaterEmpty : new Color(0.92f, 0.95f, 1f, 1f);
                _lastWaterShown = ammo;
            }

            bool empty = ammo <= 0;
            if (_refillHint != null && _refillHint.gameObject.activeSelf != empty) _refillHint.gameObject.SetActive(empty);
        }

        /// <summary>
        /// Sets the fill's right anchor to the clamped fraction, so 0.25 covers the left quarter of
        /// the bar.
        /// </summary>
        private void SetWaterFrac(float f)
        {
            if (_waterFillRT == null) return;
            Vector2 max = _waterFillRT.anchorMax;
            max.x = Mathf.Clamp01(f);
            _waterFillRT.anchorMax = max;
        }

        private static Color GunUiTint(WaterGunKind kind)
        {
            switch (kind)
            {
                case WaterGunKind.Pistol: return new Color(0.45f, 0.98f, 0.6f, 1f);
                case WaterGunKind.Sniper: return new Color(0.74f, 0.5f, 1f, 1f);
                default: return new Color(0.45f, 0.75f, 1f, 1f);
            }
        }

        /// <summary>
        /// Does nothing without a localization service, so the English defaults from
        /// BuildVictoryOverlay stay in place.
        /// </summary>
        private void ApplyLocalizedText()
        {
            if (_loc == null) return;
            if (_victoryTitle != null) _victoryTitle.text = _loc.Get("hud.victory.title");
            if (_victorySubtitle != null) _victorySubtitle.text = _loc.Get("hud.victory.subtitle");
            if (_victoryHint != null) _victoryHint.text = _loc.Get("hud.victory.play_again");
        }

        /// <summary>
        /// Alpha is clamped to 0..1. The overlay only blocks clicks above 0.01, so once faded out
        /// it lets input through.
        /// </summary>
        private void SetFadeAlpha(float a)
        {
            if (_fadeOverlay == null) return;
            Color c = _fadeOverlay.color;
            c.a = Mathf.Clamp01(a);
            _fadeOverlay.color = c;
            _fadeOverlay.raycastTarget = a > 0.01f;
        }

        /// <summary>
        /// Ignores repeat calls while visible. _victoryVisible also stops chat from opening and
        /// enables the restart keys in Update.
        /// </summary>
        private void ShowVictoryOverlay()
        {
            if (_victoryGroup == null || _victoryVisible) return;
            _victoryVisible = true;
            ApplyLocalizedText();
            _victoryGroup.blocksRaycasts = true;
            if (_victoryFade != null) StopCoroutine(_victoryFade);
            _victoryFade = StartCoroutine(FadeGroup(_victoryGroup, 1f, 0.4f));
        }

        private void OnHeartsChanged(int hearts)
        {
            RefreshHearts(hearts);
        }

        /// <summary>
        /// A count of 2 fills hearts 0 and 1 and empties heart 2. A count of 0 or less empties all
        /// three, and 3 or more fills all of them.
        /// </summary>
        private void RefreshHearts(int count)
        {
            if (_hearts[0] == null) return;
            for (int i = 0; i < _hearts.Length; i++)
                _hearts[i].color = i < count ? HeartFull : HeartEmpty;
        }

        /// <summary>
        /// Any running prompt fade is stopped, so a new prompt fades in from the current alpha
        /// instead of fighting a fade-out.
        /// </summary>
        private void ShowPrompt(string text)
        {
            _promptLabel.text = text;
            if (_promptFade != null) StopCoroutine(_promptFade);
            _promptFade = StartCoroutine(FadeGroup(_promptGroup, 1f, 0.14f));
        }

        private void HidePrompt()
        {
            if (_promptFade != null) StopCoroutine(_promptFade);
            _promptFade = StartCoroutine(FadeGroup(_promptGroup, 0f, 0.18f));
        }

        /// <summary>
        /// Uses unscaled time, so fades still run while timeScale is 0. SmoothStep eases the curve,
        /// and the final assignment lands exactly on target. A 0.2 s fade takes about 12 frames at
        /// 60 fps; a zero duration makes t infinite, which is clamped, so the fade finishes on its
        /// first frame.
        /// </summary>
        private static IEnumerator FadeGroup(CanvasGroup group, float target, float duration)
        {
            float start = group.alpha;
            float t = 0f;
            while (t < 1f)
            {
                t += Time.unscaledDeltaTime / duration;
                group.alpha = Mathf.Lerp(start, target, Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t)));
                yield return null;
            }
            group.alpha = target;
        }
    }
}
