/*
 * Shows a bottom-centre dialogue box that is built at runtime, fades in and out as the dialogue
 * service's IsShowing flag changes, and copies the service's speaker and line into labels.
 * Construct or Awake, whichever runs first, builds the panel once through EnsurePanel. Construct
 * then stores the services and localizes the hint text. Update watches for changes in IsShowing
 * and restarts a single fade coroutine, while LateUpdate rewrites the text each frame the dialogue
 * is showing. With no injected service, the panel exists but stays at alpha 0.
 */
using System.Collections;
using JALMENIA.Core.Dialogue;
using JALMENIA.Core.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace JALMENIA.Presentation.Dialogue
{
    /// <summary>Dialogue panel. Fades in while the dialogue service is showing and mirrors
    /// the current speaker and line each frame. Panel is built in code so the scene needs
    /// no hierarchy for it.</summary>
    public sealed class DialogueView : MonoBehaviour
    {
        /// <summary>
        /// Null until Construct runs; Update and LateUpdate treat null as not showing, so a view
        /// without injection stays hidden.
        /// </summary>
        private IDialogueService _dialogue;
        private ILocalizationService _loc;

        private CanvasGroup _group;
        private TextMeshProUGUI _speakerLabel;
        private TextMeshProUGUI _lineLabel;
        private TextMeshProUGUI _hintLabel;

        /// <summary>
        /// Last observed IsShowing value; it starts false to match the panel's initial alpha of 0,
        /// so no fade starts until the service first reports showing.
        /// </summary>
        private bool _wasShowing;
        /// <summary>
        /// Handle of the running fade, kept so a new change can stop it first and two coroutines
        /// never write alpha at once.
        /// </summary>
        private Coroutine _fade;
        private bool _panelBuilt;

        [Inject]
        public void Construct(IDialogueService dialogue, ILocalizationService loc)
        {
            // Injection may run before this view's Awake, so the panel must be live by here.
            EnsurePanel();
            _dialogue = dialogue;
            _loc = loc;
            // Runs after the panel exists, so the hint label is there to take the localized string
            // in place of the "[E]" placeholder.
            ApplyLocalizedText();
        }

        private void Awake()
        {
            EnsurePanel();     // standalone dev-play fallback: panel exists, view just has no service
        }

        private void EnsurePanel()
        {
            if (_panelBuilt) return;
            _panelBuilt = true;
            BuildPanel();
        }

        private static readonly Color BgColor      = new Color(0.04f, 0.04f, 0.09f, 0.92f);
        private static readonly Color SpeakerColor = new Color(1.00f, 0.87f, 0.35f, 1.0f);
        private static readonly Color LineColor    = new Color(0.94f, 0.94f, 0.94f, 1.0f);
        private static readonly Color HintColor    = new Color(0.50f, 0.50f, 0.55f, 1.0f);

        private void ApplyLocalizedText()
        {
            // If either is missing, the placeholder hint text stays.
            if (_loc == null || _hintLabel == null) return;
            _hintLabel.text = _loc.Get("hud.dialogue.continue_hint");
        }

        private void Update()
        {
            bool showing = _dialogue != null && _dialogue.IsShowing;
            // Only a change in the flag starts a fade; frames where it is unchanged exit here.
            if (showing == _wasShowing) return;
            _wasShowing = showing;

            if (_fade != null) StopCoroutine(_fade);
            // The fade starts from the group's current alpha, so reversing partway through
            // continues smoothly instead of snapping.
            _fade = StartCoroutine(FadeGroup(_group, showing ? 1f : 0f, 0.14f));
        }

        private void LateUpdate()
        {
            // While hidden the labels keep their last text, so a fade-out still shows the final
            // line rather than going blank.
            if (_dialogue == null || !_dialogue.IsShowing) return;
            // Running in LateUpdate picks up speaker or line changes made during other scripts'
            // Update in the same frame; null becomes empty text.
            _speakerLabel.text = _dialogue.CurrentSpeaker ?? string.Empty;
            _lineLabel.text    = _dialogue.CurrentLine ?? string.Empty;
        }

        private void BuildPanel()
        {
            var canvasGo = new GameObject("Dialogue_Canvas");
            canvasGo.transform.SetParent(transform, false);
            var canvas = canvasGo.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Sort order 20 draws this overlay above screen-space overlay canvases with a lower
            // order, such as the boss HUD's 11.
            canvas.sortingOrder = 20;
            var scaler = canvasGo.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            // Scales from a 1920x1080 reference, weighting width and height equally, so the sizes
            // below are in reference units.
            scaler.matchWidthOrHeight = 0.5f;
            canvasGo.AddComponent<GraphicRaycaster>();

            var panel = new GameObject("DialoguePanel");
            panel.transform.SetParent(canvasGo.transform, false);
            var panelRt = panel.AddComponent<RectTransform>();
            panelRt.anchorMin = new Vector2(0.5f, 0f);
            panelRt.anchorMax = new Vector2(0.5f, 0f);
            panelRt.pivot     = new Vector2(0.5f, 0f);
            // Bottom-centre anchor and pivot give a 900x120 box whose bottom edge sits 20 units
            // above the bottom of the screen.
            panelRt.anchoredPosition = new Vector2(0f, 20f);
            panelRt.sizeDelta = new Vector2(900f, 120f);

            _group = panel.AddComponent<CanvasGroup>();
            _group.alpha = 0f;
            // The panel never takes clicks, even when fully visible, because fading changes only
            // alpha.
            _group.blocksRaycasts = false;

            var bg = panel.AddComponent<Image>();
            bg.color = BgColor;

            _speakerLabel = MakeLabel(panelRt, "Speaker", new Vector2(24f, 72f), new Vector2(-24f, -8f), 17f, SpeakerColor, bold: true);
            _lineLabel    = MakeLabel(panelRt, "Line", new Vector2(24f, 28f), new Vector2(-24f, -40f), 15f, LineColor, bold: false);
            // Only the line label wraps, so long lines flow onto extra rows within its rect.
            _lineLabel.textWrappingMode = TextWrappingModes.Normal;
            _hintLabel    = MakeLabel(panelRt, "Hint", new Vector2(24f, 6f), new Vector2(-24f, -90f), 13f, HintColor, bold: false);
            // Placeholder that ApplyLocalizedText replaces; it stays if no localization service is
            // injected.
            _hintLabel.text = "[E]";
            _hintLabel.alignment = TextAlignmentOptions.Right;
        }

        private static TextMeshProUGUI MakeLabel(RectTransform parent, string name, Vector2 offsetMin, Vector2 offsetMax,
                                                 float fontSize, Color color, bool bold)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            var rt = go.AddComponent<RectTransform>();
            // Anchors stretch the label over the whole parent, so offsetMin and offsetMax act as
            // insets from the parent's bottom-left and top-right corners.
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = offsetMin;
            rt.offsetMax = offsetMax;
            var label = go.AddComponent<TextMeshProUGUI>();
            label.text = string.Empty;
            label.fontSize = fontSize;
            label.color = color;
            label.fontStyle = bold ? FontStyles.Bold : FontStyles.Normal;
            return label;
        }

        private static IEnumerator FadeGroup(CanvasGroup group, float target, float duration)
        {
            // Progress t advances by real frame time divided by duration. At 60 fps with 0.14 s,
            // each frame adds about 0.119, reaching 1 after 9 frames. Unscaled time keeps the fade
            // running when Time.timeScale is 0, and SmoothStep eases both ends.
            float from = group.alpha;
            float t = 0f;
            while (t < 1f)
            {
                t += Time.unscaledDeltaTime / duration;
                group.alpha = Mathf.Lerp(from, target, Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t)));
                yield return null;
            }
            // Sets the target exactly once the loop ends.
            group.alpha = target;
        }
    }
}
