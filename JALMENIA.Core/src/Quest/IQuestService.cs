/*
 * Starts and completes quests by string id, reporting status changes through one event.
 */
using System;

namespace JALMENIA.Core.Quest {
    public interface IQuestService {
        void StartQuest(string questId);
        void CompleteQuest(string questId);
        QuestStatus GetStatus(string questId);
        event Action<string, QuestStatus> OnQuestStatusChanged;
    }
}
