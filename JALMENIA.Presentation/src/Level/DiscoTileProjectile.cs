using JALMENIA.Core.Combat;
using UnityEngine;

namespace JALMENIA.Presentation.Level
{
    /// <summary>
    /// A mirror tile thrown by the disco-ball boss. It flies straight, costs the player it hits
    /// a heart, and is put away on a hit or when its lifetime runs out, ready to be thrown again.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public sealed class DiscoTileProjectile : MonoBehaviour
    {
        [SerializeField] private int damage = 1;
        [SerializeField] private float lifetime = 4f;

        private IHealthService _health;
        private Vector3 _velocity;
        private float _expiry;

        private void Awake() => GetComponent<Collider>().isTrigger = true;

        public void Init(IHealthService health) => _health = health;

        public void Launch(Vector3 from, Vector3 velocity)
        {
            // Thrown tiles leave the spinning ball so its rotation no longer carries them.
            transform.SetParent(null, true);
            transform.position = from;
            _velocity = velocity;
            _expiry = Time.time + lifetime;
            gameObject.SetActive(true);
        }

        private void Update()
        {
            transform.position += _velocity * Time.deltaTime;
            if (Time.time >= _expiry) gameObject.SetActive(false);
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!other.CompareTag("Player")) return;
            _health?.TakeDamage(damage);
            gameObject.SetActive(false);
        }
    }
}
