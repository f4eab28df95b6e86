using UnityEngine;
using JALMENIA.Services.Movement;

namespace JALMENIA.Presentation.Level
{
    /// <summary>
    /// A continuous current while an actor stands in the volume: it pushes the actor along the
    /// volume's forward (+Z), independent of input.
    /// </summary>
    public sealed class WaterCurrentVolume : ArenaMechanicVolume
    {
        [Tooltip("Current speed along the volume's +Z (m/s).")]
        [SerializeField] private float pushSpeed = 3.0f;

        public void Configure(float push)
        {
            pushSpeed = push;
        }

        /// <summary>
        /// Called each physics step while overlapping, so the push is supplied again every step the
        /// actor stays in.
        /// </summary>
        private void OnTriggerStay(Collider other)
        {
            MovementService service = ResolveMovement(other);
            if (service == null)
            {
                return;
            }
            // Direction follows the volume's rotation; with pushSpeed 3 and forward (0,0,1) the
            // push is (0,0,3), and a negative speed reverses it.
            service.AddArenaPush(transform.forward * pushSpeed);
        }
    }
}
