/*
 * Offers a one-press ride through the drain. Entering the trigger records the tagged player and
 * their ride controller and shows a prompt, and Update then waits for that player's interact
 * press. The press builds a path from the player's position through the drain waypoints and hands
 * it to the ride controller. Init must supply input before any press is read.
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
    /// A hidden exit through the drain. While the player is inside this
    /// trigger volume a prompt is shown; pressing interact rides them along
    /// the drain waypoints through the shared ride controller.
    /// Only the local player's interact press is read and no state is
    /// written.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public sealed class KitchenSinkPassage : MonoBehaviour
    {
        [Header("Drain path (world-space waypoints)")]
        [SerializeField] private Transform[] drainWaypoints;
        [SerializeField] private float drainDuration = 3.2f;

        [Header("HUD prompt")]
        [SerializeField] private string promptKey = "hud.prompt.enter_sink";
        [SerializeField] private string promptFallback = "[E]  Through the drain";

        private IInputService _input;
        private IHUDService _hud;
        private ILocalizationService _loc;

        private bool _playerNearby;
        private GameObject _nearbyPlayer;
        /// <summary>
        /// Looked up once on entry. A player object without a ride controller still gets the
        /// prompt, but its presses never start a ride.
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
            if (!_playerNearby || _input == null) return;
            // A ride already in progress blocks a second start, even while the player is still
            // inside the volume.
            if (_nearbyRider == null || _nearbyRider.IsRiding) return;

            var input = PlayerInputResolver.For(_nearbyPlayer, _input);
            if (!input.Current.InteractPressed) return;
            // The press is consumed before the path is checked, so a broken waypoint list still
            // swallows it without starting a ride.
            input.ConsumeInteractPress();

            // Path starts at the player's current world position.
            var path = BuildPath(_nearbyPlayer.transform.position);
            if (path == null) return;

            _hud?.HideActionPrompt();
            _playerNearby = false; // one-shot until the player re-enters
            // No completion callback is passed, so nothing here resets when the ride ends; the
            // passage rearms only through OnTriggerEnter.
            _nearbyRider.Begin(path, drainDuration, absolutePath: true,
                               onComplete: null);
        }

        private Vector3[] BuildPath(Vector3 playerStart)
        {
            if (drainWaypoints == null || drainWaypoints.Length == 0) return null;
            // One extra slot holds the player's start: three waypoints yield four points, the
            // first being playerStart.
            var path = new Vector3[drainWaypoints.Length + 1];
            path[0] = playerStart;
            for (int i = 0; i < drainWaypoints.Length; i++)
            {
                // Any missing waypoint voids the whole path rather than being skipped, and Update
                // then starts no ride.
                if (drainWaypoints[i] == null) return null;
                path[i + 1] = drainWaypoints[i].position;
            }
            return path;
        }

        private void ShowPrompt()
        {
            if (_hud == null) return;
            string text = _loc != null ? _loc.Get(promptKey) : promptFallback;
            // An empty result or the key echoed back is treated as an untranslated entry.
            if (string.IsNullOrEmpty(text) || text == promptKey) text = promptFallback;
            _hud.ShowActionPrompt(text);
        }
    }
}
