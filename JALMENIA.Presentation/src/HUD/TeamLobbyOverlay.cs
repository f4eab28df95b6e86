/*
 * Shows a full-screen team lobby while the match service reports the Lobby state, and hides it
 * otherwise. Start resolves the match and network services from the scene's VContainer scope,
 * builds a separate root canvas, and hides it. Each frame Update compares the match state with the
 * current visibility, calls SetVisible when they differ, and calls Refresh while shown. Refresh
 * pulls the party code, the local player's team, the standings split into red and blue lists, an
 * auto-start countdown and a host-only start button, writing text through a small cache. The team
 * and start buttons only forward requests to the network service; this overlay never changes teams
 * or match state itself.
 */
using System.Text;
using JALMENIA.Core.Match;
using JALMENIA.Core.Net;
using JALMENIA.Presentation.Combat;
using JALMENIA.Presentation.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VContainer;
using VContainer.Unity;

namespace JALMENIA.Presentation.HUD
{
    /// Takım lobisi paneli. Maç TeamLobby fazındayken ekranda görünür:
    /// oyuncu takım seçer, dizilim sürekli güncellenir ve faz süresi bitince maç başlar
    /// (host BAŞLAT ile erken de başlatabilir).
    [DisallowMultipleComponent]
    public sealed class TeamLobbyOverlay : MonoBehaviour
    {
        /// <summary>
        /// If this stays null the overlay never appears, because Update returns at once.
        /// </summary>
        private IMatchService _match;
        private INetworkSessionService _net;
        private GameObject _root;
        private TMPro.TextMeshProUGUI _codeLabel, _redList, _blueList, _autoLabel;
        private Button _startButton, _pickRed, _pickBlue;

        /// <summary>
        /// Found by the Player tag, and searched for again whenever it is lost or inactive.
        /// </summary>
        private MatchParticipant _localMp;      // displayName + anlık takım için
        private bool _visible;
        /// <summary>
        /// Cursor state from before the overlay was shown, put back on hide.
        /// </summary>
        private CursorLockMode _prevLock;
        private bool _prevCursorVisible;

        /// <summary>
        /// No real team equals this out-of-range value, so the first Refresh always sets up the
        /// switch buttons.
        /// </summary>
        private Team _shownLocalTeam = (Team)(-1);
        /// <summary>
        /// Sentinels that differ from any text Refresh produces, so the first Refresh writes every
        /// label.
        /// </summary>
        private string _shownRed = "\0", _shownBlue = "\0", _shownAuto = "\0";

        private void Start()
        {
            var scope = FindFirstObjectByType<LifetimeScope>();
            if (scope != null)
            {
                // A failed resolution leaves the field null instead of throwing out of Start.
                try { _match = scope.Container.Resolve<IMatchService>(); } catch { _match = null; }
                try { _net = scope.Container.Resolve<INetworkSessionService>(); } catch { _net = null; }
            }
            BuildUI();
            _prevLock = Cursor.lockState;
            _prevCursorVisible = Cursor.visible;
            SetVisible(false);
        }

        private void Update()
        {
            if (_match == null) return;
            bool teamPhase = _match.State == MatchState.Lobby;
            // SetVisible runs only on a change, so the cursor is saved and restored once per
            // transition, not every frame.
            if (teamPhase != _visible) SetVisible(teamPhase);
            if (teamPhase) Refresh();
        }

        private void SetVisible(bool show)
        {
            _visible = show;
            if (_root != null) _root.SetActive(show);
            if (show)
            {
                // The cursor state from before the lobby is restored on hide. The first
                // SetVisible(false) in Start re-applies the cursor state found at startup.
                _prevLock = Cursor.lockState;
                _prevCursorVisible = Cursor.visible;
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }
            else
            {
                Cursor.lockState = _prevLock;
                Cursor.visible = _prevCursorVisible;
            }
            if (show) Refresh();
        }

        private void Refresh()
        {
            // Party code
            if (_codeLabel != null && _net != null)
            {
                var c = _net.CurrentCode;
                // An invalid code clears the label instead of showing a placeholder.
                _codeLabel.text = c.IsValid ? "PARTY CODE:  " + c.Value : string.Empty;
            }

            // Yerel oyuncunun displayName'i + anlık takım.
            if (_localMp == null || !_localMp.gameObject.activeInHierarchy)
            {
                // FindWithTag returns only active objects, so an inactive player is never picked
                // up here.
                var player = GameObject.FindWithTag("Player");
                if (player != null) _localMp = player.GetComponent<MatchParticipant>();
            }
            string localName = _localMp != null ? _localMp.DisplayName : null;
            // With no player found the team is None, and both switch buttons then show.
            Team localTeam = _localMp != null ? _localMp.Team : Team.None;

            if (localTeam != _shownLocalTeam)
            {
                _shownLocalTeam = localTeam;
                // Hides the button for the team the player is already on. This runs only when the
                // team changes.
                if (_pickRed != null) _pickRed.gameObject.SetActive(localTeam != Team.Red);
                if (_pickBlue != null) _pickBlue.gameObject.SetActive(localTeam != Team.Blue);
            }

            // Dizilim: Standings sırasını bozmadan takımlara ayır.
            var red = new StringBuilder();
            var blue = new StringBuilder();
            if (_match != null)
            {
                foreach (var t in _match.Standings)
                {
                    // Entries on neither team are skipped. Order within each list follows
                    // Standings.
                    var sb = t.Team == Team.Red ? red : t.Team == Team.Blue ? blue : null;
                    if (sb == null) continue;
                    // The local player is matched by display name, so every entry carrying that
                    // name gets the highlight and the (SEN) suffix.
                    if (t.Name == localName)
                        sb.Append("<color=#FFD75A>").Append(t.Name).AppendLine(" (SEN)</color>");
                    else
                        sb.AppendLine(t.Name);
                }
            }
            // An empty team shows a dash. The cache compares whole strings, so a label is
            // rewritten only when its list text changes.
            ApplyText(_redList, ref _shownRed, red.Length == 0 ? "—" : red.ToString());
            ApplyText(_blueList, ref _shownBlue, blue.Length == 0 ? "—" : blue.ToString());

            // Otomatik başlatma geri sayımı (host için ayrıca BAŞLAT).
            string autoText;
            // With fewer than two players a waiting message replaces the countdown.
            if (_match == null || _match.PlayerCount < 2)
                autoText = "En az bir oyuncu daha bekleniyor…";
            else
            {
                // Rounded up and clamped at 0; for example, 7.2 s shows 8 and -0.5 s shows 0.
                int remain = Mathf.Max(0, Mathf.CeilToInt(_match.TimeRemaining));
                autoText = _net != null && _net.Role == NetworkRole.Host
                    ? "BAŞLAT'a bas ya da " + remain + " sn sonra otomatik başlar"
                    : "Host başlatınca ya da " + remain + " sn sonra başlar";
            }
            ApplyText(_autoLabel, ref _shownAuto, autoText);

            if (_startButton != null)
            {
                // The button is switched only when its active state differs from the current role.
                bool isHost = _net != null && _net.Role == NetworkRole.Host;
                if (_startButton.gameObject.activeSelf != isHost)
                    _startButton.gameObject.SetActive(isHost);
            }
        }

        private static void ApplyText(TMPro.TextMeshProUGUI label, ref string cache, string text)
        {
            // Skips the write when the text matches the last one set, which avoids a TextMeshPro
            // update every frame. A null label leaves the cache unchanged.
            if (label == null || cache == text) return;
            cache = text;
            label.text = text;
        }

        // ------------------------------------------------------------------ UI ---

        private void BuildUI()
        {
            // The root is created without a parent rather than under this object, which is why
            // OnDestroy destroys it explicitly.
            _root = new GameObject("TeamLobbyCanvas");
            var canvas = _root.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 900;   // HUD'un üstünde, pause menüsünün altında
            var scaler = _root.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            // 0.5 weighs width and height equally when scaling from the reference resolution.
            scaler.matchWidthOrHeight = 0.5f;
            _root.AddComponent<GraphicRaycaster>();
            UIKit.EnsureEventSystem();

            var dim = new GameObject("Dim", typeof(RectTransform), typeof(Image));
            dim.transform.SetParent(_root.transform, false);
            UIKit.Stretch(dim.GetComponent<RectTransform>());
            dim.GetComponent<Image>().color = new Color(0.03f, 0.08f, 0.16f, 0.78f);

            var card = UIKit.RoundedPanel("Card", _root.transform, UITheme.PanelSolid, 28, true);
            UIKit.Place(card.rectTransform, new Vector2(0.5f, 0.5f), new Vector2(980f, 660f));

            UIKit.Place(UIKit.Label("Title", card.transform, "TAKIM LOBİSİ", 52f,
                    null, FontStyles.Bold).rectTransform,
                new Vector2(0.5f, 0.92f), new Vector2(900f, 70f));

            _codeLabel = UIKit.Label("Code", card.transform, string.Empty, 26f,
                UITheme.Highlight, FontStyles.Bold);
            UIKit.Place(_codeLabel.rectTransform,
                new Vector2(0.5f, 0.825f), new Vector2(900f, 44f));

            // Columns are centred at 27% and 73% of the card width, symmetric about the middle.
            BuildTeamColumn(card.transform, Team.Red, 0.27f, out _redList, out _pickRed);
            BuildTeamColumn(card.transform, Team.Blue, 0.73f, out _blueList, out _pickBlue);

            _autoLabel = UIKit.Label("Auto", card.transform, string.Empty, 26f,
                UITheme.TextMuted, FontStyles.Bold);
            UIKit.Place(_autoLabel.rectTransform,
                new Vector2(0.5f, 0.175f), new Vector2(900f, 44f));

            _startButton = UIKit.Button("BtnStart", card.transform, "BAŞLAT",
                UIKit.ButtonVariant.Primary, 34f);
            UIKit.Place(_startButton.GetComponent<RectTransform>(),
                new Vector2(0.5f, 0.07f), new Vector2(360f, 84f));
            // Only a request goes out; without a network service the click does nothing.
            _startButton.onClick.AddListener(() => _net?.RequestStartMatch());
        }

        private static string SwitchLabel(Team team)
            => team == Team.Red ? "KIRMIZI'YA GEÇ" : "MAVİ'YE GEÇ";

        private void BuildTeamColumn(Transform parent, Team team, float xCenter,
            out TMPro.TextMeshProUGUI list, out Button pick)
        {
            var col = UIKit.RoundedPanel("Col_" + team, parent,
                TeamPalette.Panel(team, 0.2f), 18, true);
            UIKit.Place(col.rectTransform, new Vector2(xCenter, 0.5f), new Vector2(400f, 360f));

            UIKit.Place(UIKit.Label("Hd_" + team, col.transform,
                    TeamInfo.DisplayName(team), 40f, TeamPalette.Of(team), FontStyles.Bold).rectTransform,
                new Vector2(0.5f, 0.88f), new Vector2(360f, 56f));

            list = UIKit.Label("List_" + team, col.transform, "—", 26f,
                UITheme.TextPrimary, FontStyles.Bold);
            list.alignment = TextAlignmentOptions.Top;
            UIKit.Place(list.rectTransform, new Vector2(0.5f, 0.5f), new Vector2(360f, 200f));

            pick = UIKit.Button("Pick_" + team, col.transform, SwitchLabel(team),
                UIKit.ButtonVariant.Secondary, 24f);
            UIKit.Place(pick.GetComponent<RectTransform>(),
                new Vector2(0.5f, 0.13f), new Vector2(320f, 64f));
            // Buton rengi takımı göstersin.
            var pickImg = pick.GetComponent<Image>();
            // Tinted at high opacity so the button shows its team, while the column behind it uses
            // 0.2.
            if (pickImg != null) pickImg.color = TeamPalette.Panel(team, 0.85f);

            // The lambda captures this column's team, so each button asks for its own side. The
            // lists change only once Standings reflect the switch.
            pick.onClick.AddListener(() => _net?.SetLocalTeam(team));
        }

        private void OnDestroy()
        {
            // Needed because the root canvas lives outside this object's hierarchy and would
            // otherwise outlive it.
            if (_root != null) Destroy(_root);
        }
    }
}
