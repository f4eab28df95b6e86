/*
 * Lets a Player-tagged object standing in this trigger start a timed ride along a fixed waypoint
 * path by pressing interact. Trigger enter and exit cache or clear the player and its
 * PlayerRideController and show or hide the HUD prompt. Update polls for the press each frame,
 * builds the path from the player's current position plus the waypoint positions, and hands it to
 * the rider's Begin. Init must supply the input service first, or Update never acts.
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
    /// Action zone: enter the kurna (pipe) and ride along the drain
    /// waypoints to the other side. Prompt on entry, [E] starts the ride,
    /// prompt hides.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public sealed class ArcadePassage : MonoBehaviour
    {
        /// <summary>
        /// Passed unchanged to Begin as the ride's duration.
        /// </summary>
        [SerializeField] private float drainDuration = 3f;

        [Header("Drain path (world-space waypoints)")]
        [SerializeField] private Transform[] drainWaypoints;

        [Header("HUD prompt")]
        [SerializeField] private string promptKey = "hud.prompt.enter_kurna";
        [SerializeField] private string promptFallback = "[E]  Kurnadan geç";

        private IInputService _input;
        private IHUDService _hud;
        private ILocalizationService _loc;

        private bool _playerNearby;
        private GameObject _nearbyPlayer;
        private PlayerRideController _nearbyRider;

        private void Awake()
        {
            // Forcing trigger mode makes the collider fire OnTriggerEnter and OnTriggerExit
            // instead of physically blocking the player.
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
            if (!other.CompareTag("Player"))
            {
                return;
            }
            _playerNearby = true;
            _nearbyPlayer = other.gameObject;
            // Null when the player has no PlayerRideController; Update then ignores every press.
            _nearbyRider = other.GetComponent<PlayerRideController>();
            ShowPrompt();
        }

        private void OnTriggerExit(Collider other)
        {
            if (!other.CompareTag("Player"))
            {
                return;
            }
            _playerNearby = false;
            _nearbyPlayer = null;
            _nearbyRider = null;
            _hud?.HideActionPrompt();
        }

        private void Update()
        {
            if (!_playerNearby || _input == null)
            {
                return;
            }

            // No rider, or already riding: nothing to do.
            if (_nearbyRider == null || _nearbyRider.IsRiding)
            {
                return;
            }

            IInputService input = PlayerInputResolver.For(_nearbyPlayer, _input);
            if (!input.Current.InteractPressed)
            {
                return;
            }
            // The press is consumed before the path is checked, so a press is used up even when
            // BuildPath returns null.
            input.ConsumeInteractPress();

            Vector3[] path = BuildPath(_nearbyPlayer.transform.position);
            if (path == null)
            {
                return;
            }

            _hud?.HideActionPrompt();
            // Stop listening until the player enters the zone again.
            _playerNearby = false;
            _nearbyRider.Begin(path, drainDuration, absolutePath: true, onComplete: null);
        }

        private Vector3[] BuildPath(Vector3 playerStart)
        {
            // With no waypoints there is nowhere to ride, so the caller silently does nothing.
            if (drainWaypoints == null || drainWaypoints.Length == 0)
            {
                return null;
            }

            // One slot more than the waypoints: with 3 waypoints the path has 4 points, where
            // index 0 is the player's start and indices 1 to 3 are the waypoints in order.
            var path = new Vector3[drainWaypoints.Length + 1];
            path[0] = playerStart;
            for (int i = 0; i < drainWaypoints.Length; i++)
            {
                // A single unassigned waypoint cancels the whole ride instead of being skipped.
                if (drainWaypoints[i] == null)
                {
                    return null;
                }
                path[i + 1] = drainWaypoints[i].position;
            }
            return path;
        }

        private void ShowPrompt()
        {
            if (_hud == null)
            {
                return;
            }
            string prompt = _loc != null ? _loc.Get(promptKey) : promptFallback;
            // A lookup that returns empty or echoes the key back is treated as a missing
            // translation. For example, Get returning "hud.prompt.enter_kurna" shows
            // promptFallback instead.
            if (string.IsNullOrEmpty(prompt) || prompt == promptKey)
            {
                prompt = promptFallback;
            }
            _hud.ShowActionPrompt(prompt);
        }
    }
}
