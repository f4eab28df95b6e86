using JALMENIA.Core.Combat;
using UnityEngine;

namespace JALMENIA.Presentation.Level
{
    /// <summary>
    /// A trigger under the level: a player falling into it loses a heart and is put back at
    /// the respawn point (or where the player stood when the level started). Online play
    /// switches it off (the avatars have their own fall check), so a disabled zone does nothing.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public sealed class DeathPlaneZone : MonoBehaviour
    {
        [SerializeField] private Transform respawnPoint;
        [SerializeField] private int damage = 1;

        private IHealthService _health;
        private Vector3 _startPosition;

        private void Awake() => GetComponent<Collider>().isTrigger = true;

        public void Init(IHealthService health)
        {
            _health = health;
            var player = GameObject.FindWithTag("Player");
            if (player != null) _startPosition = player.transform.position;
        }

        private void OnTriggerEnter(Collider other)
        {
            // Trigger messages reach disabled components too, so the switch is checked here.
            if (!enabled || !other.CompareTag("Player")) return;
            _health?.TakeDamage(damage);

            Vector3 target = respawnPoint != null ? respawnPoint.position : _startPosition;
            var body = other.GetComponentInParent<Rigidbody>();
            Transform root = body != null ? body.transform : other.transform;
            if (body != null)
            {
                if (!body.isKinematic) body.linearVelocity = Vector3.zero;
                body.position = target;
            }
            root.position = target;
        }
    }
}
