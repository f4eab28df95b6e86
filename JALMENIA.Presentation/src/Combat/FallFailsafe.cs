using JALMENIA.Presentation.Level;
using UnityEngine;

namespace JALMENIA.Presentation.Combat
{
    /// <summary>
    /// Puts a body that fell out of the arena back on its feet: below the fall height, or well outside
    /// the active arena, it is moved to a spawn of its team (or where it started) with its motion
    /// cleared, as the networked avatars' own fall check does.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class FallFailsafe : MonoBehaviour
    {
        [Tooltip("World height below which the body counts as fallen out.")]
        [SerializeField] private float minY = -8f;
        [Tooltip("How far outside the arena's bounds the body may stray.")]
        [SerializeField] private float margin = 8f;

        private Vector3 _startPos;
        private Quaternion _startRot;

        private void Start()
        {
            _startPos = transform.position;
            _startRot = transform.rotation;
        }

        private void Update()
        {
            if (!SafeReseat.IsOutOfBounds(transform.position, minY, margin)) return;
            var participant = GetComponent<MatchParticipant>();
            if (participant == null || !TeamSpawnPicker.TryPickSpawn(participant.Team, out Vector3 pos, out Quaternion rot))
            {
                pos = _startPos;
                rot = _startRot;
            }
            SafeReseat.Reseat(transform, pos, rot);
        }
    }
}
