using JALMENIA.Services.Movement;
using UnityEngine;

namespace JALMENIA.Presentation.Level
{
    /// <summary>Tells when a body has left the playable space, and puts a body back.</summary>
    public static class SafeReseat
    {
        /// <summary>
        /// True below minY, or, when an arena is active, outside its bounds widened by margin on
        /// every side (measured on the ground plane; height is minY's job).
        /// </summary>
        public static bool IsOutOfBounds(Vector3 position, float minY, float margin)
        {
            if (position.y < minY) return true;
            if (!ArenaRoot.TryGetArenaBounds(out var b)) return false;
            return position.x < b.min.x - margin || position.x > b.max.x + margin
                || position.z < b.min.z - margin || position.z > b.max.z + margin;
        }

        /// <summary>
        /// Moves the body (its rigidbody and transform) to the pose, clears its motion and resets
        /// its locomotion state.
        /// </summary>
        public static void Reseat(Transform body, Vector3 position, Quaternion rotation)
        {
            var rb = body.GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.position = position;
                rb.rotation = rotation;
                if (!rb.isKinematic)
                {
                    rb.linearVelocity = Vector3.zero;
                    rb.angularVelocity = Vector3.zero;
                }
            }
            body.SetPositionAndRotation(position, rotation);
            body.GetComponentInChildren<MovementService>(true)?.ResetLocomotionState();
        }
    }
}
