using JALMENIA.Core.Quest;
using UnityEngine;

namespace JALMENIA.Presentation.Level
{
    /// <summary>
    /// A door that stands closed until its quest is complete, then opens (the door object is
    /// switched off) and stays open.
    /// </summary>
    public sealed class QuestDoor : MonoBehaviour
    {
        [SerializeField] private string questId;

        private IQuestService _quests;

        public void Init(IQuestService quests)
        {
            _quests = quests;
            _quests.OnQuestStatusChanged += OnQuestStatusChanged;
            // A quest already completed before the scene started opens the door at once.
            if (_quests.GetStatus(questId) == QuestStatus.Complete) Open();
        }

        private void OnDestroy()
        {
            if (_quests != null) _quests.OnQuestStatusChanged -= OnQuestStatusChanged;
        }

        private void OnQuestStatusChanged(string id, QuestStatus status)
        {
            if (id == questId && status == QuestStatus.Complete) Open();
        }

        private void Open()
        {
            _quests.OnQuestStatusChanged -= OnQuestStatusChanged;
            gameObject.SetActive(false);
        }
    }
}
