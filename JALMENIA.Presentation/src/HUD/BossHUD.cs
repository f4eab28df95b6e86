/*
 * Shows a top-centre boss panel with a name and three pips, driven by the boss service's
 * OnPhaseChanged event rather than by polling. Construct builds the panel first, so the pips and
 * canvas group exist before the handler can run. It then subscribes and localizes the name, and
 * OnDestroy unsubscribes. Phase1 fills the pips and fades the panel in. Phase2 and Phase3 darken
 * pips from the left and recolour the rest. Defeated empties all pips and fades the panel out
 * after a real-time delay.
 */
using System.Collections;
using JALMENIA.Core.Combat;
using JALMENIA.Core.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace JALMENIA.Presentation.HUD
{
    /// <summary>Boss encounter HUD. Hidden until the boss enters Phase 1;
    /// a 3-pip HP strip tracks the phases. Panel built in code so the scene needs no
    /// hierarchy for it.</summary>
    public sealed class BossHUD : MonoBehaviour
    {
        private IBossService _boss;
        private ILocalizationService _loc;

        private CanvasGroup _group;
        private TextMeshProUGUI _nameLabel;
        /// <summary>
        /// One Image per pip, filled by BuildPanel; SetPips expects all three, which EnsurePanel
        /// ensures before subscription.
        /// </summary>
        private readonly Image[] _pips = new Image[3];

        /// <summary>
        /// Handle of the active fade, so Fade can stop it before starting another.
        /// </summary>
        private Coroutine _fade;
        private bool _panelBuilt;

        [Inject]
        public void Construct(IBossService boss, ILocalizationService loc)
        {
            // Injection may run before this view's Awake, so the panel must be live by here.
            EnsurePanel();
            _boss = boss;
            _loc = loc;
            // Subscribed only after EnsurePanel because the handler writes to _pips and _group;
            // phase changes raised before this point are not received.
            boss.OnPhaseChanged += OnPhaseChanged;
            ApplyLocalizedText();
        }

        private void ApplyLocalizedText()
        {
            if (_loc == null || _nameLabel == null) return;
            _nameLabel.text = _loc.Get("hud.boss.disco_ball_name");
        }

        private void Awake()
        {
            EnsurePanel();     // standalone dev-play fallback
        }

        private void OnDestroy()
        {
            // Removes the handler so the service's event no longer refers to this destroyed view;
            // _boss is still null if Construct never ran.
            if (_boss != null) _boss.OnPhaseChanged -= OnPhaseChanged;
        }

        private void OnPhaseChanged(BossPhase phase)
        {
            // Pips drain from left to right: Phase1 gives three white; Phase2 one dark and two
            // amber; Phase3 two dark and one red; Defeated all dark. Any other value changes
            // nothing.
            switch (phase)
            {
                case BossPhase.Phase1:
                    SetPips(PipFull, PipFull, PipFull);
                    // Only Phase1 fades the panel in; Phase2 and Phase3 just recolour, so they
                    // appear only if the panel is already visible.
                    Fade(1f);
                    break;
                case BossPhase.Phase2:
                    SetPips(PipEmpty, PipPhase2, PipPhase2);
                    break;
                case BossPhase.Phase3:
                    SetPips(PipEmpty, PipEmpty, PipPhase3);
                    break;
                case BossPhase.Defeated:
                    SetPips(PipEmpty, PipEmpty, PipEmpty);
                    // The delay, counted in real seconds, keeps the empty strip on screen before
                    // the fade-out begins.
                    StartCoroutine(DelayFadeOut(1.8f));
                    break;
            }
        }

        private void SetPips(Color c0, Color c1, Color c2)
        {
            _pips[0].color = c0;
            _pips[1].color = c1;
            _pips[2].color = c2;
        }

        private void Fade(float target)
        {
            // Stopping the previous fade keeps a single coroutine writing the group's alpha.
            if (_fade != null) StopCoroutine(_fade);
            _fade = StartCoroutine(FadeGroup(_group, target, 0.2f));
        }

        private IEnumerator DelayFadeOut(float delay)
        {
            // The realtime wait ignores Time.timeScale, like the unscaled fade that follows.
            yield return new WaitForSecondsRealtime(delay);
            Fade(0f);
        }

        private static IEnumerator FadeGroup(CanvasGroup group, float target, float duration)
        {
            float from = group.alpha;
            float t = 0f;
            while (t < 1f)
            {
                // With 0.2 s at 60 fps, each frame adds about 0.083 to t, finishing in 12 frames.
                // Starting from the current alpha lets an interrupted fade continue without a
                // jump.
                t += Time.unscaledDeltaTime / duration;
                group.alpha = Mathf.Lerp(from, target, Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t)));
                yield return null;
            }
            group.alpha = target;
        }

        // =========================================================
        //  PANEL BUILD
        // =========================================================

        private void EnsurePanel()
        {
            if (_panelBuilt) return;
            // The flag is set before building, so Construct and Awake, whichever runs first,
            // create the hierarchy exactly once.
            _panelBuilt = true;
            BuildPanel();
        }

        private static readonly Color BgColor    = new Color(0.04f, 0.04f, 0.09f, 0.82f);
        private static readonly Color NameColor  = new Color(1.00f, 0.82f, 0.20f, 1.00f);

        // Pip colours stream white → amber → red as phases advance.
        private static readonly Color PipFull   = new Color(1.00f, 1.00f, 1.00f, 1.0f);
        private static readonly Color PipEmpty  = new Color(0.20f, 0.20f, 0.24f, 1.0f);
        private static readonly Color PipPhase2 = new Color(1.00f, 0.55f, 0.10f, 1.0f);
        private static readonly Color PipPhase3 = new Color(1.00f, 0.12f, 0.12f, 1.0f);

        private void BuildPanel()
        {
            var canvasGo = new GameObject("BossHUD_Canvas");
            canvasGo.transform.SetParent(transform, false);
            var canvas = canvasGo.AddComponent<Canvas>();
            canvas.renderMode   = RenderMode.ScreenSpaceOverlay;
            // Order 11 places this canvas beneath the dialogue canvas's 20 when both are on
            // screen.
            canvas.sortingOrder = 11;
            var scaler = canvasGo.AddComponent<CanvasScaler>();
            scaler.uiScaleMode            = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution     = new Vector2(1920, 1080);
            scaler.matchWidthOrHeight       = 0.5f;
            canvasGo.AddComponent<GraphicRaycaster>();

            // Panel — top-centre.
            var panel = new GameObject("BossPanel");
            panel.transform.SetParent(canvasGo.transform, false);
            var panelRt = panel.AddComponent<RectTransform>();
            panelRt.anchorMin        = new Vector2(0.5f, 1f);
            panelRt.anchorMax        = new Vector2(0.5f, 1f);
            panelRt.pivot            = new Vector2(0.5f, 1f);
            panelRt.anchoredPosition = new Vector2(0f, -18f);
            // Top-centre anchor and pivot put a 280x72 reference-unit box 18 units below the top
            // of the screen.
            panelRt.sizeDelta        = new Vector2(280f, 72f);

            _group = panel.AddComponent<CanvasGroup>();
            _group.alpha = 0f;
            // Starts invisible and never blocks clicks; only a Phase1 event raises the alpha.
            _group.blocksRaycasts = false;

            var bg = panel.AddComponent<Image>();
            bg.color = BgColor;

            // Name label — top strip of panel.
            var nameGo = new GameObject("BossName");
            nameGo.transform.SetParent(panelRt, false);
            var nameRt = nameGo.AddComponent<RectTransform>();
            nameRt.anchorMin = new Vector2(0f, 1f);
            nameRt.anchorMax = new Vector2(1f, 1f);
            nameRt.pivot     = new Vector2(0.5f, 1f);
            // Top-stretched strip: the label spans from 6 to 32 units below the panel top, 10
            // units in from each side.
            nameRt.offsetMin = new Vector2(10f, -32f);
            nameRt.offsetMax = new Vector2(-10f, -6f);
            _nameLabel = nameGo.AddComponent<TextMeshProUGUI>();
            // Placeholder that ApplyLocalizedText replaces with the localized name.
            _nameLabel.text      = "BOSS";
            _nameLabel.fontSize  = 13f;
            _nameLabel.fontStyle = FontStyles.Bold;
            _nameLabel.color     = NameColor;
            _nameLabel.alignment = TextAlignmentOptions.Center;

            // Pip row — bottom strip.
            var rowGo = new GameObject("PipRow");
            rowGo.transform.SetParent(panelRt, false);
            var rowRt = rowGo.AddComponent<RectTransform>();
            rowRt.anchorMin = new Vector2(0f, 0f);
            rowRt.anchorMax = new Vector2(1f, 0f);
            rowRt.pivot     = new Vector2(0.5f, 0f);
            rowRt.offsetMin = new Vector2(0f, 8f);
            // Bottom-stretched row, 28 units tall, from 8 to 36 units above the bottom of the
            // panel.
            rowRt.offsetMax = new Vector2(0f, 36f);
            var rowLayout = rowGo.AddComponent<HorizontalLayoutGroup>();
            rowLayout.spacing                = 14f;
            rowLayout.childAlignment         = TextAnchor.MiddleCenter;
            // Without force-expand, children keep their preferred LayoutElement size, so three
            // 28-unit pips and two 14-unit gaps form a 112-unit group centred in the 280-unit
            // panel.
            rowLayout.childForceExpandWidth  = false;
            rowLayout.childForceExpandHeight = false;

            for (int i = 0; i < 3; i++)
            {
                var pip = new GameObject($"Pip_{i}");
                pip.transform.SetParent(rowRt, false);
                var le = pip.AddComponent<LayoutElement>();
                le.preferredWidth  = 28f;
                le.preferredHeight = 28f;
                var img = pip.AddComponent<Image>();
                // This starting white is hidden until Phase1 fades the group in, and Phase1 sets
                // white again anyway.
                img.color = PipFull;
                _pips[i] = img;
            }
        }
    }
}
