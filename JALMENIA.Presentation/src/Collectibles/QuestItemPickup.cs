/*
 * A trigger pickup that, on the first player contact, completes a quest, pays a coin reward
 * through the collectible service, shows a localized one-line dialogue and then deactivates
 * itself. Init supplies the services, and every use of one is null-guarded, so a pickup that never
 * got Init still deactivates on touch but does nothing else. The _collected flag limits the
 * handler to a single run.
 */
using JALMENIA.Core.Collectibles;
using JALMENIA.Core.Dialogue;
using JALMENIA.Core.HUD;
using JALMENIA.Core.Input;
using JALMENIA.Core.Localization;
using JALMENIA.Core.Quest;
using UnityEngine;

namespace JALMENIA.Presentation.Collectibles
{
    /// <summary>
    /// Görevli toplanabilir — bulununca quest start + complete + ödül + "buldun" satırı.
    ///
    /// Dokunulunca:
    ///        1. Quest henüz başlamadıysa start, ardından complete
    ///        2. coinReward kadar coin Collect
    ///        3. Dialogue'de foundLineKey satırı gösterilir
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public sealed class QuestItemPickup : MonoBehaviour
    {
        [SerializeField] private string questId;
        [SerializeField] private int coinReward = 50;
        [SerializeField] private string foundLineKey;

        private ICollectibleService _collectibles;
        private IQuestService _quests;
        private IDialogueService _dialogue;
        private IHUDService _hud;
        private IInputService _input;
        private ILocalizationService _loc;
        private bool _collected;

        private void Awake()
        {
            GetComponent<Collider>().isTrigger = true;
        }

        public void Init(
            ICollectibleService collectibles,
            IQuestService quests,
            IDialogueService dialogue,
            IHUDService hud,
            IInputService input,
            ILocalizationService loc)
        {
            _collectibles = collectibles;
            _quests = quests;
            _dialogue = dialogue;
            _hud = hud;
            _input = input;
            _loc = loc;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (_collected || !other.CompareTag("Player")) return;
            // Set before any service call, so further trigger entries that arrive before the
            // deactivation takes effect return at the guard above.
            _collected = true;
            _hud?.HideActionPrompt();

            // Quest state'e göre advance et.
            if (_quests?.GetStatus(questId) is not QuestStatus.Active and not QuestStatus.Complete)
                _quests?.StartQuest(questId);
            // Called on every first touch. A quest that was neither Active nor Complete is started
            // just above, so an unstarted quest goes through start and then complete in a single
            // contact. The reward id below joins questId and this instance's id.
            _quests?.CompleteQuest(questId);

            // Ödül — quest id ve instance id'den türetilen id ile coin.
            if (coinReward > 0)
                _collectibles?.Collect(
                    CollectibleType.ConfettiCoin,
                    $"{questId}_reward_{GetInstanceID()}",
                    coinReward);

            // Buldun satırı — dialogue'de tek satır.
            if (!string.IsNullOrEmpty(foundLineKey))
            {
                // With no localization service, the raw key itself is shown as the line.
                var text = _loc != null ? _loc.Get(foundLineKey) : foundLineKey;
                // An empty first argument and a one-element array are passed, so exactly one line
                // is shown.
                _dialogue?.Show("", new[] { text }, null);
            }

            gameObject.SetActive(false);
        }
    }
}
