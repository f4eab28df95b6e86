/*
 * Turns the Inspector-authored hat and glasses lists into CosmeticItem arrays for a dress-up
 * screen. ToHats and ToGlasses each pass their own list, plus a freshly built built-in set, to the
 * shared ToData. ToData returns the built-in set when the list is null or empty and otherwise maps
 * each row by position. The two lists are independent, and ids restart at 0 in each.
 */
using System;
using System.Collections.Generic;
using JALMENIA.Core.Characters;
using UnityEngine;

namespace JALMENIA.Domain.Characters
{
    /// <summary>
    /// Wardrobe roster for the current character: hats and glasses in separate lists — pick
    /// hat and glasses independently, like a proper dress-up screen. Falls back to built-in
    /// defaults when a list is empty. Pure data.
    /// </summary>
    [CreateAssetMenu(fileName = "CosmeticCatalog", menuName = "Splash Ball Party/Cosmetic Catalog")]
    public sealed class CosmeticCatalog : ScriptableObject
    {
        [Serializable]
        public struct Entry
        {
            public string displayName;
            public CosmeticStyle style;
            public Color color;
        }

        [SerializeField] private List<Entry> hats = new List<Entry>();

        [SerializeField] private List<Entry> glasses = new List<Entry>();

        /// <summary>
        /// Ids come from list positions, not stored values, so reordering rows in the Inspector
        /// changes each item's id. A blank displayName falls back to the style's enum name, so an
        /// unnamed HatCrown row shows as "HatCrown". Only the r, g and b channels of color are
        /// passed on; alpha is dropped.
        /// </summary>
        private static CosmeticItem[] ToData(List<Entry> entries, CosmeticItem[] fallback)
        {
            if (entries is null || entries.Count == 0)
            {
                return fallback;
            }
            var data = new CosmeticItem[entries.Count];
            for (int i = 0; i < entries.Count; i++)
            {
                var row = entries[i];
                data[i] = new CosmeticItem(
                    i,
                    string.IsNullOrEmpty(row.displayName) ? row.style.ToString() : row.displayName,
                    row.style,
                    row.color.r,
                    row.color.g,
                    row.color.b);
            }
            return data;
        }

        /// <summary>
        /// The default set is built on every call, even when the authored list wins, and each call
        /// returns a new array.
        /// </summary>
        public CosmeticItem[] ToHats() => ToData(hats, DefaultHats());

        public CosmeticItem[] ToGlasses() => ToData(glasses, DefaultGlasses());

        /// <summary>
        /// Each default id equals its array position, matching the positional ids ToData assigns to
        /// authored rows.
        /// </summary>
        public static CosmeticItem[] DefaultHats() => new[]
        {
            new CosmeticItem(0, "No Hat", CosmeticStyle.HatNone, 1f, 1f, 1f),
            new CosmeticItem(1, "Cap", CosmeticStyle.HatCap, 0.92f, 0.30f, 0.36f),
            new CosmeticItem(2, "Top Hat", CosmeticStyle.HatTopHat, 0.16f, 0.14f, 0.26f),
            new CosmeticItem(3, "Crown", CosmeticStyle.HatCrown, 0.98f, 0.82f, 0.18f),
        };

        public static CosmeticItem[] DefaultGlasses() => new[]
        {
            new CosmeticItem(0, "No Glasses", CosmeticStyle.GlassesNone, 1f, 1f, 1f),
            new CosmeticItem(1, "Round", CosmeticStyle.GlassesRound, 0.20f, 0.55f, 0.95f),
            new CosmeticItem(2, "Sunglasses", CosmeticStyle.GlassesSun, 0.06f, 0.07f, 0.10f),
        };
    }
}
