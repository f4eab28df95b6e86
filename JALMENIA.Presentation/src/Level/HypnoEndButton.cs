using System.Collections;
using UnityEngine;
using JALMENIA.Core.Input;
using JALMENIA.Core.HUD;
using JALMENIA.Core.Localization;
using JALMENIA.Core.Story;
using JALMENIA.Core.Combat;
using JALMENIA.Core.Audio;
using JALMENIA.Presentation.Input;

namespace JALMENIA.Presentation.Level
{
    /// <summary>
    /// The terminal interaction of the "broken hypnotist" arc: a red panel
    /// button. Pressing Interact on it while the Player is inside its trigger:
    ///
    ///   • If a boss fight is running and not in the CyberHypnotist phase,
    ///     every remaining hit is registered.
    ///   • Story phase → Aftermath.
    ///   • Audio cue SabriIdle.
    ///   • The button lamp flashes, then settles dim, and a success banner
    ///     reads out.
    ///
    /// Services are handed in through <see cref="Init"/>.
    ///
    /// Gates / guards:
    ///   • InteractPressed is consumed once the press is handled.
    ///   • One-shot: after activation the button does nothing.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public sealed class HypnoEndButton : MonoBehaviour
    {
        [Header("Light feedback")]
        [Tooltip("Point light on/in the button mesh. Pulses red while waiting.")]
        [SerializeField] private Light buttonLight;
        [SerializeField] private Color idleColor = new Color(1f, 0.08f, 0.05f);
        [SerializeField] private Color pressedColor = Color.white;
        [SerializeField] private float idlePulseHz = 1.2f;

        [Header("Interact prompt")]
        [SerializeField] private string promptKey = "hud.prompt.hypno_end";
        [SerializeField] private string promptFallback = "[E]  HYPNO END";

        [Header("Success feedback")]
        [SerializeField] private string successKey = "hud.banner.hypno_off";
        [SerializeField] private string successFallback = "Hipnoz sona erdi!";
        [SerializeField] private float successBannerDuration = 4f;

        // Set via Init.
        private IInputService _input;
        private IHUDService _hud;
        private ILocalizationService _loc;
        private IStoryService _story;
        private IBossService _boss;
        private IAudioService _audio;

        private bool _playerNearby;
        private GameObject _nearbyPlayer;
        private bool _activated;

        private void Awake() =>
            GetComponent<Collider>().isTrigger = true;

        /// <summary>
        /// Hands the services to the button.
        /// </summary>
        public void Init(
            IInputService input,
            IHUDService hud,
            ILocalizationService loc,
            IStoryService story,
            IBossService boss,
            IAudioService audio)
        {
            _input = input;
            _hud = hud;
            _loc = loc;
            _story = story;
            _boss = boss;
            _audio = audio;
        }

        /// <summary>
        /// Builder-side hook: assigns the panel Light.
        /// </summary>
        public void Configure(Light light) => buttonLight = light;

        private void OnTriggerEnter(Collider other)
        {
            // Once activated, entering neither marks the player nearby nor shows the prompt.
            if (_activated || !other.CompareTag("Player")) return;
            _playerNearby = true;
            _nearbyPlayer = other.gameObject;
            ShowPrompt();
        }

        private void OnTriggerExit(Collider other)
        {
            // This is not gated by _activated. HideActionPrompt here also clears a success banner
            // still showing, because the banner uses the same prompt slot.
            if (!other.CompareTag("Player")) return;
            _playerNearby = false;
            _nearbyPlayer = null;
            _hud?.HideActionPrompt();
        }

        private void Update()
        {
            // _input is null until Init runs, and the button stays inert until then.
            if (_activated || !_playerNearby || _input == null) return;

            var input = PlayerInputResolver.For(_nearbyPlayer, _input);
            if (!input.Current.InteractPressed) return;

            // StartCoroutine runs ActivateSequence up to its first yield before returning. That
            // sets _activated this frame, so a held or repeated press cannot start a second
            // sequence.
            input.ConsumeInteractPress();
            StartCoroutine(ActivateSequence());
        }

        /// Idle red breathing on the lamp until the button is pressed.
        private void LateUpdate()
        {
            if (_activated || buttonLight == null) return;
            // Maps the sine onto 0..1. At 1.2 Hz one breath takes about 0.83 s, swinging colour
            // between 45% and full idleColor and intensity between 2 and 5.
            float k = (Mathf.Sin(Time.time * idlePulseHz * Mathf.PI * 2f) + 1f) * 0.5f;
            buttonLight.color = Color.Lerp(idleColor * 0.45f, idleColor, k);
            buttonLight.intensity = Mathf.Lerp(2f, 5f, k);
        }

        private IEnumerator ActivateSequence()
        {
            // This must come first. It stops Update and LateUpdate, so the pulse no longer
            // overwrites the flash below.
            _activated = true;
            _hud?.HideActionPrompt();

            if (buttonLight != null)
            {
                buttonLight.color = pressedColor;
                buttonLight.intensity = 14f;
            }

            // 1) Boss: if the fight is running and not in the CyberHypnotist
            //    phase, register every remaining hit.
            if (_boss != null && _boss.IsActive && _boss.CurrentPhase != BossPhase.CyberHypnotist)
            {
                // HitsRemaining only counts the current phase, so hits go in until the fight
                // is over (or reaches the CyberHypnotist phase).
                while (_boss.IsActive && _boss.CurrentPhase != BossPhase.CyberHypnotist) _boss.RegisterHit();
            }

            // 2) Story arc → Aftermath.
            _story?.AdvanceTo(StoryPhase.Resolved);

            // 3) Audio cue → SabriIdle.
            _audio?.Play(AudioCue.SabriIdle);

            // 4) Success banner, cleared by
            //    the timed Invoke below.
            string banner = Loc(successKey, successFallback);
            _hud?.ShowActionPrompt(banner);
            // The banner is hidden after successBannerDuration seconds (4 by default), independent
            // of the lamp coroutine.
            Invoke(nameof(HideBanner), successBannerDuration);

            // Lamp settles to a dim idle colour once the flash decays.
            float dim = 0f; const float decay = 0.7f;
            // Intensity falls from 14 to 1 over 0.7 s, reaching 7.5 at 0.35 s. Lerp clamps, so an
            // overshooting last frame still lands on 1.
            while (dim < decay)
            {
                dim += Time.deltaTime;
                if (buttonLight != null)
                    buttonLight.intensity = Mathf.Lerp(14f, 1f, dim / decay);
                yield return null;
            }
            if (buttonLight != null)
            {
                // This final dim state persists because LateUpdate no longer pulses after
                // activation.
                buttonLight.color = idleColor * 0.25f;
                buttonLight.intensity = 1f;
            }
        }

        private void HideBanner()
        {
            _hud?.HideActionPrompt();
        }

        private void ShowPrompt()
        {
            if (_hud == null) return;
            _hud.ShowActionPrompt(Loc(promptKey, promptFallback));
        }

        private string Loc(string key, string fallback)
        {
            if (_loc == null) return fallback;
            string v = _loc.Get(key);
            // An empty result or the key returned unchanged counts as a missing entry, so the
            // fallback text is shown.
            return !string.IsNullOrEmpty(v) && v != key ? v : fallback;
        }
    }
}
