using JALMENIA.Core.Match;
using JALMENIA.Presentation.Camera;
using JALMENIA.Presentation.HUD;
using UnityEngine;

namespace JALMENIA.Presentation.Combat
{
    /// <summary>
    /// Added to an eliminated player: hands the follow camera to a participant still in play
    /// (teammates first) and moves on to the next one when the watched player goes out; the HUD's
    /// spectate banner names the watched player.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class SpectatorController : MonoBehaviour
    {
        private SimpleFollowCamera _camera;
        private MatchParticipant _self;
        private MatchParticipant _watched;
        private bool _active;

        public void Begin(SimpleFollowCamera camera, IMatchService match)
        {
            _camera = camera;
            _self = GetComponent<MatchParticipant>();
            _watched = null;
            _active = camera != null;
            if (_active) PickNext();
        }

        public void Stop()
        {
            _active = false;
            _watched = null;
            GameHUD.SetSpectateName(null);
        }

        private void Update()
        {
            if (!_active || _camera == null) return;
            if (_watched == null || !_watched.IsActivePlayer) PickNext();
        }

        private void PickNext()
        {
            MatchParticipant teammate = null, other = null;
            foreach (var p in Object.FindObjectsByType<MatchParticipant>(FindObjectsSortMode.None))
            {
                if (p == null || p == _self || !p.IsActivePlayer) continue;
                if (MatchParticipant.AreFriendly(_self, p)) { if (teammate == null) teammate = p; }
                else if (other == null) other = p;
            }
            MatchParticipant next = teammate != null ? teammate : other;
            if (next == null || next == _watched) return;
            _watched = next;
            _camera.SetSpectateTarget(next.transform);
            GameHUD.SetSpectateName(next.DisplayName);
        }
    }
}
