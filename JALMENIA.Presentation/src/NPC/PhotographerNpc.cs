/*
 * Hands the tea-delivery quest to the player and starts carrying when interact is pressed inside
 * this trigger. Entering shows a talk prompt unless the quest is Complete or a carry is already in
 * progress. While a dialogue is showing, Update turns presses into Advance calls. Otherwise a
 * single press starts the quest if it isn't Active, calls StartCarry, and shows a greeting or
 * retry line. Quest and carry state live in the shared services, which TeaDeliveryTarget reads
 * under the same quest id, so Init must run before any interaction.
 */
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
    /// The photographer who hands out the tea (quest_tea_delivery).
    /// Player-triggered dialogue matching the table-argument pattern:
    ///
    ///   Approach -> prompt "[E] Talk to Photographer"
    ///   [E]      -> start quest (unless already active), begin carry, greet
    ///               or retry dialogue
    ///   Quest Done? -> nothing
    ///
    /// No collectible token is awarded here — the star reward fires on
    /// delivery to the tea's recipient.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public sealed class PhotographerNpc : MonoBehaviour
    {
        [SerializeField] private string nameKey;
        [SerializeField] private string greetLineKey;
        /// <summary>
        /// Chosen when the quest is already Active; greetLineKey is used for any other status.
        /// </summary>
        [SerializeField] private string retryLineKey;

        private IQuestService _quests;
        private IDialogueService _dialogue;
        private IInputService _input;
        private IHUDService _hud;
        private ILocalizationService _loc;
        private ICarryService _carry;

        private bool _playerNearby;
        private GameObject _nearbyPlayer;
        /// <summary>
        /// Latches after one handled press so the player can't restart the hand-out without leaving
        /// the trigger; OnTriggerExit clears it.
        /// </summary>
        private bool _dialogueHandled;

        private const string QuestId = "quest_tea_delivery";

        private void Awake()
        {
            GetComponent<Collider>().isTrigger = true;
        }

        public void Init(
            IQuestService quests,
            IDialogueService dialogue,
            IInputService input,
            IHUDService hud,
            ILocalizationService loc,
            ICarryService carry)
        {
            _quests = quests;
            _dialogue = dialogue;
            _input = input;
            _hud = hud;
            _loc = loc;
            _carry = carry;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!other.CompareTag("Player"))
            {
                return;
            }

            _playerNearby = true;
            _nearbyPlayer = other.gameObject;

            // No prompt once the quest is done, or while the cup is in hand.
            if (_quests?.GetStatus(QuestId) == QuestStatus.Complete)
            {
                return;
            }

            if (_carry?.IsCarrying == true)
            {
                return;
            }

            ShowPrompt();
        }

        private void OnTriggerExit(Collider other)
        {
            if (!other.CompareTag("Player"))
            {
                return;
            }

            _playerNearby = false;
            _nearbyPlayer = null;
            _dialogueHandled = false;
            _hud?.HideActionPrompt();
        }

        private void Update()
        {
            if (!_playerNearby || _input == null)
            {
                return;
            }

            IInputService input = PlayerInputResolver.For(_nearbyPlayer, _input);

            // Checked before the latch, so after the greeting the same key pages through its
            // lines. The press is consumed only when it advances the dialogue.
            if (_dialogue?.IsShowing == true)
            {
                if (input.Current.InteractPressed)
                {
                    _dialogue.Advance();
                    input.ConsumeInteractPress();
                }
                return;
            }

            if (_dialogueHandled || _quests?.GetStatus(QuestId) == QuestStatus.Complete)
            {
                return;
            }

            // While the cup is carried, presses are ignored here, so a second carry can't be
            // started on top.
            if (_carry?.IsCarrying == true)
            {
                return;
            }

            if (!input.Current.InteractPressed)
            {
                return;
            }

            input.ConsumeInteractPress();
            _hud?.HideActionPrompt();
            _dialogueHandled = true;

            // The status is null without a quest service; retry is then false, the greeting is
            // used, and StartQuest is skipped by the null-conditional.
            QuestStatus? status = _quests?.GetStatus(QuestId);
            bool retry = status == QuestStatus.Active;
            // Without localization, the raw key is shown as the line.
            string line = _loc != null ? _loc.Get(retry ? retryLineKey : greetLineKey) : (retry ? retryLineKey : greetLineKey);

            // Complete is already excluded above, so this starts the quest from any other
            // non-Active status. An Active quest is not restarted; only the carry begins again.
            if (status != QuestStatus.Active)
            {
                _quests?.StartQuest(QuestId);
            }
            // Runs on both the greeting and the retry path, so every handled press gives the
            // player a fresh cup.
            _carry?.StartCarry();

            string speakerName = Resolve(nameKey);
            _dialogue?.Show(speakerName, new[] { line });
        }

        private void ShowPrompt()
        {
            if (_hud == null)
            {
                return;
            }
            string name = Resolve(nameKey);
            // The name is passed as an argument to the talk_to template; without localization the
            // prompt becomes "[E] " plus the resolved name.
            string prompt = _loc != null ? _loc.Get("hud.prompt.talk_to", name) : "[E] " + name;
            _hud.ShowActionPrompt(prompt);
        }

        private string Resolve(string key)
        {
            // Falls back to the key itself, so missing localization still shows readable
            // identifiers.
            return _loc != null ? _loc.Get(key) : key;
        }
    }
}
