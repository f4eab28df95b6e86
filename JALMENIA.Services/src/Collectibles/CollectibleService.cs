/*
 * Keeps running totals per CollectibleType and a set of unique ids already taken. Collect adds
 * value to the type's total and raises OnCollected with the new total.
 */
using System;
using System.Collections.Generic;
using JALMENIA.Core.Collectibles;

namespace JALMENIA.Services.Collectibles {
    /// <summary>
    /// Per-session collectible totals. A non-empty unique id counts only once; an empty id counts
    /// every time.
    /// </summary>
    public sealed class CollectibleService : ICollectibleService {
        private readonly Dictionary<CollectibleType, int> _counts = new Dictionary<CollectibleType, int>();
        private readonly HashSet<string> _collected = new HashSet<string>();

        public event Action<CollectibleType, int> OnCollected;

        public void Collect(CollectibleType type, string uniqueId, int value = 1) {
            // HashSet.Add returns false for an id already present, so a repeated pickup changes
            // nothing and raises no event.
            if (!string.IsNullOrEmpty(uniqueId) && !_collected.Add(uniqueId)) return;
            // The value is not checked, so a negative value lowers the total.
            int total = GetCount(type) + value;
            _counts[type] = total;
            OnCollected?.Invoke(type, total);
        }

        public int GetCount(CollectibleType type) => _counts.TryGetValue(type, out var n) ? n : 0;

        public bool IsCollected(string uniqueId) => !string.IsNullOrEmpty(uniqueId) && _collected.Contains(uniqueId);
    }
}
