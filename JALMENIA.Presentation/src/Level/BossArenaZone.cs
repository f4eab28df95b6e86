using JALMENIA.Core.Combat;
using UnityEngine;

namespace JALMENIA.Presentation.Level
{
    /// <summary>
    /// The boss arena's trigger: the first player to walk in starts the boss fight, if it has
    /// not started yet.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public sealed class BossArenaZone : MonoBehaviour
    {
        private IBossService _boss;

        private void Awake() => GetComponent<Collider>().isTrigger = true;

        public void Init(IBossService boss) => _boss = boss;

        private void OnTriggerEnter(Collider other)
        {
            if (_boss == null || !other.CompareTag("Player")) return;
            // Only an untouched boss starts; a running or beaten fight is left alone.
            if (_boss.CurrentPhase == BossPhase.Idle) _boss.Activate();
        }
    }
}
