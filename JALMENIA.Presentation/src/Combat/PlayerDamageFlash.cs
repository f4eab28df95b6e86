/*
 * Listens to the injected health service and, when the heart count falls, shows a full-screen
 * overlay at peak alpha that Update fades to zero. The overlay canvas is built on the first flash,
 * so nothing is created before damage. Show is reached only after that, since alpha becomes
 * positive only inside Flash.
 */
using JALMENIA.Core.Combat;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace JALMENIA.Presentation.Combat
{
    /// <summary>
    /// A red full-screen flash whenever the player's hearts drop; it fades out over a moment.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class PlayerDamageFlash : MonoBehaviour
    {
        [SerializeField] private Color flashColor = new Color(0.9f, 0.1f, 0.1f, 1f);
        [SerializeField] private float peakAlpha = 0.45f;
        [Tooltip("Alpha lost per second while fading.")]
        [SerializeField] private float fadePerSecond = 1.5f;

        private IHealthService _health;
        private int _lastHearts;
        private Image _overlay;
        private float _alpha;

        [Inject]
        public void Construct(IHealthService health)
        {
            // Unsubscribes a previous service first, so a repeated injection never leaves two
            // handlers.
            if (_health != null) _health.OnHeartsChanged -= OnHeartsChanged;
            _health = health;
            if (_health == null) return;
            // Seeds the last count so the first event compares against the real starting hearts.
            _lastHearts = _health.CurrentHearts;
            _health.OnHeartsChanged += OnHeartsChanged;
        }

        private void OnHeartsChanged(int hearts)
        {
            // Refills and respawns raise the event too; only a drop flashes.
            if (hearts < _lastHearts) Flash();
            _lastHearts = hearts;
        }

        private void Flash()
        {
            if (_overlay == null) BuildOverlay();
            _alpha = peakAlpha;
            Show();
        }

        private void Update()
        {
            if (_alpha <= 0f) return;
            // Unscaled time keeps the fade running while the game is paused. Example: from 0.45 at
            // 1.5 per second the flash is gone after 0.3 s.
            _alpha = Mathf.Max(0f, _alpha - fadePerSecond * Time.unscaledDeltaTime);
            Show();
        }

        private void Show()
        {
            Color c = flashColor;
            c.a = _alpha;
            _overlay.color = c;
            // At zero alpha the image is disabled, so it is not drawn at all.
            _overlay.enabled = _alpha > 0f;
        }

        private void BuildOverlay()
        {
            var canvasGo = new GameObject("DamageFlash_Canvas");
            canvasGo.transform.SetParent(transform, false);
            var canvas = canvasGo.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Above the HUD (10) so the flash washes over it.
            canvas.sortingOrder = 50;
            var go = new GameObject("DamageFlash");
            go.transform.SetParent(canvasGo.transform, false);
            var rt = go.AddComponent<RectTransform>();
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
            _overlay = go.AddComponent<Image>();
            // With raycastTarget off, clicks pass through the overlay to the UI beneath.
            _overlay.raycastTarget = false;
        }

        private void OnDestroy()
        {
            // Matches the subscription in Construct, so the service does not call back into a
            // destroyed component.
            if (_health != null) _health.OnHeartsChanged -= OnHeartsChanged;
        }
    }
}
