using System;
using System.Collections.Generic;
using JALMENIA.Core.Characters;
using UnityEngine;

namespace JALMENIA.Domain.Characters
{
    /// <summary>
    /// Data-driven character roster the chooser cycles: a display name, a variant flag and an
    /// albedo tint. Author entries in the Inspector — the original pink can be re-tinted
    /// without code changes. Pure data.
    /// </summary>
    [CreateAssetMenuAttribute(fileName = "CharacterCatalog", menuName = "Superstar Adventures/Character Catalog", order = 1)]
    public sealed class CharacterCatalog : ScriptableObject
    {
        [Serializable]
        public struct Entry
        {
            public string displayName;
            [Tooltip("Build the teal sibling look (glasses + top hat) on top of the tint.")]
            public bool isVariant;
            [Tooltip("Multiplies the base ISOT albedo. White = the original pink as authored.")]
            public Color tint;
        }

        [SerializeField]
        private List<Entry> entries = new List<Entry>();

        /// <summary>Roster for the chooser; falls back to Defaults() when no entries are authored.</summary>
        public CharacterOption[] ToData()
        {
            if (entries is null || entries.Count == 0)
            {
                return Defaults();
            }
            var data = new CharacterOption[entries.Count];
            for (int i = 0; i < entries.Count; i++)
            {
                var row = entries[i];
                // A blank name becomes a 1-based label, so index 2 shows as "ISOT 3". Only the RGB
                // of the tint is passed on; alpha is dropped.
                data[i] = new CharacterOption(
                    i,
                    string.IsNullOrEmpty(row.displayName) ? $"ISOT {i + 1}" : row.displayName,
                    row.isVariant,
                    row.tint.r,
                    row.tint.g,
                    row.tint.b);
            }
            return data;
        }

        /// <summary>
        /// Ids here must stay 0..n-1 in order, matching the indices ToData produces.
        /// </summary>
        public static CharacterOption[] Defaults() => new[]
        {
            new CharacterOption(0, "ISOT",        false, 1.00f, 1.00f, 1.00f),
            new CharacterOption(1, "ISOT Mavi",   true,  0.55f, 0.84f, 0.95f),
            new CharacterOption(2, "ISOT Mor",    false, 0.72f, 0.46f, 0.98f),
            new CharacterOption(3, "ISOT Yeşil",  false, 0.55f, 0.92f, 0.58f),
        };
    }

    /// <summary>
    /// Spawnable player roster: each entry is a model PREFAB plus a display name, together with
    /// one shared locomotion animator controller and a uniform visual scale.
    /// Author entries on the roster asset in the Inspector. Pure data.
    /// </summary>
    [CreateAssetMenuAttribute(fileName = "CharacterRoster", menuName = "Splash Squad/Character Roster", order = 2)]
    public sealed class CharacterRoster : ScriptableObject
    {
        [Serializable]
        public struct Entry
        {
            public string displayName;
            public GameObject modelPrefab;
        }

        [SerializeField] private List<Entry> entries = new List<Entry>();

        [Tooltip("Animator controller (idle/walk/run + air) shared by every roster character.")]
        [SerializeField] private RuntimeAnimatorController locomotionController;

        [Tooltip("Uniform scale applied to the model under the player's Visuals (fills the 2 m capsule).")]
        [SerializeField] private float visualScale = 1.15f;

        /// <summary>
        /// Treats a null list as empty so callers can range-check without a null guard.
        /// </summary>
        public int Count => entries == null ? 0 : entries.Count;
        public RuntimeAnimatorController LocomotionController => locomotionController;
        public float VisualScale => visualScale;

        /// <summary>Prefab at id, or null when out of range / unset (caller keeps the default model).</summary>
        public GameObject Prefab(int id)
        {
            if (entries == null || id < 0 || id >= entries.Count)
            {
                return null;
            }
            return entries[id].modelPrefab;
        }

        /// <summary>
        /// Out-of-range ids and blank names both fall back to a 1-based label, so id 0 shows as
        /// "Character 1".
        /// </summary>
        public string Name(int id)
        {
            if (entries == null || id < 0 || id >= entries.Count || string.IsNullOrEmpty(entries[id].displayName))
            {
                return $"Character {id + 1}";
            }
            return entries[id].displayName;
        }

        /// <summary>Lightweight options for the lobby wheel (neutral tint; the spawned prefab IS the look).</summary>
        public CharacterOption[] ToOptions()
        {
            int n = Count;
            if (n == 0)
            {
                return null;
            }
            var data = new CharacterOption[n];
            for (int i = 0; i < n; i++)
            {
                // Tint is always white and the variant flag always false, because the prefab
                // itself carries the look.
                data[i] = new CharacterOption(i, Name(i), false, 1f, 1f, 1f);
            }
            return data;
        }
    }
}
