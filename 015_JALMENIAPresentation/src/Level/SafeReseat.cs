using UnityEngine;

namespace JALMENIA.Presentation.Level
{
    /// <summary>Tells when a body has left the playable space and needs putting back.</summary>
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
    }
}
