using JALMENIA.Presentation.Combat;
using UnityEngine;

namespace JALMENIA.Presentation.Level
{
    /// <summary>
    /// Root of one arena in the scene. The scene holds one per <see cref="ArenaId"/>; Apply
    /// switches the chosen one on and the others off. The chosen id is kept between launches.
    /// </summary>
    public sealed class ArenaRoot : MonoBehaviour
    {
        private const string PrefsKey = "sa_arena_id";

        [SerializeField] private ArenaId id;
        [Tooltip("Where players start in this arena; the arena's own position when empty.")]
        [SerializeField] private Transform spawnPoint;

        public static ArenaRoot Active { get; private set; }

        public static ArenaId SelectedId
        {
            get => (ArenaId)PlayerPrefs.GetInt(PrefsKey, (int)ArenaId.PoolDay);
            set { PlayerPrefs.SetInt(PrefsKey, (int)value); PlayerPrefs.Save(); }
        }

        public Vector3 WorldSpawnPoint => spawnPoint != null ? spawnPoint.position : transform.position;

        /// <summary>
        /// Activates the arena with this id and deactivates every other one. Returns it, or null
        /// when the scene holds none for the id (the pool map needs no root).
        /// </summary>
        public static ArenaRoot Apply(ArenaId arenaId)
        {
            ArenaRoot chosen = null;
            foreach (var arena in FindObjectsByType<ArenaRoot>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                bool on = chosen == null && arena.id == arenaId;
                if (on) chosen = arena;
                arena.gameObject.SetActive(on);
            }
            Active = chosen;
            // Spawn sampling cached the old arena's bounds.
            TeamSpawnPicker.InvalidateArena();
            return chosen;
        }

        /// <summary>The solid colliders of the active arena, all in one box.</summary>
        public static bool TryGetArenaBounds(out Bounds bounds)
        {
            bounds = default;
            if (Active == null || !Active.gameObject.activeInHierarchy) return false;
            bool any = false;
            foreach (var col in Active.GetComponentsInChildren<Collider>(false))
            {
                if (col.isTrigger) continue;
                if (any) bounds.Encapsulate(col.bounds);
                else bounds = col.bounds;
                any = true;
            }
            return any;
        }
    }
}
