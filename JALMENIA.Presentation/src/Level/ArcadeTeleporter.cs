/*
 * Trigger booth: on entry it shows a localised prompt that depends on whether a token was granted,
 * and while a player with a token stands inside, the interact press spends the token and teleports
 * them. Init must supply the services first; without input nothing happens, and without a HUD no
 * prompt shows.
 */
using JALMENIA.Core.HUD;
using JALMENIA.Core.Input;
using JALMENIA.Core.Localization;
using JALMENIA.Presentation.Input;
using UnityEngine;

namespace JALMENIA.Presentation.Level
{
    /// <summary>
    /// Arcade teleporter booth. It runs on a token from the linked dispenser: with a token,
    /// [E] inside the booth spends it and sends the player to the destination.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public sealed class ArcadeTeleporter : MonoBehaviour
    {
        [SerializeField] private Transform destination;

        [Header("HUD prompts")]
        [SerializeField] private string promptKey = "hud.prompt.arcade_teleport";
        [SerializeField] private string promptFallback = "[E]  Işınlan";
        [SerializeField] private string noTokenKey = "hud.prompt.arcade_no_token";
        [SerializeField] private string noTokenFallback = "Jeton gerekli.";

        private IInputService _input;
        private IHUDService _hud;
        private ILocalizationService _loc;
        private bool _playerNearby;
        private GameObject _nearbyPlayer;

        public bool HasToken { get; private set; }

        /// <summary>
        /// Forces the collider to be a trigger so OnTriggerEnter and OnTriggerExit fire instead of
        /// collisions.
        /// </summary>
        private void Awake() => GetComponent<Collider>().isTrigger = true;

        public void Init(IInputService input, IHUDService hud, ILocalizationService loc)
        {
            _input = input;
            _hud = hud;
            _loc = loc;
        }

        public void GrantToken() => HasToken = true;

        private void OnTriggerEnter(Collider other)
        {
            if (!other.CompareTag("Player")) return;
            _playerNearby = true;
            // Keeps the entering player so input and the teleport apply to that object; a second
            // player entering replaces it.
            _nearbyPlayer = other.gameObject;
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
            // All must hold; a missing destination leaves the token unspent.
            if (!_playerNearby || !HasToken || _input == null || destination == null) return;

            var input = PlayerInputResolver.For(_nearbyPlayer, _input);
            if (!input.Current.InteractPressed) return;
            input.ConsumeInteractPress();

            // Clearing _playerNearby stops a repeat next frame, even though the player has not yet
            // left the trigger.
            HasToken = false;
            _playerNearby = false;
            _hud?.HideActionPrompt();
            var body = _nearbyPlayer.GetComponent<Rigidbody>();
            if (body != null)
            {
                // Velocity is cleared only on a non-kinematic body; both the body and the
                // transform are moved so the new position holds at once.
                if (!body.isKinematic) body.linearVelocity = Vector3.zero;
                body.position = destination.position;
            }
            _nearbyPlayer.transform.position = destination.position;
        }

        private void ShowPrompt()
        {
            if (_hud == null) return;
            string key = HasToken ? promptKey : noTokenKey;
            string fallback = HasToken ? promptFallback : noTokenFallback;
            // Without a localisation service the fallback text is used directly.
            string text = _loc != null ? _loc.Get(key) : fallback;
            // A missing translation comes back empty or as the key itself.
            if (string.IsNullOrEmpty(text) || text == key) text = fallback;
            _hud.ShowActionPrompt(text);
        }
    }
}
