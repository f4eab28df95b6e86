/*
 * Lets a Player-tagged object standing in this trigger get a token for the linked teleporter by
 * pressing interact. The trigger callbacks record which player is inside and show or hide the HUD
 * prompt, and Update reads that state each frame to check for the press. Update does nothing until
 * Init has supplied the input service. Once the teleporter reports a token, no prompt is shown on
 * entry and no further grant happens.
 */
using JALMENIA.Core.HUD;
using JALMENIA.Core.Input;
using JALMENIA.Core.Localization;
using JALMENIA.Presentation.Input;
using UnityEngine;

namespace JALMENIA.Presentation.Level
{
    [RequireComponent(typeof(Collider))]
    public sealed class ArcadeTokenDispenser : MonoBehaviour
    {
        [SerializeField] private ArcadeTeleporter teleporter;

        [Header("HUD prompt")]
        [SerializeField] private string promptKey = "hud.prompt.arcade_token";
        [SerializeField] private string promptFallback = "[E]  Jeton al";

        private IInputService      _input;
        private IHUDService        _hud;
        private ILocalizationService _loc;
        /// <summary>
        /// Set when a Player enters and cleared when one leaves. Only one player is tracked, so a
        /// second entrant overwrites _nearbyPlayer, and any Player exit clears both fields.
        /// </summary>
        private bool               _playerNearby;
        private GameObject         _nearbyPlayer;

        /// <summary>
        /// Turns the required collider into a trigger so the enter and exit callbacks fire instead
        /// of a physical collision.
        /// </summary>
        private void Awake() => GetComponent<Collider>().isTrigger = true;

        public void Init(IInputService input, IHUDService hud, ILocalizationService loc)
        {
            _input = input;
            _hud   = hud;
            _loc   = loc;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!other.CompareTag("Player")) return;

            _playerNearby = true;
            _nearbyPlayer = other.gameObject;

            // The nearby state is still recorded here, so Update can run even when no prompt was
            // shown.
            if (teleporter == null || teleporter.HasToken) return;
            ShowPrompt();
        }

        private void OnTriggerExit(Collider other)
        {
            if (!other.CompareTag("Player")) return;
            _playerNearby = false;
            _nearbyPlayer = null;
            _hud?.HideActionPrompt();
        }

        private void Update()
        {
            if (!_playerNearby || _input == null || teleporter == null) return;

            // Re-check token in case another dispenser already fired this frame
            if (teleporter.HasToken) return;

            // The player's input is looked up again every frame from the tracked object, with the
            // injected service passed in.
            var nearbyInput = PlayerInputResolver.For(_nearbyPlayer, _input);
            if (!nearbyInput.Current.InteractPressed) return;

            nearbyInput.ConsumeInteractPress();
            teleporter.GrantToken();
            // Replaces the offer prompt with a fixed confirmation message, which stays until
            // OnTriggerExit hides it.
            _hud?.HideActionPrompt();
            _hud?.ShowActionPrompt("[✓] Jeton hazır!");
        }

        private void ShowPrompt()
        {
            if (_hud == null) return;
            var text = _loc != null ? _loc.Get(promptKey) : promptFallback;
            // An empty result, or the key itself coming back, counts as a missing translation. For
            // example, getting back "hud.prompt.arcade_token" falls back to promptFallback.
            if (string.IsNullOrEmpty(text) || text == promptKey) text = promptFallback;
            _hud.ShowActionPrompt(text);
        }
    }
}
