using System;

namespace QuestSystem
{
    /// <summary>
    /// Менеджер событий квестов — минимальный
    /// </summary>
    public static class QuestEventManager
    {
        public static event Action<QuestData> OnQuestStarted;
        public static event Action<QuestData> OnQuestCompleted;
        public static event Action<QuestData> OnQuestUpdated;
        public static event Action<QuestData> OnQuestCancelled;

        public static void InvokeQuestStarted(QuestData quest)
        {
            OnQuestStarted?.Invoke(quest);
        }

        public static void InvokeQuestCompleted(QuestData quest)
        {
            OnQuestCompleted?.Invoke(quest);
        }

        public static void InvokeQuestUpdated(QuestData quest)
        {
            OnQuestUpdated?.Invoke(quest);
        }

        public static void InvokeQuestCancelled(QuestData quest)
        {
            OnQuestCancelled?.Invoke(quest);
        }
    }
}
