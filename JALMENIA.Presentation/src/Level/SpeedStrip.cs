using UnityEngine;
using JALMENIA.Services.Movement;

namespace JALMENIA.Presentation.Level
{
    /// <summary>
    /// Horizontal-speed strip: while an actor is inside the volume, its movement speed is scaled by
    /// <see cref="multiplier"/> (&gt;1 a boost/tailwind strip, &lt;1 a shallow/soggy strip) through
    /// <see cref="MovementService.SetArenaSpeedScale"/>.
    /// </summary>
    public sealed class SpeedStrip : ArenaMechanicVolume
    {
        [Tooltip("Horizontal speed multiplier while inside (1.3 = boost strip, 0.85 = shallow water).")]
        [SerializeField] private float multiplier = 1.3f;

        public void Configure(float value)
        {
            multiplier = value;
        }

        /// <summary>
        /// Runs every physics step for each collider inside the trigger, so the scale is reapplied
        /// each step rather than set once on entry.
        /// </summary>
        private void OnTriggerStay(Collider other)
        {
            MovementService service = ResolveMovement(other);
            // Colliders with no resolvable movement service, such as props, are ignored.
            if (service == null)
            {
                return;
            }
            service.SetArenaSpeedScale(multiplier);
        }
    }
}
