using JALMENIA.Core.Collectibles;
using JALMENIA.Core.Dialogue;
using JALMENIA.Core.HUD;
using JALMENIA.Core.Input;
using JALMENIA.Core.Localization;
using JALMENIA.Core.Quest;
using JALMENIA.Presentation.Input;
using UnityEngine;

namespace JALMENIA.Presentation.NPC
{
    /// <summary>
    /// The recipient of the tea. Completes quest_tea_delivery and awards the
    /// star token when the player taps [E] at his trigger while carrying the
    /// tea.
    ///
    /// Interaction: he never speaks on his own. Approach with full hands
    /// prompts `[E] Talk to {name}`. On [E] we deliver, close the hand-off,
    /// and show his line. A spill while standing there drops the prompt.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public sealed class TeaDeliveryTarget : MonoBehaviour
    {
        [SerializeField] private string nameKey;
        [SerializeField] private string thankLineKey;
        [SerializeField] private string waitingLineKey;
        [SerializeField] private string starTokenId;

        private IQuestService _quests;
        private ICollectibleService _collectibles;
        private IDialogueService _dialogue;
        private IInputService _input;
        private IHUDService _hud;
        private ILocalizationService _loc;
        private ICarryService _carry;

        private bool _playerNearby;
        private GameObject _nearbyPlayer;
        private bool _delivered;
        private bool _dialogueHandled;

        private const string QuestId = "quest_tea_delivery";

        private void Awake()
        {
            GetComponent<Collider>().isTrigger = true;
        }

        public void Init(
            IQuestService quests,
            ICollectibleService collectibles,
            IDialogueService dialogue,
            IInputService input,
            IHUDService hud,
            ILocalizationService loc,
            ICarryService carry)
        {
            _quests = quests;
            _collectibles = collectibles;
            _dialogue = dialogue;
            _input = input;
            _hud = hud;
            _loc = loc;
            _carry = carry;

            // The event handlers are wired here rather than in Awake, because the carry service
            // only arrives with Init. They fire whether or not the player is nearby.
            if (_carry != null)
            {
                _carry.OnTeaSpilled += HandleSpill;
                _carry.OnTeaDelivered += HandleDelivered;
            }
        }

        /// <summary>
        /// Detaches so the carry service stops calling into a destroyed target.
        /// </summary>
        private void OnDestroy()
        {
            if (_carry != null)
            {
                _carry.OnTeaSpilled -= HandleSpill;
                _carry.OnTeaDelivered -= HandleDelivered;
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!other.CompareTag("Player"))
            {
                return;
            }

            _playerNearby = true;
            _nearbyPlayer = other.gameObject;

            // Acknowledge the hand-off only while the player is actually
            // carrying the tea.
            if (_carry?.IsCarrying == true)
            {
                ShowPrompt();
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (!other.CompareTag("Player"))
            {
                return;
            }

            _playerNearby = false;
            _nearbyPlayer = null;
            // Clears the latch so a fresh approach can try the hand-off again.
            _dialogueHandled = false;
            _hud?.HideActionPrompt();
        }

        private void Update()
        {
            // Once delivered, this target only reads input to advance the dialogue.
            if (!_playerNearby || _input == null)
            {
                return;
            }

            IInputService input = PlayerInputResolver.For(_nearbyPlayer, _input);

            if (_dialogue?.IsShowing == true)
            {
                if (input.Current.InteractPressed)
                {
                    _dialogue.Advance();
                    input.ConsumeInteractPress();
                }
                return;
            }

            if (_dialogueHandled || _delivered)
            {
                return;
            }

            // Hands empty: nothing to do here.
            if (_carry?.IsCarrying != true)
            {
                return;
            }

            if (!input.Current.InteractPressed)
            {
                return;
            }

            input.ConsumeInteractPress();
            _hud?.HideActionPrompt();
            // Latched before DeliverTea. The quest, star and line come from HandleDelivered via
            // the OnTeaDelivered event, not from this press.
            _dialogueHandled = true;
            _carry?.DeliverTea();
        }

        /// <summary>
        /// The tea was delivered: close quest_tea_delivery, award the star
        /// token and show the thank-you line.
        /// </summary>
        private void HandleDelivered()
        {
            // Set first so Update, from the next frame on, only advances the dialogue.
            _delivered = true;
            _quests?.CompleteQuest(QuestId);

            // An empty starTokenId skips the star, but the quest is still completed above.
            if (!string.IsNullOrEmpty(starTokenId))
            {
                _collectibles?.Collect(CollectibleType.StarToken, starTokenId, 1);
            }

            string speakerName = Resolve(nameKey);
            // Without localization, the raw key is shown as the line.
            string line = _loc != null ? _loc.Get(thankLineKey) : thankLineKey;
            _dialogue?.Show(speakerName, new[] { line });
        }

        /// <summary>
        /// The tea was spilled. Un-latch so approaching him with the cup in
        /// hand again allows the hand-off.
        /// </summary>
        private void HandleSpill()
        {
            _dialogueHandled = false;
            _hud?.HideActionPrompt();
        }

        private void ShowPrompt()
        {
            if (_hud == null)
            {
                return;
            }
            string name = Resolve(nameKey);
            string prompt = _loc != null ? _loc.Get("hud.prompt.talk_to", name) : "[E] " + name;
            _hud.ShowActionPrompt(prompt);
        }

        private string Resolve(string key)
        {
            return _loc != null ? _loc.Get(key) : key;
        }
    }
}
