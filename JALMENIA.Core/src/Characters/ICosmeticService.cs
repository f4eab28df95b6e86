using System.Collections.Generic;

namespace JALMENIA.Core.Characters {
    /// <summary>
    /// Şapka + gözlük (procedural primitive, asset yok). Ayakkabı/collar/aksesuar
    /// yok; gösterir ve equip'ler, satın alma/ödül kazanma yok (hepsi başlangıçta açık).
    /// </summary>
    public enum CosmeticStyle {
        // Şapkalar
        HatNone = 0,
        HatCap = 1,        // kırmızı kepi
        HatTopHat = 2,     // mavi silindir şapka
        HatCrown = 3,      // altın taç

        // Gözlükler
        GlassesNone = 100,
        GlassesRound = 101,  // siyah çerçeveli yuvarlak
        GlassesSun = 102,    // koyu aviator
    }

    public readonly struct CosmeticItem {
        public readonly int Id;
        public readonly string DisplayName;
        public readonly CosmeticStyle Style;
        public readonly float R, G, B;

        public CosmeticItem(int id, string displayName, CosmeticStyle style, float r, float g, float b) {
            Id = id;
            DisplayName = displayName;
            Style = style;
            R = r;
            G = g;
            B = b;
        }

        /// <summary>
        /// An item counts as empty by its style, not its id, so a "none" entry in either list must
        /// use HatNone or GlassesNone.
        /// </summary>
        public bool IsNone => Style == CosmeticStyle.HatNone || Style == CosmeticStyle.GlassesNone;
    }

    /// <summary>
    /// Per-player şapka/gözlük seçimi (grid/archetype'den bağımsız katman).
    /// </summary>
    public interface ICosmeticService {
        IReadOnlyList<CosmeticItem> Hats { get; }
        IReadOnlyList<CosmeticItem> Glasses { get; }

        int GetHatId(int slot);
        int GetGlassesId(int slot);
        CosmeticItem GetHat(int id);
        CosmeticItem GetGlasses(int id);

        void SelectHat(int slot, int id);
        void SelectGlasses(int slot, int id);

        /// <summary>
        /// The argument is the slot that changed, not the cosmetic id; listeners must re-read both
        /// hat and glasses for that slot.
        /// </summary>
        event System.Action<int> OnChanged;       // slotId
    }
}
