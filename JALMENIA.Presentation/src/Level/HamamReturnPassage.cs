using System;
using UnityEngine;
using JALMENIA.Presentation.Combat;

namespace JALMENIA.Presentation.Level
{
    /// <summary>
    /// Invisible scripted-passage trigger. When the Player walks in, it reads
    /// <see cref="PlayerRideController.IsRiding"/>:
    ///
    ///   • Already riding → ignored entirely.
    ///   • On foot → the ride begins: player.position →
    ///     returnWaypoints[0..N], with
    ///     <c>absolutePath = false</c>.
    ///
    /// Usage:
    ///   Add a Collider (isTrigger = true is forced on Awake).
    ///   Populate <see cref="returnWaypoints"/> in the Inspector with the
    ///   world-space positions of the route.
    ///
    /// Re-trigger guard: while the ride is in flight (or for
    /// <see cref="cooldown"/> seconds after it ends) a re-entry is inert.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public sealed class HamamReturnPassage : MonoBehaviour
    {
        [Header("Return path (world-space waypoints)")]
        [SerializeField] private Transform[] returnWaypoints;
        [SerializeField] private float returnDuration = 2.8f;

        [Header("Re-trigger guard")]
        [Tooltip("Seconds the trigger stays inert after a ride completes.")]
        [SerializeField] private float cooldown = 1.5f;

        private float _cooldownExpiry;

        private void Awake() =>
            GetComponent<Collider>().isTrigger = true;

        private void OnTriggerEnter(Collider other)
        {
            if (!other.CompareTag("Player")) return;
            // _cooldownExpiry starts at 0, so the first entry is never blocked. It moves forward
            // only when a ride completes.
            if (Time.time < _cooldownExpiry) return;
            if (returnWaypoints == null || returnWaypoints.Length == 0) return;

            var ride = other.GetComponent<PlayerRideController>();
            // Already riding — do nothing.
            if (ride == null || ride.IsRiding) return;

            // Slot 0 is where the player stands, so the ride starts from there. For example, 3
            // waypoints give 4 points.
            var pts = new Vector3[returnWaypoints.Length + 1];
            pts[0] = other.transform.position;
            for (int i = 0; i < returnWaypoints.Length; i++)
            {
                // A null waypoint aborts before Begin, so a partly filled route never starts a
                // ride.
                if (returnWaypoints[i] == null) return;
                pts[i + 1] = returnWaypoints[i].position;
            }

            ride.Begin(pts, returnDuration, false,
                       new Action(OnReturnComplete));
        }

        /// <summary>
        /// The cooldown counts from completion, not entry. During the ride only IsRiding blocks
        /// re-entry.
        /// </summary>
        private void OnReturnComplete() =>
            _cooldownExpiry = Time.time + cooldown;
    }
}
