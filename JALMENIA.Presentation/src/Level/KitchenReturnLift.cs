using JALMENIA.Presentation.Combat;
using UnityEngine;

namespace JALMENIA.Presentation.Level
{
    /// <summary>
    /// Trigger volume that, when the player walks in, rides them along the
    /// lift waypoints through the shared ride controller. The ride owns no
    /// game state.
    ///
    /// `transform` is the trigger volume, `liftWaypoints` is the path,
    /// `liftDuration` is the total ride time, and the re-trigger cooldown
    /// keeps the ride from firing again the moment the player lands.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public sealed class KitchenReturnLift : MonoBehaviour
    {
        [Header("Lift path (world-space waypoints)")]
        [SerializeField] private Transform[] liftWaypoints;
        [SerializeField] private float liftDuration = 2.5f;

        [Header("Re-trigger guard")]
        [Tooltip("Seconds after a ride completes during which this trigger is inert. Prevents the player from re-triggering the lift the moment they land.")]
        [SerializeField] private float cooldown = 1.5f;

        private float _cooldownExpiry;

        private void Awake()
        {
            GetComponent<Collider>().isTrigger = true;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!other.CompareTag("Player")) return;
            // _cooldownExpiry starts at 0, so the first entry passes. After that the lift stays
            // inert for cooldown seconds after each landing.
            if (Time.time < _cooldownExpiry) return;
            if (liftWaypoints == null || liftWaypoints.Length == 0) return;

            var rider = other.GetComponent<PlayerRideController>();
            // A ride already in progress is never restarted from here.
            if (rider == null || rider.IsRiding) return;

            // Path starts at the player's current world position so the lift
            // works regardless of where they touch the volume.
            var path = new Vector3[liftWaypoints.Length + 1];
            // The path has one more point than the waypoints: with 3 waypoints it has 4 points,
            // the player's position first.
            path[0] = other.transform.position;
            for (int i = 0; i < liftWaypoints.Length; i++)
            {
                // One missing waypoint cancels the whole ride rather than riding a partial path.
                if (liftWaypoints[i] == null) return;
                path[i + 1] = liftWaypoints[i].position;
            }

            rider.Begin(path, liftDuration, absolutePath: false,
                        onComplete: OnLiftComplete);
        }

        private void OnLiftComplete()
        {
            _cooldownExpiry = Time.time + cooldown;
        }
    }
}
