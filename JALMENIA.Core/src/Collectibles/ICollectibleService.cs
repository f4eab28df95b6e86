using System;

namespace JALMENIA.Core.Collectibles {
    public enum CollectibleType {
        StarToken,
        ConfettiCoin,
        CassetteTape,
    }

    /// <summary>
    /// Per-session collectible counting (oyun-tasarim.md §19.3). Deliberately thin:
    /// a single source of truth for "how many were gathered this run", event-driven
    /// so the HUD never polls.
    /// </summary>
    public interface ICollectibleService {
        /// <summary>
        /// uniqueId lets IsCollected reject a second pickup of the same object; value adds to the
        /// running total for that type.
        /// </summary>
        void Collect(CollectibleType type, string uniqueId, int value = 1);
        int GetCount(CollectibleType type);
        bool IsCollected(string uniqueId);

        /// <summary>
        /// Carries the new total, not the increment, so the HUD can display it directly.
        /// </summary>
        event Action<CollectibleType, int> OnCollected;   // (type, newTotal)
    }
}
