/*
 * Acts as a trigger volume whose effect depends on the boss phase at the moment the player enters.
 * Before the defeat it shows a localized locked prompt through IHUDService and hides it again on
 * exit. After the defeat, a one-shot coroutine ramps the HUD fade from 0 to 1 over fadeSeconds and
 * then asks for the victory overlay. Init must run first, since entries are ignored while no boss
 * service is set.
 */
using System.Collections;
using JALMENIA.Core.Combat;
using JALMENIA.Core.HUD;
using JALMENIA.Core.Localization;
using UnityEngine;

namespace JALMENIA.Presentation.Level
{
    /// <summary>
    /// The level's exit. Once the boss is beaten, walking in fades the screen to black and
    /// shows the victory overlay; before that it only tells the player the way is shut.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public sealed class LevelCompleteZone : MonoBehaviour
    {
        [SerializeField] private float fadeSeconds = 1.2f;
        [SerializeField] private string lockedKey = "hud.prompt.level_locked";
        [SerializeField] private string lockedFallback = "Önce disko topunu yen!";

        private IBossService _boss;
        private IHUDService _hud;
        private ILocalizationService _loc;
        private bool _completed;

        private void Awake() => GetComponent<Collider>().isTrigger = true;

        public void Init(IBossService boss, IHUDService hud, ILocalizationService loc)
        {
            _boss = boss;
            _hud = hud;
            _loc = loc;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (_completed || _boss == null || !other.CompareTag("Player")) return;
            if (_boss.CurrentPhase != BossPhase.Defeated)
            {
                string text = _loc != null ? _loc.Get(lockedKey) : lockedFallback;
                // A result that is empty or equal to the key itself is treated as a missing
                // translation, so the serialized fallback text is shown.
                if (string.IsNullOrEmpty(text) || text == lockedKey) text = lockedFallback;
                _hud?.ShowActionPrompt(text);
                return;
            }
            // Set before the coroutine starts, so later trigger entries and the exit handler leave
            // the fade alone.
            _completed = true;
            StartCoroutine(Finish());
        }

        private void OnTriggerExit(Collider other)
        {
            if (!_completed && other.CompareTag("Player")) _hud?.HideActionPrompt();
        }

        private IEnumerator Finish()
        {
            _hud?.HideActionPrompt();
            for (float t = 0f; t < fadeSeconds; t += Time.deltaTime)
            {
                _hud?.SetFadeAlpha(t / fadeSeconds);
                yield return null;
            }
            _hud?.SetFadeAlpha(1f);
            _hud?.ShowVictoryOverlay();
        }
    }
}
