using System;
using System.Collections.Generic;
using JALMENIA.Core.Quest;

namespace JALMENIA.Services.Quest {
    /// <summary>
    /// Quest status by id: NotStarted until started, then Active, then Complete. Calls that change
    /// nothing raise nothing, so completing twice is harmless.
    /// </summary>
    public sealed class QuestService : IQuestService {
        private readonly Dictionary<string, QuestStatus> _status = new Dictionary<string, QuestStatus>();

        public event Action<string, QuestStatus> OnQuestStatusChanged;

        public QuestStatus GetStatus(string questId) =>
            _status.TryGetValue(questId, out var s) ? s : QuestStatus.NotStarted;

        public void StartQuest(string questId) {
            if (GetStatus(questId) == QuestStatus.NotStarted) Set(questId, QuestStatus.Active);
        }

        public void CompleteQuest(string questId) {
            if (GetStatus(questId) != QuestStatus.Complete) Set(questId, QuestStatus.Complete);
        }

        private void Set(string questId, QuestStatus status) {
            _status[questId] = status;
            OnQuestStatusChanged?.Invoke(questId, status);
        }
    }
}
