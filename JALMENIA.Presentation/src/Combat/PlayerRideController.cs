using System;
using JALMENIA.Services.Movement;
using UnityEngine;

namespace JALMENIA.Presentation.Combat
{
    /// <summary>
    /// Carries the player along a scripted path (pipes, drains, lifts, slides). While riding,
    /// the player's own movement is off and the body is kinematic; both are handed back at the end.
    /// </summary>
    public sealed class PlayerRideController : MonoBehaviour
    {
        private Vector3[] _path;
        private float _duration;
        private float _elapsed;
        private Vector3 _offset;
        private Action _onComplete;
        private MovementService _movement;
        private Rigidbody _body;
        private bool _movementWasEnabled;
        private bool _bodyWasKinematic;

        public bool IsRiding { get; private set; }

        /// <summary>
        /// Rides through every point of the path over duration seconds, evenly by distance.
        /// With absolutePath the points are world positions; otherwise they are taken relative
        /// to path[0], which is laid on the player's current position. onComplete may be null.
        /// </summary>
        public void Begin(Vector3[] path, float duration, bool absolutePath, Action onComplete)
        {
            if (IsRiding || path == null || path.Length == 0) return;
            _path = path;
            _duration = duration;
            _elapsed = 0f;
            _offset = absolutePath ? Vector3.zero : transform.position - path[0];
            _onComplete = onComplete;

            _movement = GetComponentInParent<MovementService>();
            if (_movement != null)
            {
                _movementWasEnabled = _movement.enabled;
                _movement.enabled = false;
            }
            _body = GetComponent<Rigidbody>();
            if (_body != null)
            {
                _bodyWasKinematic = _body.isKinematic;
                if (!_body.isKinematic) _body.linearVelocity = Vector3.zero;
                _body.isKinematic = true;
            }
            IsRiding = true;
            Place(0f);
        }

        private void Update()
        {
            if (!IsRiding) return;
            _elapsed += Time.deltaTime;
            float t = _duration > 0f ? Mathf.Clamp01(_elapsed / _duration) : 1f;
            Place(t);
            if (t < 1f) return;

            IsRiding = false;
            if (_body != null) _body.isKinematic = _bodyWasKinematic;
            if (_movement != null)
            {
                _movement.enabled = _movementWasEnabled;
                _movement.ResetLocomotionState();
            }
            var done = _onComplete;
            _onComplete = null;
            done?.Invoke();
        }

        /// <summary>Puts the rider at fraction t of the path's length.</summary>
        private void Place(float t)
        {
            float total = 0f;
            for (int i = 1; i < _path.Length; i++) total += Vector3.Distance(_path[i - 1], _path[i]);
            float left = total * t;
            Vector3 pos = _path[_path.Length - 1];
            for (int i = 1; i < _path.Length; i++)
            {
                float seg = Vector3.Distance(_path[i - 1], _path[i]);
                if (left <= seg && seg > 0f)
                {
                    pos = Vector3.Lerp(_path[i - 1], _path[i], left / seg);
                    break;
                }
                left -= seg;
            }
            pos += _offset;
            transform.position = pos;
            if (_body != null) _body.position = pos;
        }
    }
}
