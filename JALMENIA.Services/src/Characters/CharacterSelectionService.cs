using System.Collections.Generic;
using JALMENIA.Core.Characters;

namespace JALMENIA.Services.Characters {
    /// <summary>
    /// In-memory per-slot character pick (slots 0-3). Every slot starts on the default option;
    /// ids that no option carries are ignored.
    /// </summary>
    public sealed class CharacterSelectionService : ICharacterSelectionService {
        private const int SlotCount = 4;

        private readonly CharacterOption[] _options;
        private readonly int[] _selected = new int[SlotCount];

        /// <summary>
        /// defaultTeam is taken as GameLifetimeScope passes it; no member of the selection reads a
        /// team, so it is not kept.
        /// </summary>
        public CharacterSelectionService(CharacterOption[] options, int defaultCharacter, int defaultTeam) {
            _options = options ?? new CharacterOption[0];
            int first = _options.Length > 0 ? _options[System.Math.Clamp(defaultCharacter, 0, _options.Length - 1)].Id : 0;
            for (int i = 0; i < SlotCount; i++) _selected[i] = first;
        }

        public IReadOnlyList<CharacterOption> Options => _options;

        /// <summary>Slots outside 0-3 read as slot 0.</summary>
        public int GetSelectedId(int slot) => _selected[ValidSlot(slot) ? slot : 0];

        public CharacterOption GetSelected(int slot) => Get(GetSelectedId(slot));

        /// <summary>An unknown id falls back to the first option.</summary>
        public CharacterOption Get(int optionId) {
            foreach (var o in _options) {
                if (o.Id == optionId) return o;
            }
            return _options.Length > 0 ? _options[0] : default;
        }

        public void Select(int slot, int optionId) {
            if (!ValidSlot(slot)) return;
            foreach (var o in _options) {
                if (o.Id == optionId) {
                    _selected[slot] = optionId;
                    return;
                }
            }
        }

        private static bool ValidSlot(int slot) => slot >= 0 && slot < SlotCount;
    }
}
