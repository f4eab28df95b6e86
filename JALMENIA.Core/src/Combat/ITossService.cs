using System;

namespace JALMENIA.Core.Combat {
    /// <summary>
    /// Glass bottle fun-throw. Unlike Snowball/WaterBalloon, toss does NOT route
    /// through IThrowableService — glass is a separate inventory, so toss runs its
    /// own counter, mirroring IThrowableService's shape.
    /// </summary>
    public interface ITossService {
        int GlassCount { get; }
        bool CanToss { get; }
        /// <summary>
        /// Glass count is kept apart from snowball and balloon ammo, so a throwable refill never
        /// restores bottles.
        /// </summary>
        void Toss();
        event Action<int> OnGlassCountChanged;
    }
}
