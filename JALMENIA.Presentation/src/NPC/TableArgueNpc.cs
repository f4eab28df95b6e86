/*
 * Plays a one-time argument dialogue for a group of these NPCs, then its outcome lines. Update
 * acts as a state machine: Idle moves to Arguing on a press, then to ShowingOutcome and Resolved.
 * Each step happens on the first frame no dialogue is showing. The first press on any Idle member
 * writes Resolved into the _state of every other Idle member found in the scene. It then starts if
 * needed and completes quest_table7, awards coins, and shows the argument. Init must supply the
 * dialogue service, or Update does nothing.
 */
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
    /// One of a group of player-triggered NPCs sharing a single argument
    /// (quest_table7).
    ///
    /// Interaction: approach -> prompt "[E] Talk to {name}" -> [E] -> the
    /// argument plays screen by screen. The first interaction completes the
    /// quest and awards the coin reward. After the argument, the outcome
    /// lines play, then silence.
    ///
    /// Only one member ever argues: the member the player talks to first
    /// marks every other idle member as resolved before it starts.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public sealed class TableArgueNpc : MonoBehaviour
    {
        [SerializeField] private string nameKey;
        /// <summary>
        /// Resolved and shown as one multi-screen dialogue when the argument starts;
        /// outcomeLineKeys follow once it closes.
        /// </summary>
        [SerializeField] private string[] argumentLineKeys;
        [SerializeField] private string[] outcomeLineKeys;
        /// <summary>
        /// Zero or negative skips the coin award entirely.
        /// </summary>
        [SerializeField] private int coinReward = 30;

        private IQuestService _quests;
        private IDialogueService _dialogue;
        private IInputService _input;
        private IHUDService _hud;
        private ILocalizationService _loc;
        private ICollectibleService _collectibles;

        private State _state = State.Idle;
        private bool _playerNearby;
        private GameObject _nearbyPlayer;
        /// <summary>
        /// Reused between calls and resized only when the key count changes, so the argument and
        /// outcome calls can hand Show the same array instance.
        /// </summary>
        private string[] _lineBuf;

        private const string QuestId = "quest_table7";

        private enum State
        {
            Idle,
            Arguing,          // argument playing
            ShowingOutcome,   // outcome lines on screen
            Resolved          // done; talking shows nothing
        }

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
            ICollectibleService collectibles)
        {
            _quests = quests;
            _dialogue = dialogue;
            _input = input;
            _hud = hud;
            _loc = loc;
            _collectibles = collectibles;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!other.CompareTag("Player"))
            {
                return;
            }

            _playerNearby = true;
            _nearbyPlayer = other.gameObject;

            // Only an Idle member offers a prompt; arguing, outcome and resolved members stay
            // silent on approach.
            if (_state == State.Idle)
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
            _hud?.HideActionPrompt();
        }

        private void Update()
        {
            // Unlike the prompt, the whole interaction needs a dialogue service.
            if (!_playerNearby || _input == null || _dialogue == null)
            {
                return;
            }
            IInputService input = PlayerInputResolver.For(_nearbyPlayer, _input);

            // State changes happen only on a frame when no dialogue is showing, which is after the
            // player pages past the last line. Because Update exits early while the player is
            // outside the trigger, a transition waits until they come back.
            if (_dialogue.IsShowing)
            {
                if (input.Current.InteractPressed)
                {
                    _dialogue.Advance();
                    input.ConsumeInteractPress();
                }
                return;
            }

            // Trace: a press sets Arguing and shows the argument; the player pages through it; the
            // first frame with no dialogue calls ShowOutcome; after the outcome closes, the next
            // such frame sets Resolved.
            if (_state == State.Arguing)
            {
                // Argument finished — show the outcome lines next.
                ShowOutcome();
                return;
            }
            if (_state == State.ShowingOutcome)
            {
                _state = State.Resolved;
                return;
            }
            if (_state != State.Idle)
            {
                return;
            }

            if (!input.Current.InteractPressed)
            {
                return;
            }

            input.ConsumeInteractPress();
            _hud?.HideActionPrompt();

            // One and only argument, ever — first interaction wins. Resolve the
            // other idle members before starting our own phase.
            TableArgueNpc[] members = FindObjectsByType<TableArgueNpc>(FindObjectsSortMode.None);
            foreach (TableArgueNpc member in members)
            {
                if (member != this && member._state == State.Idle)
                {
                    member._state = State.Resolved;
                }
            }
            _state = State.Arguing;

            // The story completes here, once.
            QuestStatus? status = _quests?.GetStatus(QuestId);
            // A null status, meaning no quest service, also passes this check, but every quest
            // call is then skipped by the null-conditional.
            if (status != QuestStatus.Active && status != QuestStatus.Complete)
            {
                _quests?.StartQuest(QuestId);
            }
            // Called even when the status was already Complete.
            _quests?.CompleteQuest(QuestId);

            if (coinReward > 0)
            {
                // The instance id makes the token id differ for each member, for example "table7_"
                // followed by that object's id. Only the member that argues ever collects.
                string tokenId = $"table7_{GetInstanceID()}";
                _collectibles?.Collect(CollectibleType.ConfettiCoin, tokenId, coinReward);
            }

            _dialogue.Show(Resolve(nameKey), ResolveLines(argumentLineKeys));
        }

        private void ShowOutcome()
        {
            // The state is set before Show, so the next frame with no dialogue showing moves on to
            // Resolved.
            _state = State.ShowingOutcome;
            _dialogue.Show(Resolve(nameKey), ResolveLines(outcomeLineKeys));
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

        private string[] ResolveLines(string[] keys)
        {
            // Null or empty keys give Show zero lines, so the phase advances on the next frame.
            if (keys == null || keys.Length == 0)
            {
                return System.Array.Empty<string>();
            }
            // Example: 4 argument keys followed by 2 outcome keys reallocates the buffer, while 3
            // and 3 reuse it and overwrite the argument lines.
            if (_lineBuf == null || _lineBuf.Length != keys.Length)
            {
                _lineBuf = new string[keys.Length];
            }
            for (int i = 0; i < keys.Length; i++)
            {
                _lineBuf[i] = Resolve(keys[i]);
            }
            return _lineBuf;
        }
    }
}
