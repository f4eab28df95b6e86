/*
 * Shows a talk prompt when an object tagged Player enters this NPC's trigger collider, opens a
 * dialogue on that player's first interact press, and can start a quest when the dialogue
 * completes. Services arrive through Init, and each handler checks them for null, so until Init
 * runs the prompt or dialogue is skipped. Enter and exit track the nearby player, Update polls
 * that player's input each frame, and _hasTalked blocks a second conversation.
 */
using System;
using UnityEngine;
using JALMENIA.Core.Dialogue;
using JALMENIA.Core.HUD;
using JALMENIA.Core.Input;
using JALMENIA.Core.Localization;
using JALMENIA.Core.Quest;
using JALMENIA.Presentation.Input;

namespace JALMENIA.Presentation.NPC
{
    /// <summary>
    /// Walk-up & press-E conversation trigger. Place on an NPC GameObject (needs a
    /// trigger Collider). The NPC talks once and only once.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public sealed class NpcDialogueTrigger : MonoBehaviour
    {
        [SerializeField] private string nameKey = "npc.unknown.name";
        [SerializeField] private string[] lineKeys;
        [SerializeField] private bool startsQuestOnComplete;
        [SerializeField] private string questId;

        private IQuestService _quest;
        private IDialogueService _dialogue;
        private IInputService _input;
        private IHUDService _hud;
        private ILocalizationService _loc;

        private string[] _resolvedLines;

        private bool _playerNearby;
        private GameObject _nearbyPlayer;
        private bool _hasTalked;

        private void Awake()
        {
            // Forcing isTrigger makes Unity send OnTriggerEnter and OnTriggerExit, which the
            // proximity tracking depends on.
            GetComponent<Collider>().isTrigger = true;
        }

        public void Init(
            IQuestService quest,
            IDialogueService dialogue,
            IInputService input,
            IHUDService hud,
            ILocalizationService loc)
        {
            _quest = quest;
            _dialogue = dialogue;
            _input = input;
            _hud = hud;
            _loc = loc;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!other.CompareTag("Player"))
            {
                return;
            }
            _playerNearby = true;
            _nearbyPlayer = other.gameObject;
            // Presence is recorded before this check so Update can still advance a showing
            // dialogue after talking; only the prompt is suppressed.
            if (_hasTalked || _hud is null)
            {
                return;
            }
            // Without localization the raw key is shown, e.g. "npc.unknown.name".
            var speakerName = _loc is not null ? _loc.Get(nameKey) : nameKey;
            var prompt = _loc is not null
                ? _loc.Get("hud.prompt.talk_to", speakerName)
                : $"[E]  Talk to {speakerName}";
            _hud.ShowActionPrompt(prompt);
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
            if (!_playerNearby || _input is null || _dialogue is null)
            {
                return;
            }

            var playerInput = PlayerInputResolver.For(_nearbyPlayer, _input);
            var pressed = playerInput.Current.InteractPressed;

            // While a dialogue is showing, each press advances it and is consumed; this branch
            // runs even when _hasTalked is already set.
            if (_dialogue.IsShowing)
            {
                if (pressed)
                {
                    _dialogue.Advance();
                    playerInput.ConsumeInteractPress();
                }
                return;
            }

            if (_hasTalked)
            {
                return;
            }

            if (!pressed)
            {
                return;
            }

            // _hasTalked is set before Show, so later presses can only advance this conversation,
            // never restart it.
            playerInput.ConsumeInteractPress();
            _hasTalked = true;
            _hud?.HideActionPrompt();
            _dialogue.Show(ResolveName(), ResolveLines(), OnDialogueComplete);
        }

        private string ResolveName() => _loc is not null ? _loc.Get(nameKey) : nameKey;

        /// <summary>
        /// Re-reads every line by key on each call, reusing the buffer array.
        /// </summary>
        private string[] ResolveLines()
        {
            if (lineKeys is null || lineKeys.Length == 0)
            {
                return Array.Empty<string>();
            }
            // The buffer is reallocated only when the key count changes, so callers get the same
            // array instance, overwritten on each call.
            if (_resolvedLines is null || _resolvedLines.Length != lineKeys.Length)
            {
                _resolvedLines = new string[lineKeys.Length];
            }
            for (int i = 0; i < lineKeys.Length; i++)
            {
                _resolvedLines[i] = _loc is not null ? _loc.Get(lineKeys[i]) : lineKeys[i];
            }
            return _resolvedLines;
        }

        private void OnDialogueComplete()
        {
            // The quest starts only when the flag is on and questId is non-empty; a null quest
            // service skips it.
            if (startsQuestOnComplete && !string.IsNullOrEmpty(questId))
            {
                _quest?.StartQuest(questId);
            }
        }
    }
}
