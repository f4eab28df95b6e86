/*
 * Keeps the list of throwable weapon definitions and finds one by id. Get scans in order, skipping
 * null slots, and returns the first match or null. Defaults builds an in-memory catalog holding
 * the snowball and water balloon baselines.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JALMENIA.Domain.Combat
{
    /// <summary>The throwable-weapon roster (snowball + water balloon baselines today; expand freely).</summary>
    [CreateAssetMenu(fileName = "ThrowableCatalog", menuName = "JALMENIA/Throwable Catalog")]
    public sealed class ThrowableCatalog : ScriptableObject
    {
        [SerializeField] private ThrowableDefinition[] weapons = Array.Empty<ThrowableDefinition>();

        /// <summary>
        /// Hands out the backing array itself as a read-only view. SetWeapons replaces that
        /// reference rather than copying into it.
        /// </summary>
        public IReadOnlyList<ThrowableDefinition> Weapons => weapons;

        public ThrowableDefinition Get(Core.Combat.ThrowableId id)
        {
            if (weapons == null) return null;
            for (int i = 0; i < weapons.Length; i++)
                if (weapons[i] != null && weapons[i].Id == id) return weapons[i];
            return null;
        }

        /// <summary>Replaces the roster; a null roster becomes empty.</summary>
        public void SetWeapons(ThrowableDefinition[] roster)
        {
            weapons = roster ?? Array.Empty<ThrowableDefinition>();
        }

        public static ThrowableCatalog Defaults()
        {
            var c = CreateInstance<ThrowableCatalog>();
            c.name = "ThrowableCatalog_Defaults";
            c.weapons = new[] { ThrowableDefinition.Snowball(), ThrowableDefinition.WaterBalloon() };
            return c;
        }
    }
}
