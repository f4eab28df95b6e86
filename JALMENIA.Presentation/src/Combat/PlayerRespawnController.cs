using JALMENIA.Core.Combat;
using JALMENIA.Presentation.Level;
using UnityEngine;
using VContainer;

namespace JALMENIA.Presentation.Combat
{
    /// <summary>
    /// Puts the player back at the spawn point when their hearts run out, and refills the hearts.
    /// The spawn is where the player stood at start until SetSpawn moves it (the arena's spawn).
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class PlayerRespawnController : MonoBehaviour
    {
        private IHealthService _health;
        private Vector3 _spawnPos;
        private Quaternion _spawnRot = Quaternion.identity;
        private bool _spawnSet;

        [Inject]
        public void Construct(IHealthService health)
        {
            if (_health != null) _health.OnHeartsChanged -= OnHeartsChanged;
            _health = health;
            if (_health != null) _health.OnHeartsChanged += OnHeartsChanged;
        }

        public void SetSpawn(Vector3 position, Quaternion rotation)
        {
            _spawnPos = position;
            _spawnRot = rotation;
            _spawnSet = true;
        }

        private void Start()
        {
            if (!_spawnSet) SetSpawn(transform.position, transform.rotation);
        }

        private void OnHeartsChanged(int hearts)
        {
            if (hearts > 0) return;
            Respawn();
        }

        private void Respawn()
        {
            SafeReseat.Reseat(transform, _spawnPos, _spawnRot);
            _health.Respawn();
        }

        private void OnDestroy()
        {
            if (_health != null) _health.OnHeartsChanged -= OnHeartsChanged;
        }
    }
}
