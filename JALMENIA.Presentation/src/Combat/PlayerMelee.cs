using System.Collections.Generic;
using JALMENIA.Core.Audio;
using JALMENIA.Core.Combat;
using JALMENIA.Core.Input;
using UnityEngine;
using VContainer;

namespace JALMENIA.Presentation.Combat
{
    /// <summary>
    /// The player's close-range hit: a press of the primary button also strikes whatever damageable
    /// thing stands right in front of the body (an enemy within arm's reach). It runs before the
    /// weapon controller, which consumes the same press for throwing and firing.
    /// </summary>
    [DefaultExecutionOrder(-10)]
    [DisallowMultipleComponent]
    public sealed class PlayerMelee : MonoBehaviour
    {
        [SerializeField] private int damage = 1;
        [Tooltip("Reach of the hit, from the body's chest forward (m).")]
        [SerializeField] private float reach = 0.9f;
        [SerializeField] private float radius = 0.6f;
        [SerializeField] private float cooldown = 0.4f;

        private static readonly Collider[] HitBuf = new Collider[16];

        private IInputService _input;
        private IAudioService _audio;
        private Transform _body;
        private bool _ownerAssigned;
        private float _nextHit;

        [Inject]
        public void Construct(IInputService input, IAudioService audio)
        {
            _input = input;
            _audio = audio;
        }

        public void SetOwner(Transform body, IInputService input)
        {
            if (body != null) _body = body;
            if (input != null) _input = input;
            _ownerAssigned = true;
        }

        private void Start()
        {
            // Fallback only — normal flow calls SetOwner.
            if (!_ownerAssigned && _body == null)
            {
                GameObject player = GameObject.FindWithTag("Player");
                if (player != null) _body = player.transform;
            }
        }

        private void Update()
        {
            if (_input == null || _body == null) return;
            if (!_input.Current.Action1Pressed || Time.time < _nextHit) return;
            Strike();
        }

        // Hits every damageable in the sphere before the body once.
        private void Strike()
        {
            _nextHit = Time.time + cooldown;
            Vector3 fwd = _body.forward;
            fwd.y = 0f;
            fwd = fwd.sqrMagnitude > 0.0001f ? fwd.normalized : Vector3.forward;
            Vector3 center = _body.position + Vector3.up * 1f + fwd * reach;
            int n = Physics.OverlapSphereNonAlloc(center, radius, HitBuf, ~0, QueryTriggerInteraction.Ignore);
            var hit = new HashSet<IDamageable>();
            for (int i = 0; i < n; i++)
            {
                Collider c = HitBuf[i];
                if (c == null || c.transform.root == _body.root) continue;
                var d = c.GetComponentInParent<IDamageable>();
                if (d == null || !hit.Add(d)) continue;
                d.TakeDamage(damage);
            }
            if (hit.Count > 0) _audio?.Play(AudioCue.HitConfirm);
        }
    }
}
