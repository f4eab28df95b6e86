/*
 * Picks a spawn point for a team on its own half of the arena. TryResolve caches the arena's
 * horizontal centre and half-extents once. SampleHalf draws a random point in the team's half, and
 * TrySnapToDeck raycasts down to land it on the deck. TryPickSpawn repeats this up to Attempts
 * times and faces the result toward the centre. The cache holds until InvalidateArena clears it.
 */
using JALMENIA.Core.Match;
using JALMENIA.Presentation.Level;
using UnityEngine;

namespace JALMENIA.Presentation.Combat
{
    // Точка спавна на «своей» половине арены относительно её центра
    // (оси выводятся из bounds: длинная ось — атака, короткая — ширина).
    public static class TeamSpawnPicker
    {
        /// <summary>
        /// A hit outside this height band, such as a roof or a pit, is rejected and another point
        /// is sampled.
        /// </summary>
        const float DeckYMin = -0.30f; // допустимая высота настила арены
        const float DeckYMax =  1.50f;
        const int Attempts = 18;

        static bool _resolved;
        static Vector3 _center;
        static float _extAlong, _extAcross;
        static bool _splitX;

        /// <summary>
        /// Reading this property can itself resolve and cache the bounds.
        /// </summary>
        public static bool IsArenaResolved =>
            _resolved || (TryResolve());

        /// Сбросить кэш — следующий запрос заново прочитает bounds арены.
        public static void InvalidateArena() => _resolved = false;

        /// Точка спавна на настиле своей половины, развёрнутая к центру арены.
        public static bool TryPickSpawn(Team team, out Vector3 pos, out Quaternion rot)
        {
            pos = default;
            rot = Quaternion.identity;
            if (!TryResolve()) return false;
            for (int i = 0; i < Attempts; i++)
            {
                if (TrySnapToDeck(SampleHalf(team), out pos))
                {
                    var look = _center - pos;
                    look.y = 0f;
                    // A spawn almost exactly at the centre has no usable horizontal direction, so
                    // it keeps the identity rotation.
                    rot = look.sqrMagnitude > 0.001f
                        ? Quaternion.LookRotation(look.normalized, Vector3.up)
                        : Quaternion.identity;
                    return true;
                }
            }
            return false;
        }

        static Vector3 SampleHalf(Team team)
        {
            // Полоса у своего торца: вдоль длинной оси 22–86% (не у самого центра),
            // поперёк — до 82% ширины.
            float sign = team == Team.Red ? 1f : -1f;
            // Red takes positive offsets and every other team negative ones; with an extent of 20
            // the offset lands between 4.4 and 17.2 from the centre.
            float along = sign * _extAlong * Random.Range(0.22f, 0.86f);
            float across = _extAcross * Random.Range(-0.82f, 0.82f);
            return _splitX
                ? new Vector3(_center.x + along, 0f, _center.z + across)
                : new Vector3(_center.x + across, 0f, _center.z + along);
        }

        static bool TrySnapToDeck(Vector3 probe, out Vector3 spawn)
        {
            spawn = default;
            // Because _center.y is zeroed, the ray starts at y = 30 and reaches down to y = -50.
            var origin = new Vector3(probe.x, _center.y + 30f, probe.z);
            if (Physics.Raycast(origin, Vector3.down, out var hit, 80f,
                    Physics.AllLayers, QueryTriggerInteraction.Ignore)
                && hit.point.y >= DeckYMin && hit.point.y <= DeckYMax)
            {
                spawn = hit.point + Vector3.up * 0.15f;
                return true;
            }
            return false;
        }

        static bool TryResolve()
        {
            if (_resolved) return true;
            if (!ArenaRoot.TryGetArenaBounds(out var b)) return false;
            _center = new Vector3(b.center.x, 0f, b.center.z);
            // A square arena takes the tie and splits along X.
            _splitX = b.extents.x >= b.extents.z;
            _extAlong = _splitX ? b.extents.x : b.extents.z;
            _extAcross = _splitX ? b.extents.z : b.extents.x;
            _resolved = true;
            return true;
        }
    }
}
