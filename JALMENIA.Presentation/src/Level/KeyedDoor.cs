/*
 * Gates a doorway on key ownership: the trigger volume tracks a tagged player and shows a locked
 * or unlock prompt on entry. While that player is inside and holds the key, an interact press
 * starts a timed rise of the slab. Configure must run before Init, because Init snapshots the
 * slab's positions.
 */
using JALMENIA.Core.HUD;
using JALMENIA.Core.Input;
using JALMENIA.Core.Localization;
using JALMENIA.Core.Quest;
using JALMENIA.Presentation.Input;
using UnityEngine;

namespace JALMENIA.Presentation.Level
{
    /// <summary>
    /// A door that stays closed until the player owns a specific key. While
    /// closed and in range it shows a contextual prompt (locked / unlock).
    /// When the player is in range and presses the interact button it opens —
    /// the door slab rises until passable, leaving the doorway clear for the
    /// next segment of the level route.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public sealed class KeyedDoor : MonoBehaviour
    {
        [SerializeField] private string requiredKeyId;
        [SerializeField] private Transform doorSlab;
        [SerializeField] private float openHeight = 5f;
        [SerializeField] private float openDuration = 1.4f;

        [Header("HUD prompts")]
        [SerializeField] private string lockedKey   = "hud.prompt.door_locked";
        [SerializeField] private string lockedFallback = "Kilitli. Anahtar bul.";
        [SerializeField] private string unlockKey   = "hud.prompt.door_unlock";
        [SerializeField] private string unlockFallback   = "[E]  Kapıyı aç";

        private IKeyService _keys;
        private IInputService _input;
        private IHUDService _hud;
        private ILocalizationService _loc;

        private bool _playerInRange;
        private GameObject _nearbyPlayer;
        private bool _opening;
        private bool _opened;
        private float _t;
        private Vector3 _closedPos;
        private Vector3 _openPos;

        private void Awake()
        {
            // Forced on so that entering the volume raises the trigger callbacks instead of a
            // physical collision.
            GetComponent<Collider>().isTrigger = true;
        }

        public void Init(IKeyService keys, IInputService input, IHUDService hud, ILocalizationService loc)
        {
            _keys  = keys;
            _input = input;
            _hud   = hud;
            _loc   = loc;
            // Snapshotted once: a slab at y 2 with openHeight 5 opens to y 7. Without a slab,
            // neither position is set.
            if (doorSlab != null)
            {
                _closedPos = doorSlab.position;
                _openPos   = _closedPos + Vector3.up * openHeight;
            }
        }

        /// <summary>Configures the door from a spawn spec — slab is the separately-placed pivot.</summary>
        public void Configure(string keyId, Transform slab, float height)
        {
            requiredKeyId = keyId;
            doorSlab      = slab;
            openHeight    = height;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!other.CompareTag("Player")) return;
            _playerInRange = true;
            _nearbyPlayer  = other.gameObject;
            ShowPrompt();
        }

        private void OnTriggerExit(Collider other)
        {
            if (!other.CompareTag("Player")) return;
            _playerInRange = false;
            _nearbyPlayer  = null;
            _hud?.HideActionPrompt();
        }

        private void Update()
        {
            // A started lift runs to completion and skips the range and key checks, so leaving
            // mid-lift does not stop it.
            if (_opening) { TickOpening(); return; }
            if (_opened || !_playerInRange) return;
            if (_input == null || _keys == null) return;
            // Checked every frame, so a key gained while inside lets a press open the door even if
            // the prompt still shows the locked text.
            if (!_keys.Has(requiredKeyId)) return;

            var input = PlayerInputResolver.For(_nearbyPlayer, _input);
            if (input.Current.InteractPressed)
            {
                input.ConsumeInteractPress();
                // Set on the press rather than at the end of the lift, so the door opens at most
                // once and nothing here closes it again.
                _opened = true;
                _opening = true;
                _hud?.HideActionPrompt();
            }
        }

        private void TickOpening()
        {
            // With no slab, the lift ends at once, yet _opened stays true.
            if (doorSlab == null) { _opening = false; return; }
            // At 60 fps and 1.4 s, each step is about 0.012, so _t reaches 1 after roughly 84
            // frames. The 0.01 floor keeps a zero duration from dividing by zero.
            _t = Mathf.MoveTowards(_t, 1f, Time.deltaTime / Mathf.Max(openDuration, 0.01f));
            doorSlab.position = Vector3.Lerp(_closedPos, _openPos, _t);
            if (_t >= 1f) _opening = false;
        }

        private void ShowPrompt()
        {
            if (_hud == null) return;
            bool haveKey = _keys != null && _keys.Has(requiredKeyId);
            string locKey = haveKey ? unlockKey : lockedKey;
            string fallback = haveKey ? unlockFallback : lockedFallback;
            string text = _loc != null ? _loc.Get(locKey) : fallback;
            // An empty lookup or the key echoed back counts as untranslated and falls back to the
            // inspector text.
            if (string.IsNullOrEmpty(text) || text == locKey) text = fallback;
            _hud.ShowActionPrompt(text);
        }
    }
}
