using UnityEngine;
using System.Collections.Generic;

namespace QuestSystem
{
    /// <summary>
    /// Менеджер квестов — синглтон, управляющий активными квестами
    /// </summary>
    public class QuestManager : MonoBehaviour
    {
        public static QuestManager Instance { get; private set; }

        [SerializeField] private Transform _playerTransform;
        [SerializeField] private QuestUI _questUI;
        
        private QuestData _currentQuest;
        private bool _isQuestActive;
        private HashSet<string> _completedQuestIds = new HashSet<string>();

        public QuestData CurrentQuest => _currentQuest;
        public bool IsQuestActive => _isQuestActive;
        public IReadOnlyCollection<string> CompletedQuestIds => _completedQuestIds;

        public event System.Action<QuestData> OnQuestStarted;
        public event System.Action<QuestData> OnQuestCompleted;
        public event System.Action<QuestData> OnQuestUpdated;
        public event System.Action<QuestData> OnQuestCancelled;

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            
            Instance = this;
        }

        private void Start()
        {
            if (_playerTransform == null)
            {
                GameObject player = GameObject.FindGameObjectWithTag("Player");
                if (player != null)
                {
                    _playerTransform = player.transform;
                }
            }
        }

        private void Update()
        {
            if (_isQuestActive && _currentQuest.AutoCompleteOnReach)
            {
                CompleteQuestByInteraction();
            }
        }

        /// <summary>
        /// Начать новый квест
        /// </summary>
        public void StartQuest(QuestData quest)
        {
            if (quest == null)
            {
                Debug.LogWarning("QuestManager: Попытка начать null квест");
                return;
            }

            _currentQuest = quest;
            _isQuestActive = true;
            
            OnQuestStarted?.Invoke(quest);
            OnQuestUpdated?.Invoke(quest);
            QuestEventManager.InvokeQuestStarted(quest);
            
            if (_questUI != null)
            {
                _questUI.ShowQuestWithAnimation(quest);
            }
        }

        /// <summary>
        /// Завершить текущий квест
        /// </summary>
        public void CompleteQuest()
        {
            if (_currentQuest == null || !_isQuestActive)
            {
                return;
            }

            _completedQuestIds.Add(_currentQuest.QuestId);
            _isQuestActive = false;
            
            OnQuestCompleted?.Invoke(_currentQuest);
            QuestEventManager.InvokeQuestCompleted(_currentQuest);
            
            if (_questUI != null)
            {
                _questUI.HideQuestWithCompletion();
            }
        }

        /// <summary>
        /// Завершить квест по ID
        /// </summary>
        public bool CompleteQuestById(string questId)
        {
            if (_currentQuest != null && _isQuestActive && _currentQuest.QuestId == questId)
            {
                CompleteQuest();
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Завершить квест по взаимодействию (нажатие E рядом с целью)
        /// </summary>
        public bool CompleteQuestByInteraction()
        {
            if (_currentQuest == null || !_isQuestActive)
            {
                return false;
            }

            if (_playerTransform == null)
            {
                return false;
            }

            if (_currentQuest.IsAtTarget(_playerTransform.position))
            {
                CompleteQuest();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Принудительно отменить квест
        /// </summary>
        public void CancelQuest()
        {
            if (_currentQuest == null || !_isQuestActive)
            {
                return;
            }

            OnQuestCancelled?.Invoke(_currentQuest);
            QuestEventManager.InvokeQuestCancelled(_currentQuest);
            
            _currentQuest = null;
            _isQuestActive = false;
            
            if (_questUI != null)
            {
                _questUI.HideQuest();
            }
        }

        /// <summary>
        /// Проверить, был ли квест уже выполнен
        /// </summary>
        public bool IsQuestCompleted(string questId)
        {
            return _completedQuestIds.Contains(questId);
        }

        /// <summary>
        /// Проверить, является ли указанный квест активным
        /// </summary>
        public bool IsQuestActiveById(string questId)
        {
            return _isQuestActive && _currentQuest != null && _currentQuest.QuestId == questId;
        }

        /// <summary>
        /// Установить transform игрока (если был не найден автоматически)
        /// </summary>
        public void SetPlayerTransform(Transform player)
        {
            _playerTransform = player;
        }

        /// <summary>
        /// Установить ссылку на UI (вызывается автоматически из QuestUI.Start())
        /// </summary>
        public void SetQuestUI(QuestUI ui)
        {
            _questUI = ui;
        }
    }
}
