/*
 * Animates a boss from the phase events of an IBossService. Init subscribes and applies the
 * current phase at once. Each phase maps to a level: 1 to 3 for the fight phases and 0 otherwise.
 * The level multiplies the spin rate and divides the throw gap. Update spins the body and, once
 * the gap has passed, launches the first free child tile toward the object tagged Player.
 */
using JALMENIA.Core.Combat;
using UnityEngine;

namespace JALMENIA.Presentation.Level
{
    /// <summary>
    /// The disco-ball boss, driven by IBossService's phases: idle it hangs still; in each fight
    /// phase it spins faster and throws its mirror tiles (child DiscoTileProjectiles) at the
    /// player more often; defeated, it goes dark and disappears.
    /// </summary>
    public sealed class DiscoballBoss : MonoBehaviour
    {
        [SerializeField] private float spinDegreesPerSec = 40f;
        [Tooltip("Seconds between tile throws in phase 1; phase 2 halves it, phase 3 thirds it.")]
        [SerializeField] private float throwInterval = 2.4f;
        [SerializeField] private float tileSpeed = 9f;

        private IBossService _boss;
        private DiscoTileProjectile[] _tiles;
        private int _level;
        private float _nextThrow;

        private void Awake()
        {
            // The true argument includes inactive children, so tiles waiting to be thrown are
            // found too; the array is not refreshed afterwards.
            _tiles = GetComponentsInChildren<DiscoTileProjectile>(true);
        }

        public void Init(IBossService boss)
        {
            _boss = boss;
            _boss.OnPhaseChanged += OnPhaseChanged;
            OnPhaseChanged(_boss.CurrentPhase);
        }

        private void OnDestroy()
        {
            if (_boss != null) _boss.OnPhaseChanged -= OnPhaseChanged;
        }

        private void OnPhaseChanged(BossPhase phase)
        {
            _level = phase == BossPhase.Phase1 ? 1 : phase == BossPhase.Phase2 ? 2 : phase == BossPhase.Phase3 ? 3 : 0;
            // Every phase change restarts the throw timer, so a new phase waits one full new gap;
            // e.g. entering phase 3 with an interval of 2.4 s throws first 0.8 s later.
            _nextThrow = Time.time + ThrowGap();
            if (phase == BossPhase.Defeated) gameObject.SetActive(false);
        }

        private float ThrowGap() => _level > 0 ? throwInterval / _level : throwInterval;

        private void Update()
        {
            if (_level == 0) return;
            transform.Rotate(Vector3.up, spinDegreesPerSec * _level * Time.deltaTime, Space.World);
            if (Time.time < _nextThrow) return;
            // The gap restarts before the player and tile checks, so a throw skipped for want of
            // either waits a whole gap.
            _nextThrow = Time.time + ThrowGap();

            var player = GameObject.FindWithTag("Player");
            if (player == null) return;
            foreach (var tile in _tiles)
            {
                if (tile == null || tile.gameObject.activeSelf) continue;
                Vector3 aim = (player.transform.position - transform.position).normalized;
                tile.Launch(transform.position, aim * tileSpeed);
                return;
            }
        }
    }
}
