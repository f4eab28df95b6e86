/*
 * Sends the tagged player on a scripted slide when they press interact inside the trigger volume.
 * Entering records the player and their ride controller and shows a localized prompt. Update then
 * builds a path from the player's current position through the slide waypoints and starts the
 * ride. After that, the door stays inert until the player leaves and re-enters.
 */
using JALMENIA.Core.HUD;
using JALMENIA.Core.Input;
using JALMENIA.Core.Localization;
using JALMENIA.Presentation.Combat;
using JALMENIA.Presentation.Input;
using UnityEngine;

namespace JALMENIA.Presentation.Level
{
    /// <summary>
    /// The secret cake's entrance. Instead of swinging open like a keyed
    /// door, pressing interact at the threshold rides the player along the
    /// slide waypoints into the cake through the shared ride controller.
    /// Only the local player's press is read.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public sealed class SecretKitchenDoor : MonoBehaviour
    {
        [Header("Slide path (world-space waypoints)")]
        [SerializeField] private Transform[] slideWaypoints;
        [SerializeField] private float slideDuration = 3.5f;

        [Header("HUD prompt")]
        [SerializeField] private string promptKey = "hud.prompt.enter_cake";
        [SerializeField] private string promptFallback = "[E]  Enter the cake";

        private IInputService _input;
        private IHUDService _hud;
        private ILocalizationService _loc;

        private bool _playerNearby;
        private GameObject _nearbyPlayer;
        /// <summary>
        /// Null when the entering object has no ride controller, which makes Update return before
        /// reading input.
        /// </summary>
        private PlayerRideController _nearbyRider;

        private void Awake()
        {
            GetComponent<Collider>().isTrigger = true;
        }

        public void Init(IInputService input, IHUDService hud, ILocalizationService loc)
        {
            _input = input;
            _hud = hud;
            _loc = loc;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!other.CompareTag("Player")) return;
            _playerNearby = true;
            _nearbyPlayer = other.gameObject;
            _nearbyRider = other.GetComponent<PlayerRideController>();
            ShowPrompt();
        }

        private void OnTriggerExit(Collider other)
        {
            if (!other.CompareTag("Player")) return;
            _playerNearby = false;
            _nearbyPlayer = null;
            _nearbyRider = null;
            _hud?.HideActionPrompt();
        }

        private void Update()
        {
            // Stays inert until Init supplies input, and after a ride starts, until the player
            // re-enters.
            if (!_playerNearby || _input == null) return;
            if (_nearbyRider == null || _nearbyRider.IsRiding) return;

            var input = PlayerInputResolver.For(_nearbyPlayer, _input);
            if (!input.Current.InteractPressed) return;
            // Consumed even if BuildPath then fails, so the press is not left for other readers
            // this frame.
            input.ConsumeInteractPress();

            var path = BuildPath(_nearbyPlayer.transform.position);
            if (path == null) return;

            _hud?.HideActionPrompt();
            // Clearing the flag makes the trigger one-shot. The prompt also stays hidden, because
            // only OnTriggerEnter shows it again.
            _playerNearby = false;
            _nearbyRider.Begin(path, slideDuration, absolutePath: true,
                               onComplete: null);
        }

        private Vector3[] BuildPath(Vector3 playerStart)
        {
            if (slideWaypoints == null || slideWaypoints.Length == 0) return null;
            // The length is the waypoint count plus one: two slide points give a three-point path
            // starting at playerStart.
            var path = new Vector3[slideWaypoints.Length + 1];
            path[0] = playerStart;
            for (int i = 0; i < slideWaypoints.Length; i++)
            {
                // A single null waypoint aborts the path instead of leaving a gap.
                if (slideWaypoints[i] == null) return null;
                path[i + 1] = slideWaypoints[i].position;
            }
            return path;
        }

        private void ShowPrompt()
        {
            if (_hud == null) return;
            string text = _loc != null ? _loc.Get(promptKey) : promptFallback;
            // Falls back to the inspector text when there is no localization service, when the
            // lookup is empty, or when the key comes back unchanged.
            if (string.IsNullOrEmpty(text) || text == promptKey) text = promptFallback;
            _hud.ShowActionPrompt(text);
        }
    }
}
