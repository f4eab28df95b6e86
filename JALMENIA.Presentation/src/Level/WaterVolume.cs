using JALMENIA.Presentation.Combat;
using JALMENIA.Services.Movement;
using UnityEngine;

namespace JALMENIA.Presentation.Level
{
    /// <summary>
    /// A trigger volume representing calm water.
    ///
    /// When the player capsule enters it, <see cref="MovementService"/> and
    /// <see cref="PlayerBreathController"/> are told the player entered the water;
    /// on leaving they are told the player exited it.
    ///
    /// Setup in a level scene:
    ///   GameObject → Add a Collider covering the pool (it is made a trigger on Awake).
    ///   Add this component. Set Surface Y to the world-space water surface height.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public sealed class WaterVolume : MonoBehaviour
    {
        private const string PlayerTag = "Player";

        [Tooltip("World-space Y of the water surface — used by PlayerBreathController to decide if the head is above or below.")]
        [SerializeField] private float surfaceY;

        public float SurfaceY => surfaceY;

        private void Awake()
        {
            // Trigger is the gameplay semantic; we don't need/want rigid-body contact.
            // Unity sends OnTriggerEnter and OnTriggerExit only when a collider is a trigger.
            GetComponent<Collider>().isTrigger = true;
        }

        /// <summary>
        /// Sets the surface height, e.g. after spawn.
        /// </summary>
        public void ConfigureSurfaceY(float y)
        {
            surfaceY = y;
        }

        private void OnTriggerEnter(Collider other)
        {
            // Only colliders tagged Player count. The lookups below search from that collider up
            // through its parents, so the tag can sit on a child collider.
            if (!other.CompareTag(PlayerTag)) return;

            MovementService movement = other.GetComponentInParent<MovementService>();
            // Movement and breath are notified independently, so a missing component does not stop
            // the other from being told.
            if (movement != null) movement.EnterWater();

            PlayerBreathController breath = other.GetComponentInParent<PlayerBreathController>();
            if (breath != null) breath.EnterWater(this);
        }

        private void OnTriggerExit(Collider other)
        {
            if (!other.CompareTag(PlayerTag)) return;

            MovementService movement = other.GetComponentInParent<MovementService>();
            // This mirrors the enter path, so the same components are told the player left.
            if (movement != null) movement.ExitWater();

            PlayerBreathController breath = other.GetComponentInParent<PlayerBreathController>();
            if (breath != null) breath.ExitWater(this);
        }
    }
}
