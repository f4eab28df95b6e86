using System.Collections.Generic;

namespace JALMENIA.Core.Characters {
    /// <summary>A single pickable character: its id, display name, and (for ready
    /// variants) a tint. Model-only — no gameplay effect.</summary>
    public readonly struct CharacterOption {
        public readonly int Id;
        public readonly string DisplayName;
        public readonly bool IsVariant;
        /// <summary>
        /// Tint channels are stored as raw floats with no range check; non-variant options still
        /// carry them.
        /// </summary>
        public readonly float TintR, TintG, TintB;

        public CharacterOption(int id, string displayName, bool isVariant, float tintR, float tintG, float tintB) {
            Id = id;
            DisplayName = displayName;
            IsVariant = isVariant;
            TintR = tintR;
            TintG = tintG;
            TintB = tintB;
        }
    }

    /// <summary>
    /// Per-slot character pick. Slot 0 = local player (single-player/host),
    /// 1–3 = split-screen P2–P4. Deliberately thin: a UI screen calls Select,
    /// gameplay state is untouched.
    /// </summary>
    public interface ICharacterSelectionService {
        /// <summary>
        /// Slots run 0 to 3, so implementations must handle slot indices outside that range
        /// themselves.
        /// </summary>
        IReadOnlyList<CharacterOption> Options { get; }
        int GetSelectedId(int slot);
        CharacterOption GetSelected(int slot);
        CharacterOption Get(int optionId);
        void Select(int slot, int optionId);
    }
}
