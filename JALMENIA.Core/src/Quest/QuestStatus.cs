/*
 * Three quest states, ordered from not started through active to complete.
 */
namespace JALMENIA.Core.Quest {
    public enum QuestStatus {
        NotStarted,
        Active,
        Complete,
    }
}
