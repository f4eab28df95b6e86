using JALMENIA.Core.Match;
using UnityEngine;
using VContainer;

namespace JALMENIA.Presentation.Combat
{
    /// <summary>
    /// Offline rounds: when a round's countdown begins, every offline participant is dried, revived
    /// and placed at a spawn on its team's side, held still until the round starts (MatchParticipant
    /// frees them when the match goes Active).
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class RoundSpawnDirector : MonoBehaviour
    {
        private IMatchService _match;

        private void Start()
        {
            var scope = Object.FindFirstObjectByType<VContainer.Unity.LifetimeScope>();
            if (scope == null) return;
            try { _match = scope.Container.Resolve<IMatchService>(); }
            catch { _match = null; }
            if (_match != null) _match.OnStateChanged += OnStateChanged;
        }

        private void OnStateChanged(MatchState state)
        {
            if (state != MatchState.Countdown) return;
            foreach (var p in Object.FindObjectsByType<MatchParticipant>(FindObjectsSortMode.None))
            {
                if (p == null || p.IsOnline) continue;
                if (TeamSpawnPicker.TryPickSpawn(p.Team, out Vector3 pos, out Quaternion rot))
                    p.PrepareForRound(pos, rot);
            }
        }

        private void OnDestroy()
        {
            if (_match != null) _match.OnStateChanged -= OnStateChanged;
        }
    }
}
