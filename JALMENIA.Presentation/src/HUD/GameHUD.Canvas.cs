using System;
using JALMENIA.Core.Combat;
using JALMENIA.Core.Match;
using JALMENIA.Core.Audio;
using JALMENIA.Presentation.Combat;
using JALMENIA.Presentation.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace JALMENIA.Presentation.HUD
{
    /// <summary>
    /// The HUD's UI: building the Canvas hierarchy programmatically, the health bar and its
    /// screen effects (wet flash, vignette, soak drips), the spectate banner, the crosshair,
    /// hit marker, kill feed and chat, plus the refill hint.
    /// </summary>
    public sealed partial class GameHUD
    {
        /// <summary>
        /// Children are added in draw order. Later siblings render on top, so the fade overlay and
        /// then the victory overlay must stay last.
        /// </summary>
        private void BuildCanvas()
        {
            // --- Canvas ---
            var canvasGo = new GameObject("HUD_Canvas");
            canvasGo.transform.SetParent(transform, false);

            var canvas = canvasGo.AddComponent<Canvas>();
            // Taken after the Canvas is added: adding it swaps the Transform for a RectTransform.
            _canvasRoot = canvasGo.transform;
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // A sortingOrder of 10 draws this overlay canvas above overlay canvases with a lower
            // order.
            canvas.sortingOrder = 10;

            var scaler = canvasGo.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            // Layout is authored at 1920x1080. A match of 0.5 blends width and height scaling, so
            // both ultrawide and tall screens stay usable.
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            scaler.matchWidthOrHeight = 0.5f;

            canvasGo.AddComponent<GraphicRaycaster>();
            UIKit.EnsureEventSystem();

            // --- Branded logo badge ---
            BuildLogoBadge(canvasGo.transform);

            // --- Stats cards (top-right): water first, weapon below ---
            BuildStatsPanel(canvasGo.transform);

            // --- Bottom-center prompt panel ---
            BuildPromptPanel(canvasGo.transform);

            // --- Breath bar ---
            BuildBreathBar(canvasGo.transform);

            // --- Bottom-center HP bar ---
            BuildWetnessBar(canvasGo.transform);

            // --- Round timer + winner banner + countdown counter ---
            BuildRoundTimer(canvasGo.transform);
            BuildWinnerBanner(canvasGo.transform);
            BuildCountdownCounter(canvasGo.transform);

            // --- Wet flash + hurt vignette + soak overlay ---
            BuildWetFlash(canvasGo.transform);
            BuildHpVignette(canvasGo.transform);
            BuildSoakOverlay(canvasGo.transform);

            // --- Spectate banner (shown while soaked) ---
            BuildSpectateBanner(canvasGo.transform);

            // --- Standings overlay ---
            BuildStandingsOverlay(canvasGo.transform);

            // --- Crosshair + hit/kill feedback + chat ---
            BuildCenterDot(canvasGo.transform);
            BuildHitMarker(canvasGo.transform);
            BuildHitFeed(canvasGo.transform);
            BuildChat(canvasGo.transform);
            BuildRefillHint(canvasGo.transform);

            // --- Full-screen fade overlay ---
            BuildFadeOverlay(canvasGo.transform);

            // --- Victory overlay (LAST = on top of everything incl. the fade) ---
            BuildVictoryOverlay(canvasGo.transform);
        }

        /// <summary>A bottom-center HP bar: fill + "x/100". It counts down toward soaking —
        /// at 0 the player is knocked out.</summary>
        private void BuildWetnessBar(Transform canvasRoot)
        {
            var panel = MakeRect(canvasRoot, "Wetness_Panel",
                new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(0.5f, 0f),
                new Vector2(0f, 96f), new Vector2(480f, 50f));
            _wetnessPanel = panel;
            var panelImg = panel.gameObject.AddComponent<Image>();
            panelImg.sprite = UISprites.Rounded(25);
            panelImg.type = Image.Type.Sliced;
            panelImg.color = UITheme.Card;
            panelImg.raycastTarget = false;

            // Fill — shrinks as health runs out
            var fillGo = new GameObject("Fill");
            fillGo.transform.SetParent(panel, false);
            var fillRt = fillGo.AddComponent<RectTransform>();
            // The fill is anchored and pivoted on the left, so shrinking sizeDelta.x empties it
            // toward the left edge.
            fillRt.anchorMin = new Vector2(0f, 0f); fillRt.anchorMax = new Vector2(0f, 1f);
            fillRt.pivot = new Vector2(0f, 0.5f);
            fillRt.anchoredPosition = new Vector2(5f, 0f);
            // 470 wide is the 480 panel minus a 5 px inset on each side. The -10 height gives a 5
            // px inset at top and bottom.
            fillRt.sizeDelta = new Vector2(470f, -10f);
            _wetnessFill = fillGo.AddComponent<Image>();
            _wetnessFill.sprite = UISprites.Rounded(20);
            _wetnessFill.type = Image.Type.Sliced;
            _wetnessFill.color = HpFull; _wetnessFill.raycastTarget = false;
            // The full-health width is cached. UpdateWetness multiplies it by the health fraction
            // each frame.
            _wetnessFillWidth = 470f;

            var lblGo = new GameObject("Label");
            lblGo.transform.SetParent(panel, false);
            var lblRt = lblGo.AddComponent<RectTransform>();
            lblRt.anchorMin = Vector2.zero; lblRt.anchorMax = Vector2.one;
            lblRt.offsetMin = Vector2.zero; lblRt.offsetMax = Vector2.zero;
            _wetnessLabel = lblGo.AddComponent<TextMeshProUGUI>();
            _wetnessLabel.text = "0%";
            _wetnessLabel.fontSize = 24f;
            _wetnessLabel.color = new Color(1f, 1f, 1f, 0.95f);
            _wetnessLabel.fontStyle = FontStyles.Bold;
            _wetnessLabel.alignment = TextAlignmentOptions.Center;
            _wetnessLabel.raycastTarget = false;
        }

        private void UpdateWetness()
        {
            if (_wetnessFill == null) return;

            // Find the local player's PlayerWetness if not yet ref'd (or it went inactive).
            if (_wetnessRef == null || !_wetnessRef.gameObject.activeInHierarchy)
            {
                var player = GameObject.FindWithTag("Player");
                if (player != null) _wetnessRef = player.GetComponent<PlayerWetness>();
            }

            UpdateWetFlash();

            // Spectate banner: shown while the local player is soaked.
            bool soaked = _wetnessRef != null && _wetnessRef.IsSoaked;
            if (_spectateBanner != null && _spectateBanner.activeSelf != soaked) _spectateBanner.SetActive(soaked);
            // On the rising edge into soaked, the flash is forced to full alpha, stronger than the
            // 0.75 from an ordinary hit.
            if (soaked && !_wasSoaked) _wetFlashAlpha = 1f;   // punch the flash on wet-out
            _wasSoaked = soaked;

            // Soak drips — the full-screen wet overlay fades in after wet-out
            if (_soakDrips != null)
            {
                // Fades in at 3 per second (about 0.33 s) and out at 4 per second (0.25 s).
                _soakAlpha = Mathf.MoveTowards(_soakAlpha, soaked ? 1f : 0f, Time.deltaTime * (soaked ? 3f : 4f));
                // The droplet layer tops out at 82% alpha so the scene stays visible.
                Color sc = _soakDrips.color; sc.a = _soakAlpha * 0.82f; _soakDrips.color = sc;
                if (_soakAlpha > 0f)
                {
                    Rect sur = _soakDrips.uvRect;
                    sur.y += Time.deltaTime * 0.06f;            // slow trickle
                    // The texture wraps (Repeat), so subtracting a whole 10 is seamless. It keeps
                    // the UV offset small for float precision.
                    if (sur.y > 10f) sur.y -= 10f;
                    _soakDrips.uvRect = sur;
                }
            }

            // The effects above still run without a player. The bar, label, punch and vignette
            // below need one.
            if (_wetnessRef == null) return;

            // 1 = dry (full), 0 = soaked (empty) — counts DOWN, like a health bar
            float health = _wetnessRef.IsSoaked ? 0f : 1f - _wetnessRef.Wetness01;

            var fillRt = _wetnessFill.rectTransform;
            var size = fillRt.sizeDelta;
            size.x = _wetnessFillWidth * health;
            fillRt.sizeDelta = size;

            _wetnessFill.color = Color.Lerp(HpLow, HpFull, health);

            // -1 marks soaked, which can never equal a rounded 0 to 100, so the label always
            // switches to the OUT text.
            int shown = _wetnessRef.IsSoaked ? -1 : Mathf.RoundToInt(health * 100f);
            if (shown != _lastHpShown)
            {
                _lastHpShown = shown;
                // only rebuild the TMP string when the displayed whole-% actually changed
                _wetnessLabel.text = shown < 0 ? "OUT! 0/100" : $"{shown}/100";
            }

            // Hit feedback: if the bar just dropped, give it a visible punch.
            if (health < _lastHp01 - 0.001f) _wetPunchT = 0f;
            _lastHp01 = health;
            if (_wetnessPanel != null)
            {
                _wetPunchT += Time.deltaTime;
                // A damped sine that is 0 at t=0 and peaks around t≈0.056 with k≈0.16 (a vertical
                // scale of about 1.16). It is negligible after roughly half a second.
                float k = 0.26f * Mathf.Exp(-9f * _wetPunchT) * Mathf.Sin(28f * _wetPunchT);
                _wetnessPanel.localScale = new Vector3(1f + k * 0.6f, 1f + k, 1f);

                if (_wetPunchT < 0.25f)
                {
                    // brief white flash on the fill
                    float hit = 1f - _wetPunchT / 0.25f;
                    // Runs after the health color lerp so it overrides it. The white blend falls
                    // from 60% to 0 over 0.25 s.
                    _wetnessFill.color = Color.Lerp(_wetnessFill.color, Color.white, hit * 0.6f);
                }
            }

            // Screen vignette that closes in and pulses as health runs out.
            if (_hpVignette != null)
            {
                // 0 below 60% wetness and 1 at 100%. For example, wetness 0.8 gives 0.5.
                float damage = Mathf.InverseLerp(0.6f, 1f, _wetnessRef.Wetness01); // only near the end
                // The pulse phase speeds up from 2.5 to 7 rad/s as damage grows, so the pulse
                // quickens near the end.
                _hpVignettePulse += Time.deltaTime * Mathf.Lerp(2.5f, 7f, damage);
                float pulse = 0.65f + 0.35f * Mathf.Sin(_hpVignettePulse);
                // Peak alpha is 0.55 at full damage. With zero damage the vignette is fully
                // transparent.
                Color vc = _hpVignette.color; vc.a = damage * pulse * 0.55f;
                _hpVignette.color = vc;
            }
        }

        /// <summary>Full-screen flash whenever wetness rises.</summary>
        private void UpdateWetFlash()
        {
            if (_wetFlash == null) return;
            float w = _wetnessRef != null ? _wetnessRef.Wetness01 : 0f;
            // Max keeps a larger flash, such as the 1.0 from wet-out, from being lowered by a hit
            // in the same frame.
            if (w > _lastWet01 + 0.001f) _wetFlashAlpha = Mathf.Max(_wetFlashAlpha, 0.75f);
            _lastWet01 = w;
            // Drains at 2.2 per second, so a 0.75 flash clears in about 0.34 s. The 0.55 factor
            // caps the on-screen alpha.
            if (_wetFlashAlpha > 0f) _wetFlashAlpha = Mathf.Max(0f, _wetFlashAlpha - Time.deltaTime * 2.2f);
            var c = WetFlashColor;
            c.a = _wetFlashAlpha * 0.55f;
            _wetFlash.color = c;
        }

        private void BuildWetFlash(Transform canvasRoot)
        {
            var go = new GameObject("WetFlash");
            go.transform.SetParent(canvasRoot, false);
            var rt = go.AddComponent<RectTransform>();
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero; rt.offsetMax = Vector2.zero;
            _wetFlash = go.AddComponent<Image>();
            _wetFlash.color = new Color(WetFlashColor.r, WetFlashColor.g, WetFlashColor.b, 0f);
            _wetFlash.raycastTarget = false;     // never eat clicks
        }

        /// <summary>Bottom-center translucent card shown while soaked; carries the
        /// spectated player's name with arrows.</summary>
        private void BuildSpectateBanner(Transform canvasRoot)
        {
            var go = MakeRect(canvasRoot, "SpectateBanner",
                new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(0.5f, 0f),
                new Vector2(0f, 196f), new Vector2(720f, 64f));
            // Panel alpha 0.55 keeps the scene visible behind the name.
            AddBg(go, UITheme.Panel(0.55f), true);   // translucent — never a black bar
            var label = new GameObject("Text").AddComponent<TextMeshProUGUI>();
            label.transform.SetParent(go, false);
            var rt = label.rectTransform;
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero; rt.offsetMax = Vector2.zero;
            label.text = string.Empty;
            label.fontSize = 40f;
            label.enableAutoSizing = true;
            label.fontSizeMin = 26f;
            label.fontSizeMax = 40f;
            label.color = Color.white;
            label.fontStyle = FontStyles.Bold;
            label.alignment = TextAlignmentOptions.Center;
            label.raycastTarget = false;
            _spectateLabel = label;
            _spectateBanner = go.gameObject;
            // Starts hidden. UpdateWetness shows it only while the local player is soaked.
            _spectateBanner.SetActive(false);
        }

        /// <summary>Fills the banner with the watched name between arrows;
        /// null / empty clears it.</summary>
        private void ApplySpectateName(string watchedName)
        {
            if (_spectateLabel == null) return;
            // Only the text is cleared on null or empty. Banner visibility still follows the
            // soaked state.
            _spectateLabel.text = string.IsNullOrEmpty(watchedName)
                ? string.Empty
                : "<color=#9FD3FF>←</color>   " + watchedName + "   <color=#9FD3FF>→</color>";
        }

        /// <summary>Center hit marker — an X that pops on a confirmed hit (kill = gold).
        /// Bars light up from ShowHitMarker; UpdateCombatFeedback handles fade + scale.</summary>
        private void BuildHitMarker(Transform canvasRoot)
        {
            var go = new GameObject("HitMarker");
            go.transform.SetParent(canvasRoot, false);
            _hitMarker = go.AddComponent<RectTransform>();
            _hitMarker.anchorMin = _hitMarker.anchorMax = new Vector2(0.5f, 0.5f);
            _hitMarker.pivot = new Vector2(0.5f, 0.5f);
            _hitMarker.anchoredPosition = Vector2.zero;
            _hitMarker.sizeDelta = new Vector2(60f, 60f);
            _hitMarkerBars = new Image[2];
            for (int i = 0; i < 2; i++)
            {
                var bar = new GameObject($"Bar_{i}");
                bar.transform.SetParent(_hitMarker, false);
                var rt = bar.AddComponent<RectTransform>();
                rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
                rt.pivot = new Vector2(0.5f, 0.5f);
                rt.sizeDelta = new Vector2(42f, 7f);
                // Two bars at +45° and -45° cross to form the X.
                rt.localRotation = Quaternion.Euler(0f, 0f, i == 0 ? 45f : -45f);
                var img = bar.AddComponent<Image>();
                img.color = new Color(HitNormal.r, HitNormal.g, HitNormal.b, 0f);
                img.raycastTarget = false;
                _hitMarkerBars[i] = img;
            }
        }

        /// <summary>The crosshair: an anti-aliased ring with a dark halo plus a center
        /// dot. The ring group reacts to each shot (UpdateCrosshair eases it back).</summary>
        private void BuildCenterDot(Transform canvasRoot)
        {
            var root = new GameObject("Crosshair");
            root.transform.SetParent(canvasRoot, false);
            var rootRt = root.AddComponent<RectTransform>();
            rootRt.anchorMin = rootRt.anchorMax = new Vector2(0.5f, 0.5f);
            rootRt.pivot = new Vector2(0.5f, 0.5f);
            rootRt.anchoredPosition = Vector2.zero;
            rootRt.sizeDelta = Vector2.zero;

            // The ring group — the part that reacts to shots
            var ring = new GameObject("RingGroup").AddComponent<RectTransform>();
            ring.SetParent(rootRt, false);
            ring.anchorMin = ring.anchorMax = new Vector2(0.5f, 0.5f);
            ring.pivot = new Vector2(0.5f, 0.5f);
            ring.anchoredPosition = Vector2.zero;
            ring.sizeDelta = Vector2.zero;
            _crossRing = ring;

            // The halo is added before the core, so the 52 px dark ring sits behind the 46 px
            // colored ring and outlines it.
            MakeRingPiece(ring, "Ring_Halo", 52f, CrossOutline, out _);
            MakeRingPiece(ring, "Ring_Core", 46f, UITheme.Primary, out _);

            // Center dot: dark halo behind a smaller core
            MakeDotPiece(rootRt, "Dot_Halo", 8f, CrossOutline);
            MakeDotPiece(rootRt, "Dot_Core", 5f, UITheme.Primary);
        }

        private static void MakeDotPiece(Transform parent, string name, float size, Color color)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            var rt = go.AddComponent<RectTransform>();
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = Vector2.zero;
            rt.sizeDelta = new Vector2(size, size);
            var img = go.AddComponent<Image>();
            img.sprite = UISprites.Circle();
            img.type = Image.Type.Simple;
            img.color = color;
            img.raycastTarget = false;
        }

        /// <summary>One crosshair ring piece drawn with the anti-aliased annulus sprite.</summary>
        private static void MakeRingPiece(Transform parent, string name, float diameter, Color color, out RectTransform rt)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            rt = go.AddComponent<RectTransform>();
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = Vector2.zero;
            rt.sizeDelta = new Vector2(diameter, diameter);
            var img = go.AddComponent<Image>();
            img.sprite = CrossRingSprite();
            img.type = Image.Type.Simple;
            img.color = color;
            img.raycastTarget = false;
        }

        private static Sprite CrossRingSprite()
        {
            // Built once and cached in a static, so every ring piece and every HUD instance shares
            // one texture.
            if (_crossRingSprite != null) return _crossRingSprite;
            const int s = 64;
            const float r = 27f;                 // inner radius of the ring
            var tex = new Texture2D(s, s, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp };
            var px = new Color32[s * s];
            for (int y = 0; y < s; y++)
                for (int x = 0; x < s; x++)
                {
                    // Distance is measured from pixel centers (+0.5) to the texture center at 32.
                    float dx = x + 0.5f - s / 2f, dy = y + 0.5f - s / 2f;
                    float d = Mathf.Sqrt(dx * dx + dy * dy);
                    // The outer edge sits at radius 32 and the inner edge at r=27, giving a ring
                    // about 5 px thick in the 64 px texture, scaled to each piece's diameter.
                    float near = Mathf.Clamp01((s / 2f - d) / 1.5f);       // 1.5px outer AA
                    float far = Mathf.Clamp01((d - r) / 1.5f);             // 1.5px inner AA
                    float a = Mathf.Min(near, far);                        // ring = inside outer, outside inner
                    px[y * s + x] = new Color32(255, 255, 255, (byte)(a * 255f));
                }
            tex.SetPixels32(px); tex.Apply();
            _crossRingSprite = Sprite.Create(tex, new Rect(0, 0, s, s), new Vector2(0.5f, 0.5f), 100f);
            return _crossRingSprite;
        }

        /// <summary>On a shot the ring tightens, then eases back to the resting size.</summary>
        private void UpdateCrosshair()
        {
            if (_crossRing == null) return;
            // Bloom drops from 1 to 0 at 5 per second, so the ring recovers in 0.2 s.
            _crossBloom = Mathf.Max(0f, _crossBloom - Time.deltaTime * 5f);   // eases back over ~0.2s
            float s = 1f - 0.3f * _crossBloom;                                // down to -30% on a shot
            _crossRing.localScale = new Vector3(s, s, 1f);
        }

        /// <summary>Kill-feed lines, top-right; newest on top, fade.</summary>
        private void BuildHitFeed(Transform canvasRoot)
        {
            for (int i = 0; i < FeedLines; i++)
            {
                var txt = new GameObject($"Feed_{i}").AddComponent<TextMeshProUGUI>();
                txt.transform.SetParent(canvasRoot, false);
                var rt = txt.rectTransform;
                rt.anchorMin = rt.anchorMax = new Vector2(1f, 1f);
                rt.pivot = new Vector2(1f, 1f);
                // Rows are stacked 34 px apart, starting 240 px below the top edge.
                rt.anchoredPosition = new Vector2(-24f, -240f - i * 34f);   // below the stat cards
                rt.sizeDelta = new Vector2(460f, 32f);
                txt.fontSize = 22f;
                txt.fontStyle = FontStyles.Bold;
                txt.alignment = TextAlignmentOptions.Right;
                txt.color = new Color(1f, 1f, 1f, 0f);
                txt.raycastTarget = false;
                // An age of 999 is past the 3.2 s cutoff, so UpdateCombatFeedback treats the row
                // as idle.
                _feed[i] = txt; _feedAge[i] = 999f;
            }
        }

        /// <summary>Chat log: bubbles bottom-left that fade like notifications, with the
        /// compose pill just below them.</summary>
        private void BuildChat(Transform canvasRoot)
        {
            _chatComposeGroup = BuildChatLine(canvasRoot, "ChatCompose", new Vector2(ChatX, ChatBottom), ChatComposeH,
                                              26f, out _chatComposeLabel, out _chatComposeRect);
            _chatComposeLabel.color = new Color(0.96f, 0.99f, 1f, 1f);
            _chatComposeGroup.gameObject.SetActive(false);

            for (int i = 0; i < ChatToastLines; i++)
            {
                _chatToastGroups[i] = BuildChatLine(canvasRoot, $"Chat_{i}",
                    new Vector2(ChatX, ChatBottom + ChatComposeH + ChatGap + i * ChatLineH), ChatLineH,
                    22f, out _chatToasts[i], out _chatToastRects[i]);
                _chatToastGroups[i].alpha = 0f;
                // Any age above 900 marks a hidden slot. UpdateChat keeps its alpha at 0 and does
                // not age it.
                _chatToastAge[i] = 999;      // >900 = hidden
            }
        }

        private CanvasGroup BuildChatLine(Transform parent, string name, Vector2 pos, float height, float fontSize,
                                          out TextMeshProUGUI label, out RectTransform pill)
        {
            pill = MakeRect(parent, name, new Vector2(0f, 0f), new Vector2(0f, 0f), new Vector2(0f, 0f), pos, new Vector2(260f, height));
            var group = pill.gameObject.AddComponent<CanvasGroup>();
            group.interactable = false;          // never steals a click
            group.blocksRaycasts = false;
            var img = pill.gameObject.AddComponent<Image>();
            img.sprite = UISprites.Rounded(9);
            img.type = Image.Type.Sliced;
            img.color = new Color(0.04f, 0.07f, 0.13f, 0.72f);
            img.raycastTarget = false;

            // Text is a child with its own RectTransform, padded inside the pill.
            label = new GameObject("Text").AddComponent<TextMeshProUGUI>();
            label.transform.SetParent(pill, false);
            var trt = label.rectTransform;
            trt.anchorMin = Vector2.zero; trt.anchorMax = Vector2.one;
            trt.offsetMin = new Vector2(14f, 0f);          // left/right padding
            trt.offsetMax = new Vector2(-14f, 0f);
            label.fontSize = fontSize;
            label.fontStyle = FontStyles.Bold;
            label.alignment = TextAlignmentOptions.Left;
            label.color = Color.white;
            label.raycastTarget = false;
            label.textWrappingMode = TextWrappingModes.NoWrap;
            label.overflowMode = TextOverflowModes.Ellipsis;
            return group;
        }

        /// <summary>Pill grows with its text (28px padding), clamped between minW and ChatMaxWidth.</summary>
        private static void FitChatPill(RectTransform pill, TextMeshProUGUI label, float minW = 80f)
        {
            if (pill == null || label == null) return;
            label.ForceMeshUpdate();
            // Example: a 200 px preferred width gives a 228 px pill. Very short text stays at minW
            // and long text stops at 720.
            float w = Mathf.Clamp(label.preferredWidth + 28f, minW, ChatMaxWidth);
            pill.sizeDelta = new Vector2(w, pill.sizeDelta.y);
        }

        /// <summary>Newest on top; oldest is pushed out. Width grows with the text.</summary>
        private void ShowChatToast(string nick, string message)
        {
            // Empty messages are dropped, as are calls before the chat lines exist.
            if (_chatToasts[0] == null || string.IsNullOrEmpty(message)) return;
            // Shift every line down one slot; the top line gets the new message.
            for (int i = ChatToastLines - 1; i > 0; i--)
            {
                _chatToasts[i].text = _chatToasts[i - 1].text;
                _chatToastAge[i] = _chatToastAge[i - 1];
            }
            string displayNick = string.IsNullOrEmpty(nick) ? "?" : nick;
            _chatToasts[0].text = "<color=#9FD3FF>" + displayNick + ":</color> <color=#FFFFFF>" + message + "</color>";
            _chatToastAge[0] = 0f;
            // Every pill is refit because each line's text moved to a different slot.
            for (int i = 0; i < ChatToastLines; i++) FitChatPill(_chatToastRects[i], _chatToasts[i]);
        }

        /// <summary>Holds each line, fades it, then clears it; then handles chat keys.</summary>
        private void UpdateChat()
        {
            for (int i = 0; i < ChatToastLines; i++)
            {
                var g = _chatToastGroups[i];
                if (g == null) continue;
                // A hidden slot only has its alpha held at 0. It does not age.
                if (_chatToastAge[i] > 900f) { if (g.alpha != 0f) g.alpha = 0f; continue; } // hidden slot
                _chatToastAge[i] += Time.deltaTime;
                float fade = _chatToastAge[i] - ChatToastHold;      // hold first
                // Fully visible for 4 s, then fading over 0.7 s. At age 4.35 the alpha is 0.5.
                float a = fade <= 0f ? 1f : Mathf.Clamp01(1f - fade / ChatToastFade);
                g.alpha = a;
                // Text is cleared once invisible, so a later shift does not carry stale text into
                // a visible slot.
                if (a <= 0f) { _chatToastAge[i] = 999f; _chatToasts[i].text = string.Empty; } // drop stale text
            }
            HandleChatInput();
        }

        /// <summary>Enter opens/sends; Escape cancels; Backspace deletes. While composing,
        /// InputGate.TextCaptureActive is held true so movement keys don't move the player.</summary>
        private void HandleChatInput()
        {
            var kb = UnityEngine.InputSystem.Keyboard.current;
            if (kb == null) return;
            if (!_chatComposing)
            {
                // Chat only while a game is live: not over VICTORY, not while paused.
                if (!_victoryVisible && Time.timeScale > 0f
                    && (kb.enterKey.wasPressedThisFrame || kb.numpadEnterKey.wasPressedThisFrame))
                    BeginChatCompose();
                return;
            }
            if (kb.escapeKey.wasPressedThisFrame) { EndChatCompose(); return; }
            if (kb.backspaceKey.wasPressedThisFrame && _chatBuffer.Length > 0)
            {
                // Removes the last character. Only one is removed per key press, with no
                // auto-repeat.
                _chatBuffer.Length--;
                RefreshComposeLabel();
            }
            // Runs after Backspace handling, so both can apply in one frame. SubmitChat closes the
            // box itself.
            if (kb.enterKey.wasPressedThisFrame || kb.numpadEnterKey.wasPressedThisFrame)
                SubmitChat();
        }

        private void BeginChatCompose()
        {
            _chatComposing = true;
            _chatBuffer.Length = 0;
            if (_chatComposeGroup != null)
            {
                _chatComposeGroup.gameObject.SetActive(true);
                _chatComposeGroup.alpha = 1f;
                RefreshComposeLabel();
            }
            var kb = UnityEngine.InputSystem.Keyboard.current;
            // Subscribed only when compose begins. EndChatCompose removes it, and the
            // _chatComposing guard there prevents a double unsubscribe.
            if (kb != null) kb.onTextInput += OnChatChar;
            // Holding this flag true keeps gameplay input from reading typed letters as movement.
            JALMENIA.Core.Input.InputGate.TextCaptureActive = true;
        }

        private void OnChatChar(char c)
        {
            if (!_chatComposing) return;
            // Characters below 32 (control codes) are skipped. Enter and Backspace are handled by
            // key polling in HandleChatInput.
            if (c < 32) return;                  // control / enter / backspace handled above
            if (_chatBuffer.Length >= ChatMaxLen) return;
            _chatBuffer.Append(c);
            RefreshComposeLabel();
        }

        private void RefreshComposeLabel()
        {
            if (_chatComposeLabel == null) return;
            _chatComposeLabel.text = $"<color=#9FD3FF>›</color> {_chatBuffer}<color=#9FD3FF>_</color>";
            FitChatPill(_chatComposeRect, _chatComposeLabel, 240f);
        }

        private void SubmitChat()
        {
            // The buffer is read before closing. Whitespace-only input becomes empty and is
            // discarded.
            string msg = _chatBuffer.ToString().Trim();
            EndChatCompose();
            if (msg.Length == 0) return;
            // Client spam guard: back-to-back sends are dropped.
            if (Time.unscaledTime - _lastChatSentTime < ChatSendCooldown) return;
            _lastChatSentTime = Time.unscaledTime;
            // Guarantees the relay never receives more than ChatMaxLen characters.
            if (msg.Length > ChatMaxLen) msg = msg.Substring(0, ChatMaxLen);
            if (_chatSender != null) _chatSender(msg);   // relay sends + echoes the local line
            else ShowChatToast("SEN", msg);              // no relay wired: at least show our own line
        }

        /// <summary>Idempotent close — also called from OnDestroy, so the
        /// keyboard handler can never leak past the Canvas.</summary>
        private void EndChatCompose()
        {
            // Safe to call repeatedly, including from OnDestroy and SetChatSender(null).
            if (!_chatComposing) return;
            _chatComposing = false;
            var kb = UnityEngine.InputSystem.Keyboard.current;
            if (kb != null) kb.onTextInput -= OnChatChar;
            if (_chatComposeGroup != null) _chatComposeGroup.gameObject.SetActive(false);
            JALMENIA.Core.Input.InputGate.TextCaptureActive = false;
        }

        /// <summary>Full-screen soft-edged vignette whose alpha pulses as health runs out.
        /// Invisible when healthy.</summary>
        private void BuildHpVignette(Transform canvasRoot)
        {
            var go = new GameObject("HpVignette");
            go.transform.SetParent(canvasRoot, false);
            var rt = go.AddComponent<RectTransform>();
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero; rt.offsetMax = Vector2.zero;
            _hpVignette = go.AddComponent<Image>();
            _hpVignette.sprite = MakeVignetteSprite();
            _hpVignette.type = Image.Type.Simple;
            _hpVignette.color = new Color(0.1f, 0.42f, 0.95f, 0f);
            _hpVignette.raycastTarget = false;
        }

        /// <summary>Soft radial fill — transparent at the center, rising toward the edges.</summary>
        private static Sprite MakeVignetteSprite()
        {
            const int s = 64;
            var tex = new Texture2D(s, s, TextureFormat.RGBA32, false);
            tex.wrapMode = TextureWrapMode.Clamp;
            var px = new Color32[s * s];
            var c = new Vector2((s - 1) * 0.5f, (s - 1) * 0.5f);
            float max = c.x;                                    // center -> edge
            for (int y = 0; y < s; y++)
                for (int x = 0; x < s; x++)
                {
                    // Distance is normalized by the half-width, so the edge midpoints are 1 and
                    // the corners exceed 1 (the clamp below caps them).
                    float d = Vector2.Distance(new Vector2(x, y), c) / max;  // 0 center .. 1 edge
                    // At d 0.775 the value is 0.5, which squares to 0.25. The center 55% stays
                    // fully clear.
                    float a = Mathf.Clamp01((d - 0.55f) / 0.45f);            // 0 below 55%, 1 at edge
                    a = a * a;                                               // soft onset
                    px[y * s + x] = new Color32(255, 255, 255, (byte)(a * 255f));
                }
            tex.SetPixels32(px);
            // The second argument drops the CPU-side copy once the texture is on the GPU.
            tex.Apply(false, true);
            return Sprite.Create(tex, new Rect(0, 0, s, s), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect);
        }

        /// <summary>Droplets on screen whenever the local player is soaked — see UpdateWetness.</summary>
        private void BuildSoakOverlay(Transform canvasRoot)
        {
            var go = new GameObject("SoakDrips");
            go.transform.SetParent(canvasRoot, false);
            var rt = go.AddComponent<RectTransform>();
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero; rt.offsetMax = Vector2.zero;
            _soakDrips = go.AddComponent<RawImage>();
            _soakDrips.texture = MakeDropletTexture();
            // A UV width of 1.5 tiles the droplets 1.5 times across the screen. The vertical
            // offset is animated in UpdateWetness.
            _soakDrips.uvRect = new Rect(0f, 0f, 1.5f, 1f);
            _soakDrips.color = new Color(0.62f, 0.84f, 1f, 0f);
            _soakDrips.raycastTarget = false;
        }

        /// <summary>A 256px tileable texture of droplets over a faint tint, each with a
        /// top-left highlight.</summary>
        private static Texture2D MakeDropletTexture()
        {
            var tex = new Texture2D(256, 256, TextureFormat.RGBA32, true);
            tex.wrapMode = TextureWrapMode.Repeat;
            tex.filterMode = FilterMode.Trilinear;
            var px = new Color32[256 * 256];
            for (int i = 0; i < px.Length; i++) px[i] = new Color32(180, 215, 255, 14);   // the faint tint

            // A fixed seed gives the same droplet layout on every run and machine.
            var rnd = new System.Random(20260605); // fixed seed → stable layout
            for (int d = 0; d < 22; d++)
            {
                float cx = (float)rnd.NextDouble() * 256f, cy = (float)rnd.NextDouble() * 256f;
                // Radii range from 16 to 48 px. span covers the full disc around each center.
                float radius = 16f + (float)rnd.NextDouble() * 32f;
                int span = Mathf.CeilToInt(radius);
                int ox = (int)cx, oy = (int)cy;
                for (int yy = -span; yy <= span; yy++)
                    for (int xx = -span; xx <= span; xx++)
                    {
                        float dist = Mathf.Sqrt(xx * xx + yy * yy) / radius;
                        if (dist >= 1f) continue;
                        float fall = 1f - dist * dist;            // alpha falloff (adds over the tint)
                        // Highlight offset toward the top-left sells a raised drop.
                        float hx = (xx + radius * 0.32f) / (radius * 0.5f), hy = (yy - radius * 0.32f) / (radius * 0.5f);
                        float hi = Mathf.Clamp01(1f - (hx * hx + hy * hy));
                        // The double modulo wraps negative offsets too (-3 → 253), so drops
                        // crossing an edge continue on the opposite side and the tile stays
                        // seamless.
                        int pxx = ((ox + xx) % 256 + 256) % 256, pyy = ((oy + yy) % 256 + 256) % 256;
                        int i = pyy * 256 + pxx;
                        // Overlapping drops add their alpha, clamped to 255. The color takes the
                        // latest drop's highlight.
                        byte a = (byte)Mathf.Clamp(px[i].a + fall * 165f, 0, 255);
                        byte r = (byte)Mathf.Clamp(190f + hi * 65f, 0, 255);
                        byte g = (byte)Mathf.Clamp(220f + hi * 35f, 0, 255);
                        px[i] = new Color32(r, g, 255, a);
                    }
            }
            tex.SetPixels32(px);
            // Generates mipmaps for trilinear filtering and frees the CPU copy.
            tex.Apply(true, true);
            return tex;
        }

        /// <summary>Small centered hint shown while the water tank is empty, telling the
        /// player where to refill.</summary>
        private void BuildRefillHint(Transform canvasRoot)
        {
            var txt = new GameObject("RefillHint").AddComponent<TextMeshProUGUI>();
            txt.transform.SetParent(canvasRoot, false);
            var rt = txt.rectTransform;
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0f);
            rt.pivot = new Vector2(0.5f, 0f);
            rt.anchoredPosition = new Vector2(0f, 150f);                 // just above the prompt/wetness bar
            rt.sizeDelta = new Vector2(560f, 30f);
            txt.text = "Su bitti!  Havuza dal → tankı doldur";
            txt.fontSize = 22f;
            txt.fontStyle = FontStyles.Bold;
            txt.alignment = TextAlignmentOptions.Center;
            txt.color = new Color(0.55f, 0.85f, 1f, 1f);
            txt.raycastTarget = false;
            _refillHint = txt;
            _refillHint.gameObject.SetActive(false);
        }

        private void ShowHitMarker(bool eliminated, string victimName)
        {
            if (_hitMarker == null || _hitMarkerBars == null) return;
            _hitMarkerAlpha = 1f;
            // A kill pops larger (1.9) than a plain hit (1.4). Both ease back to 1 in
            // UpdateCombatFeedback.
            _hitMarkerScale = eliminated ? 1.9f : 1.4f;
            Color c = eliminated ? HitElim : HitNormal;
            c.a = 1f;
            for (int i = 0; i < _hitMarkerBars.Length; i++)
                if (_hitMarkerBars[i] != null) _hitMarkerBars[i].color = c;
        }

        private void PushFeed(string text, Color color)
        {
            if (_feed[0] == null) return;
            // Shifts bottom-up like the chat log. The oldest row drops off the bottom.
            for (int i = FeedLines - 1; i > 0; i--)
            {
                _feed[i].text = _feed[i - 1].text;
                _feed[i].color = _feed[i - 1].color;
                _feedAge[i] = _feedAge[i - 1];
            }
            _feed[0].text = text;
            // Forces full alpha whatever color is passed, because the fade works through alpha
            // alone.
            color.a = 1f;
            _feed[0].color = color;
            _feedAge[0] = 0f;
        }

        /// <summary>Fades and shrinks the hit marker, and ages out the kill feed.</summary>
        private void UpdateCombatFeedback()
        {
            if (_hitMarker != null && _hitMarkerBars != null && _hitMarkerAlpha > 0f)
            {
                _hitMarkerAlpha = Mathf.Max(0f, _hitMarkerAlpha - Time.deltaTime * 2.4f);
                // A frame-rate-dependent lerp toward 1, so it settles in roughly 0.3 s at typical
                // frame rates.
                _hitMarkerScale = Mathf.Lerp(_hitMarkerScale, 1f, Time.deltaTime * 10f);
                _hitMarker.localScale = Vector3.one * _hitMarkerScale;
                for (int i = 0; i < _hitMarkerBars.Length; i++)
                {
                    var bar = _hitMarkerBars[i];
                    if (bar == null) continue;
                    Color c = bar.color;
                    c.a = _hitMarkerAlpha;
                    bar.color = c;
                }
            }

            for (int i = 0; i < FeedLines; i++)
            {
                var line = _feed[i];
                // Rows older than 3.2 s are idle and skipped. The first 2.2 s are opaque, then the
                // row fades over 0.8 s, reaching 0 at 3.0 s.
                if (line == null || _feedAge[i] > 3.2f) continue;
                _feedAge[i] += Time.deltaTime;
                float a = _feedAge[i] < 2.2f ? 1f : Mathf.Clamp01(1f - (_feedAge[i] - 2.2f) / 0.8f);
                Color c = line.color;
                c.a = a;
                line.color = c;
            }
        }
    }
}
