/*
 * Grants a named key once when the player touches it, then shows a localized HUD banner that
 * clears itself after bannerSeconds. Configure can set keyId after spawn, and Init supplies the
 * services. Once the key is granted, the child objects are hidden and the collider is disabled.
 * The root object stays active, so HideBanner can still run later.
 */
using JALMENIA.Core.HUD;
using JALMENIA.Core.Localization;
using JALMENIA.Core.Quest;
using UnityEngine;

namespace JALMENIA.Presentation.Collectibles
{
    /// <summary>
    /// Dungeon/ev anahtarı toplayıcı. Oyuncu dokunduğunda <see cref="IKeyService.Grant"/>
    /// çağırır ve HUD'da kısa süreli bir banner gösterir.
    /// Ardından alt objeler gizlenir ve collider kapatılır.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public sealed class RoomKeyPickup : MonoBehaviour
    {
        [SerializeField] private string keyId;
        [SerializeField] private string pickupBannerKey = "hud.banner.key_found";
        [SerializeField] private string pickupBannerFallback = "Anahtarı aldın!";
        [SerializeField] private float bannerSeconds = 2.5f;

        private IKeyService _keys;
        private IHUDService _hud;
        private ILocalizationService _loc;
        private bool _consumed;

        private void Awake()
        {
            GetComponent<Collider>().isTrigger = true;
        }

        public void Init(IKeyService keys, IHUDService hud, ILocalizationService loc)
        {
            _keys = keys; _hud = hud; _loc = loc;
        }

        public void Configure(string id) => keyId = id;

        private void OnTriggerEnter(Collider other)
        {
            if (_consumed) return;
            if (!other.CompareTag("Player")) return;
            // Returns before _consumed is set, so if the key service or keyId is missing, the
            // pickup stays usable and works on a later entry once Init or Configure has run.
            if (_keys == null || string.IsNullOrEmpty(keyId)) return;
            _consumed = true;
            _keys.Grant(keyId);

            if (_hud != null)
            {
                var text = _loc != null ? _loc.Get(pickupBannerKey) : pickupBannerFallback;
                // Falls back to the fixed text when localization returns an empty string or echoes
                // the key back. For example, a missing entry that returns "hud.banner.key_found"
                // shows "Anahtarı aldın!" instead.
                if (string.IsNullOrEmpty(text) || text == pickupBannerKey) text = pickupBannerFallback;
                _hud.ShowActionPrompt(text);
                // Clears any pending hide so that only this schedule runs.
                CancelInvoke(nameof(HideBanner));
                Invoke(nameof(HideBanner), bannerSeconds);
            }
            for (int i = 0; i < transform.childCount; i++) transform.GetChild(i).gameObject.SetActive(false);
            // Stops further trigger events without deactivating the root object.
            GetComponent<Collider>().enabled = false;
        }

        private void HideBanner()
        {
            _hud?.HideActionPrompt();
        }
    }
}
