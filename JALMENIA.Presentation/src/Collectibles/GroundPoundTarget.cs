using UnityEngine;

namespace JALMENIA.Presentation.Collectibles
{
    /// <summary>
    /// Üstüne hızla inilerek bozulan blok.
    ///
    /// Çalışma akışı:
    /// 1. OnTriggerEnter yalnızca tag="Player" ile tetikler.
    /// 2. Rigidbody.linearVelocity.y kontrolü:
    ///    - Velocity <= requiredDownVelocity (-12 default) ise tetiklenir.
    ///    - Normal yürüyüş/koşu düşük hızda bu koşulu sağlamaz.
    /// 3. toDisableOnPound içindeki GameObject'lar gizlenir ve
    ///    toEnableOnPound içindekiler gösterilir.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public sealed class GroundPoundTarget : MonoBehaviour
    {
        /// <summary>Atlama tetiklemesi için gerekli min aşağı hız (negatif değer). -12 m/s default.</summary>
        [SerializeField] private float requiredDownVelocity = -12f;
        /// <summary>Tetik sonrası kapatılacak GameObject dizisi (duvar collider'ı, görsel mesh).</summary>
        [SerializeField] private GameObject[] toDisableOnPound;
        /// <summary>Tetik sonrası enable edilecek GameObject dizisi.</summary>
        [SerializeField] private GameObject[] toEnableOnPound;

        private bool _triggered;

        private void Awake()
        {
            GetComponent<Collider>().isTrigger = true;
        }

        private void OnTriggerEnter(Collider other)
        {
            // Tek koşum (_triggered guard) + sadece player + velocity check.
            if (_triggered || !other.CompareTag("Player")) return;
            var rb = other.GetComponent<Rigidbody>();
            // Velocity must be at or below the threshold: with -12, a fall at -15 breaks the block
            // and one at -8 does not. The Rigidbody is read from the touching collider's own
            // GameObject.
            if (rb == null || rb.linearVelocity.y > requiredDownVelocity) return;
            
            // Set before toggling and never reset, so the block breaks only once. Null entries in
            // the arrays are skipped.
            _triggered = true;
            foreach (var go in toDisableOnPound) if (go) go.SetActive(false);
            foreach (var go in toEnableOnPound) if (go) go.SetActive(true);
        }
    }
}
