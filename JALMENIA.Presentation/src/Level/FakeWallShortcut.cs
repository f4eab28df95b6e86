using UnityEngine;

namespace JALMENIA.Presentation.Level
{
    /// <summary>
    /// Consumable "fake wall" trigger. On the first Player entry, disables
    /// <see cref="wallToHide"/> (the wall visual clone) and marks itself
    /// consumed so subsequent entries are no-ops.
    ///
    /// Design: no OnCollisionEnter — the collider is a Trigger so the player
    /// walks through silently. Self-contained; no service locator needed.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public sealed class FakeWallShortcut : MonoBehaviour
    {
        [SerializeField] private GameObject wallToHide;

        private bool _consumed;

        private void Awake()
        {
            // Forced on here so a collider left solid in the scene cannot block the walk-through.
            GetComponent<Collider>().isTrigger = true;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (_consumed) return;
            if (!other.CompareTag("Player")) return;
            // With no wall assigned the trigger stays unconsumed, so it never latches having
            // hidden nothing.
            if (wallToHide == null) return;

            wallToHide.SetActive(false);
            _consumed = true;
        }
    }
}
