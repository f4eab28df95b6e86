using JALMENIA.Presentation.Combat;
using UnityEngine;

namespace JALMENIA.Presentation.Level
{
    /// <summary>
    /// A pocket of dry dance-floor. Standing in it dries the player off.
    /// Sits on its own Trigger collider.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    [DisallowMultipleComponent]
    public sealed class DryZone : MonoBehaviour
    {
        [Tooltip("Wetness removed per second while standing in the zone.")]
        [SerializeField] private float dryPerSecond = 28f;

        private void OnTriggerStay(Collider other)
        {
            // Only colliders tagged Player are dried; the PlayerWetness component can sit on a
            // parent of the collider.
            if (!other.CompareTag("Player")) { return; }
            var wetness = other.GetComponentInParent<PlayerWetness>();
            // Scaling by deltaTime makes drying per second: at 60 fps each call removes about
            // 0.47.
            wetness?.Dry(dryPerSecond * Time.deltaTime);
        }
    }
}
