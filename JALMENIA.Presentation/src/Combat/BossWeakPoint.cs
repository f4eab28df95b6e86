using JALMENIA.Core.Combat;
using UnityEngine;

namespace JALMENIA.Presentation.Combat
{
    /// <summary>
    /// Trigger collider on the boss's head. When the player lands on it,
    /// register a hit with IBossService and bounce the player upward.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public sealed class BossWeakPoint : MonoBehaviour
    {
        private IBossService _boss;
        private Rigidbody _playerBody;

        /// <summary>
        /// The player must fall at 8 units per second or faster; -10 counts as a stomp, -5 is
        /// ignored.
        /// </summary>
        private const float StompVelocityThreshold = -8f;
        private const float BounceForce = 12f;

        private void Awake()
        {
            GetComponent<Collider>().isTrigger = true;
        }

        public void Init(IBossService boss)
        {
            _boss = boss;
        }

        private void OnTriggerEnter(Collider other)
        {
            // Hits are ignored until Init supplies a boss.
            if (_boss == null || !_boss.IsActive)
            {
                return;
            }
            if (!other.CompareTag("Player"))
            {
                return;
            }

            // Each entry reads the body of the player that entered, so co-op players stomp and
            // bounce on their own.
            _playerBody = other.GetComponent<Rigidbody>();
            if (_playerBody == null)
            {
                return;
            }

            // Stomp = player moving downward (falling onto the head).
            if (_playerBody.linearVelocity.y > StompVelocityThreshold)
            {
                return; // not a stomp — ignore
            }

            _boss.RegisterHit();

            // Bounce the player back up so it feels like a stomp.
            Vector3 v = _playerBody.linearVelocity;
            // This replaces the vertical velocity instead of adding to it, so every bounce rises
            // the same regardless of fall speed; horizontal motion is kept.
            v.y = BounceForce;
            _playerBody.linearVelocity = v;
        }
    }
}
