/*
 * Builds the HUD's centre and overlay widgets from code and drives them from match events. Most
 * Build* methods create their GameObjects once, store the parts in fields shared across the
 * partial class, and start them hidden behind a CanvasGroup at alpha 0. The On* handlers and
 * Refresh* methods later write text, colors, scale and alpha into those fields. Match state
 * arrives through OnMatchStateChanged, OnScoreChanged, OnRoundOver and the timer callback, which
 * choose between the winner banner, countdown digit, results overlay and standings overlay. The
 * standings and results bodies are rich-text strings built from _match.Standings, using <pos>
 * column stops and hex color tags. MakeRect, AddBg, AddBgSide, AddRoundedPanel and
 * MakeCenteredLabel are the shared building blocks.
 */
using System;
using System.Collections;
using JALMENIA.Core.Combat;
using JALMENIA.Core.Match;
using JALMENIA.Core.Audio;
using JALMENIA.Presentation.UI;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace JALMENIA.Presentation.HUD
{
    /// <summary>
    /// The HUD's overlays: prompt, match bar and timer, winner banner, countdown,
    /// standings and round-results screens, breath bar, fade and victory overlays,
    /// logo and stat cards, plus the small widget helpers
    /// (MakeRect/AddBg/MakeCenteredLabel/AddRoundedPanel).
    /// </summary>
    public sealed partial class GameHUD
    {
        /// <summary>
        /// Bottom-centre pill 28 units above the screen edge. It starts invisible and lets clicks
        /// through. ShowPrompt and HidePrompt fade _promptGroup instead of toggling the object, so
        /// the label keeps its last text while hidden.
        /// </summary>
        private void BuildPromptPanel(Transform canvasRoot)
        {
            var go = MakeRect(canvasRoot, "Prompt_Panel", new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(0f, 28f), new Vector2(340f, 46f));
            _promptGroup = go.gameObject.AddComponent<CanvasGroup>();
            _promptGroup.alpha = 0f;
            _promptGroup.blocksRaycasts = false;
            AddBg(go, PromptBg, true);

            var textGo = new GameObject("PromptText");
            textGo.transform.SetParent(go, false);
            var rt = textGo.AddComponent<RectTransform>();
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            // The text stretches over the panel with 16 units of horizontal padding on each side,
            // so the 340-wide panel leaves 308 for text.
            rt.offsetMin = new Vector2(16f, 0f);
            rt.offsetMax = new Vector2(-16f, 0f);
            _promptLabel = textGo.AddComponent<TextMeshProUGUI>();
            _promptLabel.text = string.Empty;
            _promptLabel.fontSize = 19f;
            _promptLabel.color = PromptText;
            _promptLabel.fontStyle = FontStyles.Bold;
            _promptLabel.alignment = TextAlignmentOptions.Center;
        }

        /// <summary>
        /// Sets anchors, pivot, anchored position and size in one call. SetParent with
        /// worldPositionStays false keeps those values local to the parent. When anchorMin equals
        /// anchorMax, sz is the literal size; with stretched anchors it becomes a size delta
        /// relative to the parent.
        /// </summary>
        private static RectTransform MakeRect(Transform parent, string name, Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot, Vector2 pos, Vector2 sz)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            var rt = go.AddComponent<RectTransform>();
            rt.anchorMin = anchorMin;
            rt.anchorMax = anchorMax;
            rt.pivot = pivot;
            rt.anchoredPosition = pos;
            rt.sizeDelta = sz;
            return rt;
        }

        /// <summary>
        /// Adds a non-raycast Image, so the background never eats clicks. With rounded set, it uses
        /// a sliced radius-16 sprite so the corners keep their radius at any rect size. Otherwise
        /// the Image has no sprite and draws a plain color block.
        /// </summary>
        private static void AddBg(RectTransform rt, Color color, bool rounded)
        {
            var img = rt.gameObject.AddComponent<Image>();
            img.color = color;
            if (rounded)
            {
                img.sprite = UISprites.Rounded(16);
                img.type = Image.Type.Sliced;
            }
            img.raycastTarget = false;
        }

        /// <summary>Rounded background on one side only, for the match-bar chips.</summary>
        private static void AddBgSide(RectTransform rt, Color color, bool leftRounded)
        {
            var img = rt.gameObject.AddComponent<Image>();
            img.sprite = UISprites.RoundedSide(16, leftRounded);
            img.type = Image.Type.Sliced;
            img.color = color;
            img.raycastTarget = false;
        }

        /// <summary>
        /// Forwards the time pushed by the match service, so the label shows this value instead of
        /// re-reading _match.TimeRemaining.
        /// </summary>
        private void OnRoundTimeChanged(float t)
        {
            RefreshTimerLabel(t);
        }

        /// <summary>Top-center match bar: timer card in the middle, a team side on each flank.</summary>
        private void BuildRoundTimer(Transform canvasRoot)
        {
            // A 660×64 bar hanging 14 units below the top edge. It has no image of its own; it is
            // only a container for the timer card and the two side groups, which are placed as
            // offsets from its centre.
            var bar = MakeRect(canvasRoot, "MatchBar", new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0f, -14f), new Vector2(660f, 64f));

            // Center timer card
            var timerCard = MakeRect(bar, "TimerCard", new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(240f, 64f));
            AddBg(timerCard, UITheme.Card, true);
            _timerLabel = new GameObject("Time").AddComponent<TextMeshProUGUI>();
            _timerLabel.transform.SetParent(timerCard, false);
            var tr = _timerLabel.rectTransform;
            tr.anchorMin = Vector2.zero; tr.anchorMax = Vector2.one;
            tr.offsetMin = Vector2.zero; tr.offsetMax = Vector2.zero;
            // Placeholder text until RefreshTimerLabel runs; Construct triggers that once a match
            // service is injected.
            _timerLabel.text = "3:00";
            _timerLabel.fontSize = 30f;
            _timerLabel.color = TextMain;
            _timerLabel.fontStyle = FontStyles.Bold;
            _timerLabel.alignment = TextAlignmentOptions.Center;
            _timerLabel.raycastTarget = false;

            // Side chips (hidden until a match is on screen)
            _blueSide = BuildMatchBarSide(bar, "BlueSide", TeamPalette.Blue, "MAVİ", 116f, -1f, out _blueWinsText);
            _redSide = BuildMatchBarSide(bar, "RedSide", TeamPalette.Red, "KIRMIZI", 150f, 1f, out _redWinsText);
            _blueSide.SetActive(false);
            _redSide.SetActive(false);
        }

        /// <summary>One team's bar half: the win-count chip next to the timer, then the
        /// team-name chip. dir -1 = blue (left), 1 = red (right).</summary>
        private GameObject BuildMatchBarSide(RectTransform bar, string name, Color teamColor,
                                             string label, float chipW, float dir, out TextMeshProUGUI winsText)
        {
            // Zero-size container at the bar centre. Its children are placed by dir-signed
            // offsets, which lets one method build both mirrored halves.
            var side = MakeRect(bar, name,
                new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f),
                Vector2.zero, Vector2.zero);
            // The win-count card is centred 162 units from the middle and is 64 wide, so it spans
            // 130..194 on its side. The 240-wide timer card ends at 120, which leaves a 10-unit
            // gap.
            var winsCard = MakeRect(side, "Wins",
                new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f),
                new Vector2(dir * 162f, 0f), new Vector2(64f, 56f));
            // leftRounded is true for red's wins card (dir > 0) but false for red's name chip, and
            // the reverse for blue. Each side's two chips therefore get opposite one-sided
            // sprites.
            AddBgSide(winsCard, UITheme.Card, dir > 0f);
            winsText = MakeCenteredLabel(winsCard, "0", 30f, Vector2.zero, new Vector2(64f, 56f));

            // The name chip starts where the wins card ends: its centre is at 194 + chipW/2. Blue
            // (chipW 116, dir -1) spans -310..-194, and red (chipW 150) spans 194..344.
            var chip = MakeRect(side, "Chip",
                new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f),
                new Vector2(dir * (194f + chipW * 0.5f), 0f), new Vector2(chipW, 56f));
            AddBgSide(chip, teamColor, dir < 0f);
            MakeCenteredLabel(chip, label, 24f, Vector2.zero, new Vector2(chipW, 56f));
            return side.gameObject;
        }

        /// <summary>Center "WINNER" banner: caption plus the team chip, popping in.</summary>
        private void BuildWinnerBanner(Transform canvasRoot)
        {
            // Built 180 units above the screen centre at alpha 0. _winnerRoot is the node
            // WinnerPop scales, and _winnerGroup is the one that fades. The chip Image and its
            // text are kept so ShowWinnerBanner can recolor and retitle them each round.
            var banner = MakeRect(canvasRoot, "WinnerBanner", new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0f, 180f), new Vector2(520f, 190f));
            _winnerRoot = banner;
            _winnerGroup = banner.gameObject.AddComponent<CanvasGroup>();
            _winnerGroup.alpha = 0f;
            _winnerGroup.blocksRaycasts = false;
            _winnerCaption = MakeCenteredLabel(banner, "KAZANAN", 30f, new Vector2(0f, 64f), new Vector2(480f, 44f));
            _winnerCaption.color = UITheme.Highlight;
            var chipRt = MakeRect(banner, "Chip",
                new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f),
                new Vector2(0f, -26f), new Vector2(400f, 100f));
            AddBg(chipRt, TeamPalette.Red, true);
            _winnerChip = chipRt.GetComponent<Image>();
            _winnerChipText = MakeCenteredLabel(chipRt, "KIRMIZI", 52f, Vector2.zero, new Vector2(400f, 100f));
        }

        /// <summary>
        /// Team.None counts as a draw, and so does a missing match service. A draw uses the neutral
        /// card color and the draw texts instead of a team chip. A running pop is stopped first, so
        /// a repeated call restarts the bounce instead of running two coroutines on the same scale.
        /// </summary>
        private void ShowWinnerBanner()
        {
            if (_winnerGroup == null) return;
            Team winner = _match != null ? _match.WinningTeam : Team.None;
            bool draw = winner == Team.None;
            _winnerCaption.text = draw ? "BU EL" : "KAZANAN";
            _winnerChip.color = draw ? UITheme.Card : TeamPalette.Of(winner);
            _winnerChipText.text = draw ? "BERABERE" : TeamInfo.DisplayName(winner);
            if (_winnerAnim != null) StopCoroutine(_winnerAnim);
            _winnerAnim = StartCoroutine(WinnerPop());
        }

        /// <summary>
        /// Shows the banner at once, then animates its scale over 0.5 s of scaled time (t grows by
        /// deltaTime/0.5). The scale is s = 1 + 0.8·e^(-5.5p)·cos(9p): it is 1.8 at p = 0, crosses
        /// 1 near p ≈ 0.17, dips to about 0.88 near p ≈ 0.35, and settles near 1.
        /// </summary>
        private IEnumerator WinnerPop()
        {
            _winnerGroup.alpha = 1f;
            float t = 0f;
            while (t < 1f)
            {
                t += Time.deltaTime / 0.5f;
                float p = Mathf.Clamp01(t);
                float s = 1f + 0.8f * Mathf.Exp(-5.5f * p) * Mathf.Cos(9f * p);  // damped bounce
                _winnerRoot.localScale = new Vector3(s, s, 1f);
                yield return null;
            }
            // At p = 1 the formula gives about 0.997, so the scale is snapped to exactly 1.
            // Clearing the handle tells later callers that no pop is running.
            _winnerRoot.localScale = Vector3.one;
            _winnerAnim = null;
        }

        /// <summary>"HAZIRLAN" caption with a big countdown digit, center screen.</summary>
        private void BuildCountdownCounter(Transform canvasRoot)
        {
            // The caption and the digit share one CanvasGroup that starts at alpha 0.
            // DriveCountdownCounter shows it, and OnMatchStateChanged hides it once the state
            // leaves Countdown.
            var go = MakeRect(canvasRoot, "GetReadyCounter", new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0f, 150f), new Vector2(600f, 230f));
            _countGroup = go.gameObject.AddComponent<CanvasGroup>();
            _countGroup.alpha = 0f;
            _countGroup.blocksRaycasts = false;
            MakeCenteredLabel(go, "HAZIRLAN", 32f, new Vector2(0f, 86f), new Vector2(560f, 44f)).color = UITheme.Highlight;
            _countLabel = MakeCenteredLabel(go, "3", 130f, new Vector2(0f, -34f), new Vector2(560f, 160f));
        }

        /// <summary>
        /// Called on each timer refresh during Countdown when 15 or fewer seconds remain. Alpha is
        /// set on every call, but the text and the 1.45 pop change only when the whole second
        /// differs from _lastCount, so several ticks within one second don't restart the pop.
        /// Update then shrinks the digit back to 1 at 2.4 per second, which takes about 0.19 s.
        /// </summary>
        private void DriveCountdownCounter(int seconds)
        {
            if (_countGroup == null) return;
            _countGroup.alpha = 1f;
            if (seconds == _lastCount) return;
            _lastCount = seconds;
            _countLabel.text = seconds.ToString();
            _countLabel.rectTransform.localScale = Vector3.one * 1.45f;   // pop per second
        }

        /// <summary>Full-screen standings overlay: one column per team plus a footnote
        /// listing players without a team.</summary>
        private void BuildStandingsOverlay(Transform canvasRoot)
        {
            // Stretched over the whole canvas, with a 36%-alpha dim Image that is a raycast
            // target. It only blocks clicks once ToggleStandings sets blocksRaycasts, because the
            // CanvasGroup starts with that off.
            var go = new GameObject("StandingsOverlay");
            go.transform.SetParent(canvasRoot, false);
            var rt = go.AddComponent<RectTransform>();
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero; rt.offsetMax = Vector2.zero;
            _standingsGroup = go.AddComponent<CanvasGroup>();
            _standingsGroup.alpha = 0f;
            _standingsGroup.blocksRaycasts = false;
            var dim = go.AddComponent<Image>();
            dim.color = new Color(UITheme.PanelDim.r, UITheme.PanelDim.g, UITheme.PanelDim.b, 0.36f);
            dim.raycastTarget = true;

            var card = MakeRect(go.transform, "Card", new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(1100f, 640f));
            AddBg(card, UITheme.Panel(0.68f), true);
            MakeCenteredLabel(card, "GENEL SKOR TABLOSU", 44f, new Vector2(0f, 262f), new Vector2(1040f, 80f)).color = UITheme.Highlight;
            // The red column sits at x -265 and blue at +265. Each 440-wide chip spans 45..485
            // from the centre, leaving a 90-unit gap between them inside the 1100-wide card.
            BuildStandingsColumn(card, TeamPalette.Red, -265f, out _redColHead, out _redColBody);
            BuildStandingsColumn(card, TeamPalette.Blue, 265f, out _blueColHead, out _blueColBody);
            _standingsFootnote = MakeCenteredLabel(card, string.Empty, 24f, new Vector2(0f, -235f), new Vector2(1000f, 60f));
            _standingsFootnote.color = UITheme.TextMuted;
            MakeCenteredLabel(card, "[\"] kapat", 22f, new Vector2(0f, -288f), new Vector2(1000f, 36f)).color = new Color(0.75f, 0.85f, 1f, 0.9f);
        }

        /// <summary>
        /// The head text is parented to the team-colored chip. The body goes directly on the card
        /// at the same x, below the chip. The body is switched to top-left and normal weight, so
        /// the rich-text rows start at the top of its 330-high box.
        /// </summary>
        private static void BuildStandingsColumn(RectTransform card, Color teamColor, float x, out TextMeshProUGUI head, out TextMeshProUGUI body)
        {
            var chip = MakeRect(card, "ColChip", new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(x, 180f), new Vector2(440f, 70f));
            AddBg(chip, teamColor, true);
            head = MakeCenteredLabel(chip, string.Empty, 32f, Vector2.zero, new Vector2(440f, 70f));
            body = MakeCenteredLabel(card, string.Empty, 22f, new Vector2(x, -30f), new Vector2(460f, 330f));
            body.alignment = TextAlignmentOptions.TopLeft;
            body.fontStyle = FontStyles.Normal;
        }

        /// <summary>
        /// The content is refreshed before the fade-in, so the overlay opens with current data;
        /// closing only fades it and stops blocking. The open flag flips even when the overlay was
        /// never built, and OnScoreChanged reads that flag.
        /// </summary>
        private void ToggleStandings()
        {
            _standingsOpen = !_standingsOpen;
            if (_standingsGroup == null) return;
            if (_standingsOpen) RefreshStandingsOverlay();
            _standingsGroup.blocksRaycasts = _standingsOpen;
            StartCoroutine(FadeGroup(_standingsGroup, _standingsOpen ? 1f : 0f, 0.18f));
        }

        /// <summary>
        /// Only _redColBody is checked because all the column labels are created together in
        /// BuildStandingsOverlay. Heads show the team name and round wins, and bodies come from
        /// BuildTeamColumnText. Players whose Team is None go on one footnote line, separated by
        /// six spaces, each with an optional out mark and an E score tag.
        /// </summary>
        private void RefreshStandingsOverlay()
        {
            if (_redColBody == null || _match == null) return;
            _redColHead.text = $"{TeamInfo.DisplayName(Team.Red)} — {_match.GetTeamRoundWins(Team.Red)}";
            _blueColHead.text = $"{TeamInfo.DisplayName(Team.Blue)} — {_match.GetTeamRoundWins(Team.Blue)}";
            _redColBody.text = BuildTeamColumnText(Team.Red);
            _blueColBody.text = BuildTeamColumnText(Team.Blue);

            // Footnote: players without a team, on one line
            var sb = new System.Text.StringBuilder();
            foreach (MatchStanding entry in _match.Standings)
            {
                if (entry.Team != Team.None) continue;
                if (sb.Length > 0) sb.Append("      ");
                if (entry.IsOut) sb.Append(OutMark);
                sb.Append(entry.Name).Append("  <color=#").Append(ElimHex).Append(">E ").Append(entry.Score).Append("</color>");
            }
            _standingsFootnote.text = sb.ToString();
        }

        /// <summary>
        /// Keeps three score views current: the results body while it is shown during SetOver, the
        /// match-bar halves, and the standings overlay if it is open. Construct also calls this
        /// once, so it must handle being called before any score event.
        /// </summary>
        private void OnScoreChanged()
        {
            if (_match == null) return;
            if (_matchState == MatchState.SetOver && _resultsShown)
            {
                RefreshResultsContent();
            }

            // Match bar sides: shown with two or more players, or in lobby/countdown.
            bool match = _match.PlayerCount >= 2
                         || _matchState == MatchState.Lobby || _matchState == MatchState.Countdown;
            // Only the blue side's activeSelf is compared. The two sides are always set together,
            // so red follows blue.
            if (_blueSide != null && _blueSide.activeSelf != match)
            {
                _blueSide.SetActive(match);
                _redSide.SetActive(match);
            }
            if (!match) return;

            if (_blueWinsText != null)
            {
                _blueWinsText.text = _match.GetTeamRoundWins(Team.Blue).ToString();
                _redWinsText.text = _match.GetTeamRoundWins(Team.Red).ToString();
            }

            // Standings overlay reflects updated win counts.
            if (_standingsOpen) RefreshStandingsOverlay();
        }

        /// <summary>
        /// The results overlay is built lazily on first use and reused after that. The winner
        /// string only picks the audio cue (null or empty plays the cheer cue); the title is read
        /// from _match in RefreshResultsContent. _resultsShown is set first so EnsureResultsVisible
        /// doesn't call this again on the next frame.
        /// </summary>
        private void OnRoundOver(string winner)
        {
            _resultsShown = true;
            if (_resultsGroup == null) BuildResultsOverlay();
            RefreshResultsContent();
            _resultsGroup.blocksRaycasts = true;
            StartCoroutine(FadeGroup(_resultsGroup, 1f, 0.35f));
            _audio?.Play(string.IsNullOrEmpty(winner) ? AudioCue.CatCheer : AudioCue.RoundWin);
        }

        /// <summary>
        /// Does nothing until BuildResultsOverlay has created the title and body. A null or empty
        /// WinnerName gives the draw title in the highlight color; otherwise the title takes the
        /// WinningTeam color.
        /// </summary>
        private void RefreshResultsContent()
        {
            if (_resultsTitle == null || _resultsBody == null) return;
            string winner = _match != null ? _match.WinnerName : null;
            // Winner line in its team color; a draw keeps the highlight color.
            _resultsTitle.text = string.IsNullOrEmpty(winner) ? "Berabere set!" : $"{winner} TAKIMI seti kazandı!";
            _resultsTitle.color = _match != null && !string.IsNullOrEmpty(winner)
                ? TeamPalette.Of(_match.WinningTeam) : UITheme.Highlight;
            _resultsBody.text = BuildStandingsText();
            ApplyWinnerGlow();
        }

        /// <summary>
        /// Tints both glow panels with the winner's color, or the highlight color on a draw or with
        /// no match. The outer panel gets 0.22 alpha and the inner 0.55, so the halo is stronger
        /// close to the card.
        /// </summary>
        private void ApplyWinnerGlow()
        {
            Color c = _match != null && _match.WinningTeam != Team.None ? TeamPalette.Of(_match.WinningTeam) : UITheme.Highlight;
            if (_resultsGlowOuter != null) _resultsGlowOuter.color = new Color(c.r, c.g, c.b, 0.22f);
            if (_resultsGlowInner != null) _resultsGlowInner.color = new Color(c.r, c.g, c.b, 0.55f);
        }

        /// <summary>
        /// The Red and Blue blocks are always written, even when they have no players. Lines for
        /// players without a team are added only when a first pass finds at least one Team.None
        /// entry, and they keep their order from Standings.
        /// </summary>
        private string BuildStandingsText()
        {
            // Red block, blue block, then any players without a team.
            if (_match == null) return string.Empty;
            var sb = new System.Text.StringBuilder();
            AppendTeamBlock(sb, Team.Red);
            AppendTeamBlock(sb, Team.Blue);
            bool ffa = false;
            foreach (MatchStanding entry in _match.Standings)
                if (entry.Team == Team.None) { ffa = true; break; }
            if (ffa)
                foreach (MatchStanding entry in _match.Standings)
                    if (entry.Team == Team.None)
                    {
                        string outMark = entry.IsOut ? OutMark : string.Empty;
                        sb.AppendLine($"   {outMark}{entry.Name}    <color=#{ElimHex}>E {entry.Score}</color>");
                    }
            return sb.ToString();
        }

        /// <summary>
        /// Gives six RGB hex digits with no alpha and no '#', ready to insert after '&lt;color=#'
        /// in TMP rich text.
        /// </summary>
        private static string Hex(Color c)
        {
            return ColorUtility.ToHtmlStringRGB(c);
        }

        /// <summary>One team's block: tinted heading with the win count, a column
        /// header, then one row per player.</summary>
        private void AppendTeamBlock(System.Text.StringBuilder sb, Team team)
        {
            // The heading, names and column header share the team's hex color. Rows are indented
            // three spaces, and a blank line closes the block so the next team starts apart.
            string hex = Hex(TeamPalette.Of(team));
            sb.AppendLine($"<color=#{hex}>{TeamInfo.DisplayName(team)} — {_match.GetTeamRoundWins(team)} galibiyet</color>");
            sb.AppendLine("   " + ColumnHeader());
            foreach (MatchStanding entry in _match.Standings)
                if (entry.Team == team)
                {
                    string outMark = entry.IsOut ? OutMark : string.Empty;
                    sb.AppendLine("   " + outMark + "<color=#" + hex + ">" + entry.Name + "</color>" + RowScoreText(team, entry.Score));
                }
            sb.AppendLine();
        }

        /// <summary>
        /// Wins are this team's round wins, and losses are the other team's (Blue for Red, Red for
        /// Blue). Every row of a team therefore shows the same W and L, and only elims changes. For
        /// example, Red 3 and Blue 1 gives every red row W 3 and L 1.
        /// </summary>
        private string RowScoreText(Team team, int elims)
        {
            // Won (yellow), lost (gray-blue) and eliminations columns.
            int wins = _match.GetTeamRoundWins(team);
            int losses = _match.GetTeamRoundWins(team == Team.Red ? Team.Blue : Team.Red);
            return $"{ColW}<color=#{WinHex}>{wins}</color>{ColL}<color=#{LossHex}>{losses}</color>{ColE}<color=#{ElimHex}>{elims}</color>";
        }

        /// <summary>
        /// Uses the same ColW, ColL and ColE &lt;pos&gt; stops as RowScoreText, so the headings
        /// line up over the numbers at 48%, 64% and 80% of the line width.
        /// </summary>
        private string ColumnHeader()
        {
            return "<color=#" + Hex(UITheme.TextMuted) + ">OYUNCU" + ColW + "W" + ColL + "L" + ColE + "E</color>";
        }

        /// <summary>
        /// Column version of a team block without the heading, since the column chip carries the
        /// name and wins. Rows of players who are out are wrapped in &lt;alpha=#77&gt; …
        /// &lt;alpha=#FF&gt;, so the dimming ends before the next row.
        /// </summary>
        private string BuildTeamColumnText(Team team)
        {
            string hex = Hex(TeamPalette.Of(team));
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(ColumnHeader()).AppendLine();
            foreach (MatchStanding entry in _match.Standings)
                if (entry.Team == team)
                {
                    if (entry.IsOut) sb.Append("<alpha=#77>").Append(OutMark);        // dim players who are out
                    sb.Append("<color=#").Append(hex).Append('>').Append(entry.Name).Append("</color>").Append(RowScoreText(team, entry.Score));
                    if (entry.IsOut) sb.Append("<alpha=#FF>");
                    sb.AppendLine();
                }
            return sb.Length == 0 ? "—" : sb.ToString();
        }

        /// <summary>
        /// The state is stored before RefreshTimerLabel so the label uses the new mode. Entering
        /// RoundOver pops the banner. Any other state fades a visible banner out, first stopping a
        /// running pop so it can't keep rescaling during the fade.
        /// </summary>
        private void OnMatchStateChanged(MatchState state)
        {
            _matchState = state;
            RefreshTimerLabel();
            if (state == MatchState.Active) _audio?.Play(AudioCue.CountdownGo);

            if (state == MatchState.RoundOver)
                ShowWinnerBanner();
            else if (_winnerGroup != null && _winnerGroup.alpha > 0f)
            {
                if (_winnerAnim != null) { StopCoroutine(_winnerAnim); _winnerAnim = null; }   // cancel a mid-flight pop
                StartCoroutine(FadeGroup(_winnerGroup, 0f, 0.25f));
            }

            // Leaving Countdown hides the digit and resets _lastCount to -1, so the first second
            // of the next countdown always differs and pops.
            if (state != MatchState.Countdown && _countGroup != null)
            {
                _countGroup.alpha = 0f;           // leaving the countdown
                _lastCount = -1;
            }

            // Any state other than SetOver clears _resultsShown and fades the results out. The
            // next SetOver then reopens them through OnRoundOver or EnsureResultsVisible.
            if (state != MatchState.SetOver)
            {
                _resultsShown = false;
                if (_resultsGroup != null)
                {
                    _resultsGroup.blocksRaycasts = false;
                    StartCoroutine(FadeGroup(_resultsGroup, 0f, 0.2f));
                }
            }
        }

        /// <summary>Safety net: while the match is in Results, make sure the results
        /// overlay is up and blocking input.</summary>
        private void EnsureResultsVisible()
        {
            // Runs every frame from Update. If SetOver is reached without OnRoundOver having
            // fired, it calls OnRoundOver itself with the match's WinnerName. It then raises the
            // overlay's alpha to 1 if it is lower and keeps it blocking input.
            if (_match == null || _match.State != MatchState.SetOver) return;
            if (!_resultsShown) OnRoundOver(_match.WinnerName);
            if (_resultsGroup != null)
            {
                if (_resultsGroup.alpha < 1f) _resultsGroup.alpha = 1f;
                _resultsGroup.blocksRaycasts = true;
            }
        }

        private void RefreshTimerLabel()
        {
            RefreshTimerLabel(_match != null ? _match.TimeRemaining : 0f);
        }

        /// <summary>
        /// Seconds are rounded up and floored at 0: 125.2 shows 2:06, and a negative time shows
        /// 0:00. In Lobby the label shows the player count out of 2 until two players are counted,
        /// then the auto-start text with the seconds.
        /// </summary>
        private void RefreshTimerLabel(float t)
        {
            if (_timerLabel == null) return;
            int seconds = Mathf.Max(0, Mathf.CeilToInt(t));
            // The color is reset on every call, so the overtime highlight doesn't linger after the
            // state changes.
            _timerLabel.color = TextMain;
            switch (_matchState)
            {
                case MatchState.Lobby:
                    int n = _match != null ? _match.PlayerCount : 0;
                    _timerLabel.fontSize = 20f;
                    _timerLabel.text = n < 2
                        ? $"Oyuncular bekleniyor\n{n}/2"
                        : $"Otomatik başlıyor… {seconds}\n(host BAŞLAT)";
                    break;
                case MatchState.Countdown:
                    // The Countdown label reads _match.TimeRemaining directly; for example, 75.4
                    // shows 1:16. The big digit is driven from the passed-in seconds once 15 or
                    // fewer remain.
                    int secTotal = Mathf.Max(0, Mathf.CeilToInt(_match != null ? _match.TimeRemaining : 0f));
                    _timerLabel.fontSize = 30f;
                    _timerLabel.text = $"{secTotal / 60}:{secTotal % 60:00}";
                    if (seconds <= 15) DriveCountdownCounter(seconds);
                    break;
                default:
                    _timerLabel.fontSize = 30f;
                    // In Active at zero or below, the overtime text in the highlight color
                    // replaces 0:00. Other states just show m:ss.
                    if (seconds <= 0 && _matchState == MatchState.Active)
                    {
                        _timerLabel.text = "UZATMA";                // overtime
                        _timerLabel.color = UITheme.Highlight;
                    }
                    else _timerLabel.text = $"{seconds / 60}:{seconds % 60:00}";
                    break;
            }
        }

        /// <summary>
        /// Like AddBg with a caller-chosen radius, but it creates a new child named "Panel" and
        /// returns its Image, so callers such as the results glows can recolor it later.
        /// </summary>
        private static Image AddRoundedPanel(Transform parent, Vector2 pos, Vector2 size, int radius, Color color)
        {
            var img = MakeRect(parent, "Panel", new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), pos, size)
                .gameObject.AddComponent<Image>();
            img.sprite = UISprites.Rounded(radius);
            img.type = Image.Type.Sliced;
            img.color = color;
            img.raycastTarget = false;
            return img;
        }

        /// <summary>Round results overlay: dimmed backdrop, glowing card, title, standings
        /// body and a "new set" button. Built lazily on the first round over.</summary>
        private void BuildResultsOverlay()
        {
            // Parented to _canvasRoot rather than taking a parameter, because it runs lazily from
            // OnRoundOver after BuildCanvas. It is added as the last child, so it draws above
            // every canvas child that already exists.
            var go = new GameObject("ResultsOverlay");
            go.transform.SetParent(_canvasRoot, false);
            var rt = go.AddComponent<RectTransform>();
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero; rt.offsetMax = Vector2.zero;
            _resultsGroup = go.AddComponent<CanvasGroup>();
            _resultsGroup.alpha = 0f;
            _resultsGroup.blocksRaycasts = false;
            go.AddComponent<Image>().color = UITheme.PanelDim;

            // Three rounded panels share a centre 8 units up: the outer glow (1292×712), the inner
            // glow (1232×652) and the 1180×600 card. This gives a 30-unit ring, then a 26-unit
            // ring, around the card. The glows start as fully transparent white until
            // ApplyWinnerGlow tints them.
            _resultsGlowOuter = AddRoundedPanel(go.transform, new Vector2(0f, 8f), new Vector2(1292f, 712f), 44, new Color(1f, 1f, 1f, 0f));
            _resultsGlowInner = AddRoundedPanel(go.transform, new Vector2(0f, 8f), new Vector2(1232f, 652f), 40, new Color(1f, 1f, 1f, 0f));
            AddRoundedPanel(go.transform, new Vector2(0f, 8f), new Vector2(1180f, 600f), 34, UITheme.Panel(0.94f));

            _resultsTitle = MakeCenteredLabel(go.transform, "Set bitti", 64f, new Vector2(0f, 200f), new Vector2(1140f, 110f));
            _resultsTitle.color = UITheme.Highlight;
            _resultsBody = MakeCenteredLabel(go.transform, string.Empty, 24f, new Vector2(0f, 20f), new Vector2(900f, 320f));
            _resultsBody.alignment = TextAlignmentOptions.TopLeft;
            _resultsBody.fontStyle = FontStyles.Normal;

            // Clicking calls StartRound on the match service if one is set. The overlay itself
            // only fades once the state leaves SetOver.
            var btnGo = new GameObject("PlayAgain", typeof(RectTransform), typeof(Image), typeof(Button));
            btnGo.transform.SetParent(go.transform, false);
            var btnRt = btnGo.GetComponent<RectTransform>();
            btnRt.anchorMin = btnRt.anchorMax = new Vector2(0.5f, 0.5f);
            btnRt.pivot = new Vector2(0.5f, 0.5f);
            btnRt.anchoredPosition = new Vector2(0f, -200f);
            btnRt.sizeDelta = new Vector2(420f, 92f);
            var btnImg = btnGo.GetComponent<Image>();
            btnImg.sprite = UISprites.Rounded(24);
            btnImg.type = Image.Type.Sliced;
            btnImg.color = UITheme.Primary;
            var btnLabel = MakeCenteredLabel(btnGo.transform, "Yeni Set", 30f, Vector2.zero, new Vector2(420f, 92f));
            btnLabel.color = UITheme.TextOnLight;
            // Re-anchors the label to stretch over the whole button, replacing the fixed centre
            // anchors that MakeCenteredLabel set.
            btnLabel.rectTransform.anchorMin = Vector2.zero;
            btnLabel.rectTransform.anchorMax = Vector2.one;
            btnLabel.rectTransform.offsetMin = Vector2.zero;
            btnLabel.rectTransform.offsetMax = Vector2.zero;
            btnGo.GetComponent<Button>().onClick.AddListener(() => _match?.StartRound());
        }

        /// <summary>
        /// Every label starts bold, centred, TextMain-colored and non-raycast; callers override
        /// color, alignment or style afterwards. Anchors and pivot are centred, so pos is an offset
        /// from the parent's centre and sz is the exact size.
        /// </summary>
        private static TextMeshProUGUI MakeCenteredLabel(Transform parent, string text, float size, Vector2 pos, Vector2 sz)
        {
            var go = new GameObject("Label");
            go.transform.SetParent(parent, false);
            var rt = go.AddComponent<RectTransform>();
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = pos;
            rt.sizeDelta = sz;
            var label = go.AddComponent<TextMeshProUGUI>();
            label.text = text;
            label.fontSize = size;
            label.color = TextMain;
            label.fontStyle = FontStyles.Bold;
            label.alignment = TextAlignmentOptions.Center;
            label.raycastTarget = false;
            return label;
        }

        /// <summary>Small "AIR" bar, bottom-right; shown only while SetBreath says so.</summary>
        private void BuildBreathBar(Transform canvasRoot)
        {
            // Anchor and pivot are both the bottom-right corner, so the 260×22 panel sits 24 units
            // in from the right edge and 86 up from the bottom.
            var panel = MakeRect(canvasRoot, "Breath_Panel", new Vector2(1f, 0f), new Vector2(1f, 0f), new Vector2(1f, 0f), new Vector2(-24f, 86f), new Vector2(260f, 22f));
            _breathGroup = panel.gameObject.AddComponent<CanvasGroup>();
            _breathGroup.alpha = 0f;
            _breathGroup.blocksRaycasts = false;
            var bg = panel.gameObject.AddComponent<Image>();
            bg.sprite = UISprites.Rounded(10);
            bg.type = Image.Type.Sliced;
            bg.color = UITheme.Panel(0.85f);
            bg.raycastTarget = false;

            var fillGo = new GameObject("Fill");
            fillGo.transform.SetParent(panel, false);
            var fillRt = fillGo.AddComponent<RectTransform>();
            // The fill is anchored to the left edge with a left pivot, so sizeDelta.x is its
            // width, growing rightward from 2 units in. The -4 height leaves 2 units above and
            // below, and a 256 width ends 2 units short of the panel's right edge.
            fillRt.anchorMin = new Vector2(0f, 0f); fillRt.anchorMax = new Vector2(0f, 1f);
            fillRt.pivot = new Vector2(0f, 0.5f);
            fillRt.anchoredPosition = new Vector2(2f, 0f);
            fillRt.sizeDelta = new Vector2(256f, -4f);
            _breathFill = fillGo.AddComponent<Image>();
            _breathFill.color = new Color(0.36f, 0.84f, 0.96f, 1f);
            _breathFill.raycastTarget = false;
            // Cached full width; SetBreath scales it by the fraction.
            _breathFillWidth = 256f;

            var lblGo = new GameObject("Label");
            lblGo.transform.SetParent(panel, false);
            var lblRt = lblGo.AddComponent<RectTransform>();
            lblRt.anchorMin = Vector2.zero; lblRt.anchorMax = Vector2.one;
            lblRt.offsetMin = new Vector2(8f, 0f); lblRt.offsetMax = new Vector2(-8f, 0f);
            var lbl = lblGo.AddComponent<TextMeshProUGUI>();
            lbl.text = "AIR";
            lbl.fontSize = 12f;
            lbl.color = new Color(0.92f, 0.96f, 1f, 1f);
            lbl.fontStyle = FontStyles.Bold;
            lbl.alignment = TextAlignmentOptions.MidlineLeft;
            lbl.raycastTarget = false;
        }

        /// <summary>
        /// Clamps the fraction to 0..1 and uses it for both the fill width and the color, which
        /// runs from red at 0 to cyan at 1. For example, 0.5 gives a 128-wide bar halfway between
        /// the two colors. visible only changes alpha, so the bar keeps its last values while
        /// hidden.
        /// </summary>
        public void SetBreath(float fraction01, bool visible)
        {
            if (_breathFill == null || _breathGroup == null) return;
            float f = Mathf.Clamp01(fraction01);
            var rt = _breathFill.rectTransform;
            var size = rt.sizeDelta;
            size.x = _breathFillWidth * f;
            rt.sizeDelta = size;
            _breathFill.color = Color.Lerp(new Color(0.95f, 0.3f, 0.25f, 1f), new Color(0.36f, 0.84f, 0.96f, 1f), f);
            _breathGroup.alpha = visible ? 1f : 0f;
        }

        /// <summary>
        /// Transparent black full-screen Image. SetFadeAlpha changes its alpha and turns raycast
        /// blocking on above 0.01. It is placed as the last sibling so it covers everything built
        /// before it; the victory overlay is created after it and sits on top.
        /// </summary>
        private void BuildFadeOverlay(Transform canvasRoot)
        {
            var go = new GameObject("FadeOverlay");
            go.transform.SetParent(canvasRoot, false);
            var rt = go.AddComponent<RectTransform>();
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero; rt.offsetMax = Vector2.zero;
            _fadeOverlay = go.AddComponent<Image>();
            _fadeOverlay.color = new Color(0f, 0f, 0f, 0f);
            _fadeOverlay.raycastTarget = false;
            go.transform.SetSiblingIndex(canvasRoot.childCount - 1);
        }

        /// <summary>
        /// Full-screen backdrop that blocks clicks, with a title, subtitle and hint. Alpha, raycast
        /// blocking and interactable all start off, and ShowVictoryOverlay enables blocking and
        /// fades it in. The English texts are defaults that ApplyLocalizedText replaces once a
        /// localization service is present.
        /// </summary>
        private void BuildVictoryOverlay(Transform canvasRoot)
        {
            var go = new GameObject("VictoryOverlay");
            go.transform.SetParent(canvasRoot, false);
            var rt = go.AddComponent<RectTransform>();
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero; rt.offsetMax = Vector2.zero;
            _victoryGroup = go.AddComponent<CanvasGroup>();
            _victoryGroup.alpha = 0f;
            _victoryGroup.blocksRaycasts = false;
            _victoryGroup.interactable = false;
            var bg = go.AddComponent<Image>();
            bg.color = new Color(0.04f, 0.04f, 0.09f, 0.86f);
            bg.raycastTarget = true;

            var titleGo = new GameObject("Title");
            titleGo.transform.SetParent(go.transform, false);
            var titleRt = titleGo.AddComponent<RectTransform>();
            titleRt.anchorMin = new Vector2(0.5f, 0.5f);
            titleRt.anchorMax = new Vector2(0.5f, 0.5f);
            titleRt.pivot = new Vector2(0.5f, 0.5f);
            titleRt.anchoredPosition = new Vector2(0f, 80f);
            titleRt.sizeDelta = new Vector2(900f, 100f);
            _victoryTitle = titleGo.AddComponent<TextMeshProUGUI>();
            _victoryTitle.text = "VICTORY";
            _victoryTitle.fontSize = 64f;
            _victoryTitle.color = new Color(1f, 0.93f, 0.52f, 1f);
            _victoryTitle.fontStyle = FontStyles.Bold;
            _victoryTitle.alignment = TextAlignmentOptions.Center;

            var subGo = new GameObject("Subtitle");
            subGo.transform.SetParent(go.transform, false);
            var subRt = subGo.AddComponent<RectTransform>();
            subRt.anchorMin = new Vector2(0.5f, 0.5f);
            subRt.anchorMax = new Vector2(0.5f, 0.5f);
            subRt.pivot = new Vector2(0.5f, 0.5f);
            subRt.anchoredPosition = new Vector2(0f, 10f);
            subRt.sizeDelta = new Vector2(900f, 50f);
            _victorySubtitle = subGo.AddComponent<TextMeshProUGUI>();
            _victorySubtitle.text = string.Empty;
            _victorySubtitle.fontSize = 28f;
            _victorySubtitle.color = TextMain;
            _victorySubtitle.alignment = TextAlignmentOptions.Center;

            var hintGo = new GameObject("Hint");
            hintGo.transform.SetParent(go.transform, false);
            var hintRt = hintGo.AddComponent<RectTransform>();
            hintRt.anchorMin = new Vector2(0.5f, 0.5f);
            hintRt.anchorMax = new Vector2(0.5f, 0.5f);
            hintRt.pivot = new Vector2(0.5f, 0.5f);
            hintRt.anchoredPosition = new Vector2(0f, -90f);
            hintRt.sizeDelta = new Vector2(900f, 50f);
            _victoryHint = hintGo.AddComponent<TextMeshProUGUI>();
            _victoryHint.text = "[Space]  Play Again";
            _victoryHint.fontSize = 22f;
            _victoryHint.color = new Color(1f, 0.93f, 0.52f, 1f);
            _victoryHint.fontStyle = FontStyles.Bold;
            _victoryHint.alignment = TextAlignmentOptions.Center;
        }

        /// <summary>
        /// Pinned by its top-left corner, 18 units in from both edges. The two labels split the
        /// 78-unit height with a name line above and a smaller tag line below.
        /// </summary>
        private void BuildLogoBadge(Transform canvasRoot)
        {
            var badge = MakeRect(canvasRoot, "LogoBadge", new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(18f, -18f), new Vector2(232f, 78f));
            AddBg(badge, UITheme.PrimaryDeep, true);
            MakeCenteredLabel(badge, "SPLASH SQUAD", 24f, new Vector2(0f, 13f), new Vector2(220f, 32f)).fontStyle = FontStyles.Bold | FontStyles.Italic;
            MakeCenteredLabel(badge, "SU SAVAŞI — TAKIM MODU", 12f, new Vector2(0f, -19f), new Vector2(220f, 18f)).color = UITheme.Highlight;
        }

        /// <summary>Top-right stat cards: water tank (with a thin fill bar) and the weapon card.</summary>
        private void BuildStatsPanel(Transform canvasRoot)
        {
            // Water: chip + droplet, caption, thin tank bar, ratio count
            var water = AddStatCard(canvasRoot, "Water_Card",
                new Vector2(-18f, -18f), new Vector2(250f, 68f),
                UITheme.Primary, UISprites.Droplet(), UITheme.White,
                "SU TANKI", out _, out _waterPrefix, out _waterCount);
            // The dash shows until UpdateWaterGauge finds a controller with a water gun. The value
            // text is shrunk to 20 and its bottom raised to 15 so it sits above the tank bar.
            _waterCount.text = "—";
            _waterCount.fontSize = 20f;
            _waterCount.rectTransform.offsetMin = new Vector2(64f, 15f); // above the bar
            // A 6-unit strip along the card's bottom, between 6 and 12 units up. Its 64-unit left
            // inset lines it up with the caption and value text.
            var barGo = new GameObject("Water_Bar");
            barGo.transform.SetParent(water, false);
            var barRt = barGo.AddComponent<RectTransform>();
            barRt.anchorMin = new Vector2(0f, 0f); barRt.anchorMax = new Vector2(1f, 0f);
            barRt.offsetMin = new Vector2(64f, 6f); barRt.offsetMax = new Vector2(-14f, 12f);
            var barImg = barGo.AddComponent<Image>();
            barImg.sprite = UISprites.Rounded(3); barImg.type = Image.Type.Sliced;
            barImg.color = new Color(0.05f, 0.1f, 0.22f, 0.95f); barImg.raycastTarget = false;
            var fillGo = new GameObject("Fill");
            fillGo.transform.SetParent(barGo.transform, false);
            // The fill's right anchor starts at 0, so it has no width. SetWaterFrac moves
            // anchorMax.x between 0 and 1, and the zero offsets make the fill follow the anchors
            // exactly.
            _waterFillRT = fillGo.AddComponent<RectTransform>();
            _waterFillRT.anchorMin = Vector2.zero; _waterFillRT.anchorMax = new Vector2(0f, 1f);
            _waterFillRT.offsetMin = Vector2.zero; _waterFillRT.offsetMax = Vector2.zero;
            _waterFill = fillGo.AddComponent<Image>();
            _waterFill.color = WaterTint; _waterFill.raycastTarget = false;

            // Weapon: chip + active-weapon dot, weapon name, "current / max" ammo
            AddStatCard(canvasRoot, "Weapon_Card",
                new Vector2(-18f, -94f), new Vector2(250f, 68f),
                SnowTint, UISprites.Circle(), UITheme.White,
                "KARTOPU", out _weaponDot, out _weaponNameLabel, out _ammoText);
            // Placeholder; RefreshWeapon writes the current and max ammo once the throwable
            // service is injected.
            _ammoText.text = "0 / 0";

            // Hearts (IHealthService): a row of three under the weapon card, the first on the left.
            for (int i = 0; i < _hearts.Length; i++)
            {
                // Anchored top-right, so heart i is pushed left by (count-1-i)·40. With three
                // hearts, heart 0 is at -98, heart 1 at -58 and heart 2 at -18: 32-unit circles 40
                // apart, with the first heart on the left.
                var heart = MakeRect(canvasRoot, $"Heart_{i}", new Vector2(1f, 1f), new Vector2(1f, 1f), new Vector2(1f, 1f),
                    new Vector2(-18f - (_hearts.Length - 1 - i) * 40f, -170f), new Vector2(32f, 32f)).gameObject.AddComponent<Image>();
                heart.sprite = UISprites.Circle();
                heart.color = HeartFull;
                heart.raycastTarget = false;
                _hearts[i] = heart;
            }
        }

        /// <summary>
        /// Pins a card to the top-right corner with a circular chip at its left holding the icon.
        /// The caption fills the upper half and the value the lower half, both starting 64 units in
        /// to clear the 42-unit chip at 12. Returns the card so extras such as the water bar can be
        /// added, and hands back the chip, caption and value for later updates.
        /// </summary>
        private static RectTransform AddStatCard(Transform canvasRoot, string name, Vector2 pos, Vector2 size,
                                                 Color chipColor, Sprite icon, Color iconTint, string caption,
                                                 out Image chipImg, out TextMeshProUGUI captionText, out TextMeshProUGUI valueText)
        {
            var card = MakeRect(canvasRoot, name, new Vector2(1f, 1f), new Vector2(1f, 1f), new Vector2(1f, 1f), pos, size);
            AddBg(card, UITheme.Card, true);

            var chip = MakeRect(card, "Chip", new Vector2(0f, 0.5f), new Vector2(0f, 0.5f), new Vector2(0f, 0.5f), new Vector2(12f, 0f), new Vector2(42f, 42f));
            chipImg = chip.gameObject.AddComponent<Image>();
            chipImg.sprite = UISprites.Circle();
            chipImg.color = chipColor;
            chipImg.raycastTarget = false;
            var iconImg = MakeRect(chip, "Icon", new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(24f, 24f))
                .gameObject.AddComponent<Image>();
            iconImg.sprite = icon;
            iconImg.color = iconTint;
            iconImg.raycastTarget = false;

            captionText = new GameObject("Caption").AddComponent<TextMeshProUGUI>();
            captionText.transform.SetParent(card, false);
            var capRt = captionText.rectTransform;
            capRt.anchorMin = new Vector2(0f, 0.5f); capRt.anchorMax = Vector2.one;
            capRt.offsetMin = new Vector2(64f, 2f); capRt.offsetMax = new Vector2(-14f, -3f);
            captionText.text = caption;
            captionText.fontSize = 13f;
            captionText.color = UITheme.TextMuted;
            captionText.fontStyle = FontStyles.Bold;
            captionText.alignment = TextAlignmentOptions.BottomLeft;
            captionText.raycastTarget = false;

            valueText = new GameObject("Value").AddComponent<TextMeshProUGUI>();
            valueText.transform.SetParent(card, false);
            var valRt = valueText.rectTransform;
            valRt.anchorMin = Vector2.zero; valRt.anchorMax = new Vector2(1f, 0.5f);
            valRt.offsetMin = new Vector2(64f, 7f); valRt.offsetMax = new Vector2(-14f, 2f);
            valueText.text = string.Empty;
            valueText.fontSize = 22f;
            valueText.color = UITheme.TextPrimary;
            valueText.fontStyle = FontStyles.Bold;
            valueText.alignment = TextAlignmentOptions.TopLeft;
            valueText.raycastTarget = false;
            return card;
        }
    }
}
