using JALMENIA.Core.Collectibles;
using UnityEngine;

namespace JALMENIA.Presentation.Collectibles
{
    /// <summary>
    /// Bir toplanabilir; türü ve değeri prefab'da yapılandırılır.
    /// Prefab kurulumu: <b>herhangi bir Collider (isTrigger=true) + bu component</b>.
    ///
    /// Çalışma akışı:
    /// 1. Awake'te unique ID otomatik atanır (null veya boş ise).
    /// 2. OnTriggerEnter → Player tag kontrolü → <see cref="ICollectibleService.Collect"/> → GameObject SetActive(false).
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public sealed class CollectiblePickup : MonoBehaviour
    {
        [SerializeField] private CollectibleType type;
        /// <summary>Para değeri (Coin için), varsayılan 1. Prefab'da tuning yapılabilir.</summary>
        [SerializeField] private int value = 1;
        /// <summary>
        /// Toplama kaydı için eşsiz id. Prefab'da boş bırakılırsa Awake'te
        /// Instance ID'si kullanılarak otomatik atanır.
        /// </summary>
        [SerializeField] private string uniqueId;
        /// <summary>
        /// Stays null until Init is called; before that, touches are ignored and the pickup stays
        /// in place.
        /// </summary>
        private ICollectibleService _service;

        /// <summary>
        /// A generated id comes from GetInstanceID, so it only holds within the running session; a
        /// uniqueId set on the prefab is kept as is.
        /// </summary>
        private void Awake()
        {
            // Sahne'de yerleştirilen pickup'lara ID üret.
            if (string.IsNullOrEmpty(uniqueId)) uniqueId = GetInstanceID().ToString();
            
            // Collider tetikleyici olmasını zorla.
            GetComponent<Collider>().isTrigger = true;
        }

        /// <summary>
        /// Sahne bootstrap'ı DI service'i burada enjekte eder.
        /// </summary>
        public void Init(ICollectibleService service) => _service = service;

        /// <summary>
        /// There is no consumed flag here; deactivating the GameObject is what prevents a second
        /// Collect.
        /// </summary>
        private void OnTriggerEnter(Collider other)
        {
            // Service yoksa pickup çalışmaz. Player tag kontrolü
            // diğer collider'ları filtreler.
            if (_service == null || !other.CompareTag("Player")) return;
            
            // Toplama işini service'e devret.
            _service.Collect(type, uniqueId, value);
            
            // Toplandı → GameObject'ı devre dışı bırak.
            gameObject.SetActive(false);
        }
    }
}
