/*
 * Tracks hat and glasses choices per player slot in two dictionaries, with the item lists fixed at
 * construction; a null list becomes empty. A slot with no entry reads as id 0. Selections are
 * stored as given, without checking them against the lists. Lookups by id go through Find, which
 * falls back to the first item. Every selection raises OnChanged with the slot, even when the id
 * is unchanged.
 */
using System;
using System.Collections.Generic;
using JALMENIA.Core.Characters;

namespace JALMENIA.Services.Characters {
    /// <summary>
    /// Per-slot hat and glasses picks. Every slot starts on id 0, the "none" entry of both lists.
    /// </summary>
    public sealed class CosmeticService : ICosmeticService {
        private readonly CosmeticItem[] _hats;
        private readonly CosmeticItem[] _glasses;
        private readonly Dictionary<int, int> _hatOf = new Dictionary<int, int>();
        private readonly Dictionary<int, int> _glassesOf = new Dictionary<int, int>();

        public CosmeticService(CosmeticItem[] hats, CosmeticItem[] glasses) {
            _hats = hats ?? new CosmeticItem[0];
            _glasses = glasses ?? new CosmeticItem[0];
        }

        public IReadOnlyList<CosmeticItem> Hats => _hats;
        public IReadOnlyList<CosmeticItem> Glasses => _glasses;

        public event Action<int> OnChanged;

        public int GetHatId(int slot) => _hatOf.TryGetValue(slot, out var id) ? id : 0;
        public int GetGlassesId(int slot) => _glassesOf.TryGetValue(slot, out var id) ? id : 0;

        public CosmeticItem GetHat(int id) => Find(_hats, id);
        public CosmeticItem GetGlasses(int id) => Find(_glasses, id);

        public void SelectHat(int slot, int id) {
            _hatOf[slot] = id;
            OnChanged?.Invoke(slot);
        }

        public void SelectGlasses(int slot, int id) {
            _glassesOf[slot] = id;
            OnChanged?.Invoke(slot);
        }

        /// <summary>An unknown id falls back to the first entry (the "none" item).</summary>
        private static CosmeticItem Find(CosmeticItem[] items, int id) {
            foreach (var item in items) {
                if (item.Id == id) return item;
            }
            // With an empty list there is no first entry, so default(CosmeticItem) is returned
            // instead.
            return items.Length > 0 ? items[0] : default;
        }
    }
}
