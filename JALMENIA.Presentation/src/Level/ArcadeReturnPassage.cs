using JALMENIA.Presentation.Combat;
using UnityEngine;

namespace JALMENIA.Presentation.Level
{
    /// <summary>
    /// Trigger zone at the kurna's far mouth: walking into it rides the
    /// player back along the return waypoints.
    ///
    /// No prompt, no input. A short local cooldown after each ride keeps
    /// the zone from immediately re-triggering if the player lands back
    /// inside it.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public sealed class ArcadeReturnPassage : MonoBehaviour
    {
        [Header("Return path (world-space waypoints)")]
        [SerializeField] private Transform[] returnWaypoints;
        [SerializeField] private float returnDuration = 2.8f;

        [Header("Re-trigger guard")]
        [Tooltip("Seconds the trigger stays inert after a ride completes.")]
        [SerializeField] private float cooldown = 1.5f;

        /// <summary>
        /// Starts at 0, so the first entry is never blocked.
        /// </summary>
        private float _cooldownExpiry;

        private void Awake()
        {
            GetComponent<Collider>().isTrigger = true;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!other.CompareTag("Player"))
            {
                return;
            }
            // The cooldown counts from ride completion, not ride start. For example, a ride ending
            // at t=10 blocks entries until t=11.5.
            if (Time.time < _cooldownExpiry)
            {
                return;
            }
            if (returnWaypoints == null || returnWaypoints.Length == 0)
            {
                return;
            }

            PlayerRideController rider = other.GetComponent<PlayerRideController>();
            // Skips players already mid-ride, so passing through the zone during a ride does not
            // restart it.
            if (rider == null || rider.IsRiding)
            {
                return;
            }

            // Same layout as the drain path: the current position, then each return waypoint. A
            // null waypoint cancels the ride.
            var path = new Vector3[returnWaypoints.Length + 1];
            path[0] = other.transform.position;
            for (int i = 0; i < returnWaypoints.Length; i++)
            {
                if (returnWaypoints[i] == null)
                {
                    return;
                }
                path[i + 1] = returnWaypoints[i].position;
            }

            // Only this completion callback sets the cooldown. A ride that never completes leaves
            // the zone without one.
            rider.Begin(path, returnDuration, absolutePath: false, onComplete: OnReturnComplete);
        }

        private void OnReturnComplete()
        {
            _cooldownExpiry = Time.time + cooldown;
        }
    }
}
