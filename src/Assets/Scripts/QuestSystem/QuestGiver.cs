using UnityEngine;

namespace QuestSystem
{
    /// <summary>
    /// Компонент, который выдаёт квест игроку
    /// </summary>
    public class QuestGiver : MonoBehaviour
    {
        [Header("Quest Settings")]
        [SerializeField] private QuestData _quest;
        [SerializeField] private bool _giveOnStart;
        [SerializeField] private bool _giveOnInteraction;
        [SerializeField] private bool _canRepeatQuest;
        
        [Header("Interaction")]
        [SerializeField] private string _interactionPrompt = "Нажми E для получения задания";
        
        private bool _hasGivenQuest;

        private void Start()
        {
            if (_giveOnStart)
            {
                GiveQuest();
            }
        }

        /// <summary>
        /// Выдать квест игроку
        /// </summary>
        public void GiveQuest()
        {
            if (_quest == null)
            {
                Debug.LogWarning("QuestGiver: Квест не назначен!", this);
                return;
            }

            if (!_canRepeatQuest && _hasGivenQuest)
            {
                return;
            }

            QuestManager.Instance?.StartQuest(_quest);
            _hasGivenQuest = true;
        }

        /// <summary>
        /// Принудительно завершить текущий квест
        /// </summary>
        public void CompleteCurrentQuest()
        {
            QuestManager.Instance?.CompleteQuest();
        }

        /// <summary>
        /// Вызвать при взаимодействии с NPC
        /// </summary>
        public void OnInteract()
        {
            if (_giveOnInteraction)
            {
                GiveQuest();
            }
        }

        /// <summary>
        /// Проверить, можно ли выдать квест
        /// </summary>
        public bool CanGiveQuest()
        {
            if (_quest == null)
            {
                return false;
            }
            
            if (_canRepeatQuest)
            {
                return true;
            }
            
            return !_hasGivenQuest;
        }

        /// <summary>
        /// Получить текст для взаимодействия
        /// </summary>
        public string GetInteractionPrompt()
        {
            if (_hasGivenQuest && !_canRepeatQuest)
            {
                return "";
            }
            
            return _interactionPrompt;
        }

        /// <summary>
        /// Получить квест
        /// </summary>
        public QuestData GetQuest()
        {
            return _quest;
        }

        /// <summary>
        /// Сбросить состояние выдачи квеста
        /// </summary>
        public void ResetQuest()
        {
            _hasGivenQuest = false;
        }
    }
}
