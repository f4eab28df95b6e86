using System;
using UnityEngine;

namespace JALMENIA.Presentation.Combat
{
    /// <summary>
    /// Authored water-gun models per kind, with their pose when held and when lying as a pickup.
    /// Kinds without an entry use the procedural models.
    /// </summary>
    [CreateAssetMenu(fileName = "WaterGunVisualProfile", menuName = "JALMENIA/Water Gun Visual Profile")]
    public sealed class WaterGunVisualProfile : ScriptableObject
    {
        [Serializable]
        public sealed class Entry
        {
            public WaterGunKind Kind;
            public GameObject Model;
            public Vector3 HeldPosition;
            public Vector3 HeldEuler;
            public float HeldScale = 1f;
            public Vector3 PickupPosition;
            public Vector3 PickupEuler;
            public float PickupScale = 1f;
        }

        [SerializeField] private Entry[] entries = Array.Empty<Entry>();

        /// <summary>The entry for the kind, or null when none is authored.</summary>
        public Entry Find(WaterGunKind kind)
        {
            if (entries == null) return null;
            foreach (Entry e in entries)
                if (e != null && e.Kind == kind) return e;
            return null;
        }
    }
}
