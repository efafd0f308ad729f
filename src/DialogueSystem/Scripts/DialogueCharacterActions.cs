/*
 * Runs one configured reaction on a character each time a dialogue message starts: a head look-at
 * target, an animator trigger or bool, and a UnityEvent. OnEnable subscribes to the assigned
 * DialogueManager's OnMessageStart, or to the static DialogueEventManager.OnMessageStart when no
 * manager is assigned, and OnDisable removes the listener from the same source. Awake fills in
 * missing head and animator references from the hierarchy before any message can arrive. For each
 * message, HandleMessageStart applies the optional character-name filter, then runs the first
 * action in array order whose NodeId or SpeakerName matches. The public methods run an action
 * directly without a dialogue event.
 */
using UnityEngine;
using DialogueSystem.Core;

namespace DialogueSystem.Actions
{
    /// <summary>
    /// Тип действия при сообщении персонажа
    /// </summary>
    [System.Serializable]
    public class DialogueMessageAction
    {
        /// <summary>
        /// A non-empty NodeId takes priority: the action's SpeakerName is then not checked at all.
        /// An action with both fields empty is never picked by HandleMessageStart.
        /// </summary>
        [Tooltip("ID узла, для которого сработает действие (оставь пустым для всех узлов говорящего)")]
        public string NodeId;

        [Tooltip("Имя говорящего, для которого сработает действие")]
        public string SpeakerName;

        [Header("Head Rotation")]
        [Tooltip("Точка, куда поворачивать голову")]
        public Transform LookAtTarget;

        [Header("Animation")]
        [Tooltip("Триггер анимации для воспроизведения")]
        public string AnimationTrigger;

        [Tooltip("Параметр Bool для установки")]
        public string BoolParameter;

        [Tooltip("Значение Bool параметра")]
        public bool BoolValue;

        [Header("Custom Events")]
        [Tooltip("Дополнительное событие для выполнения")]
        public UnityEngine.Events.UnityEvent OnExecute;

        /// <summary>
        /// Copied onto CharacterHead.RotationSpeed only when this action has a LookAtTarget and a
        /// head component exists.
        /// </summary>
        [Tooltip("Скорость поворота головы (0 = мгновенно)")]
        [Range(0f, 20f)]
        public float RotationSpeed = 10f;
    }

    /// <summary>
    /// Компонент для управления действиями персонажа при диалогах
    /// </summary>
    public class DialogueCharacterActions : MonoBehaviour
    {
        [Header("References")]
        [Tooltip("Менеджер диалогов (если null, слушаем глобальные события)")]
        public DialogueManager DialogueManager;

        [Tooltip("Компонент поворота головы (ищется автоматически если не назначен)")]
        public DialogueSystem.Components.DialogueCharacterHead CharacterHead;

        [Tooltip("Аниматор персонажа")]
        public Animator Animator;

        [Header("Actions")]
        [Tooltip("Список действий для выполнения")]
        public DialogueMessageAction[] Actions;

        [Header("Settings")]
        [Tooltip("Выполнять действия только для этого персонажа (по имени)")]
        public bool FilterByCharacterName = false;

        [Tooltip("Имя персонажа для фильтрации")]
        public string CharacterName;

        private void Awake()
        {
            // Автоматически найдём компоненты если они не назначены
            if (CharacterHead == null)
            {
                // Searches this object first, then its children.
                CharacterHead = GetComponentInChildren<DialogueSystem.Components.DialogueCharacterHead>();
            }

            if (Animator == null)
            {
                // The animator on this object is preferred; children are searched only if there is
                // none here.
                Animator = GetComponent<Animator>();
                if (Animator == null)
                {
                    Animator = GetComponentInChildren<Animator>();
                }
            }

            Debug.Log($"[DialogueCharacterActions] Awake: CharacterHead={CharacterHead != null}, Animator={Animator != null}");
        }

        private void OnEnable()
        {
            // Подписываемся на события диалога
            if (DialogueManager != null)
            {
                // OnDisable reads this field again to choose which source to unsubscribe from, so
                // it must still refer to the same manager then.
                DialogueManager.OnMessageStart.AddListener(HandleMessageStart);
            }
            else
            {
                DialogueEventManager.OnMessageStart += HandleMessageStart;
            }
        }

        private void OnDisable()
        {
            // КРИТИЧНО: Проверка, что объект не уничтожен перед обращением к MonoBehaviour
            if (this == null)
            {
                return;
            }

            if (DialogueManager != null)
            {
                DialogueManager.OnMessageStart.RemoveListener(HandleMessageStart);
            }
            else
            {
                DialogueEventManager.OnMessageStart -= HandleMessageStart;
            }
        }

        private void HandleMessageStart(DialogueNode node)
        {
            // КРИТИЧНО: Проверка, что объект не уничтожен перед обращением к MonoBehaviour
            if (this == null)
            {
                return;
            }

            Debug.Log($"[DialogueCharacterActions] HandleMessageStart: Node={node.NodeId}, Speaker={node.SpeakerName}");
            Debug.Log($"[DialogueCharacterActions] Actions count={Actions?.Length ?? 0}, FilterByCharacterName={FilterByCharacterName}");

            // Проверяем фильтр по имени персонажа
            if (FilterByCharacterName && !string.IsNullOrEmpty(CharacterName))
            {
                // Example: CharacterName "Anna" and a node spoken by "Boris" returns here before
                // any action is checked.
                if (node.SpeakerName != CharacterName)
                {
                    Debug.Log($"[DialogueCharacterActions] Пропуск: SpeakerName={node.SpeakerName} != {CharacterName}");
                    return; // Сообщение не для этого персонажа
                }
            }

            // With no action list, a message is a no-op.
            if (Actions == null)
            {
                return;
            }

            // Ищем первое подходящее действие
            foreach (var action in Actions)
            {
                Debug.Log($"[DialogueCharacterActions] Проверка действия: NodeId={action.NodeId}, SpeakerName={action.SpeakerName}");
                
                // The first match wins, so order matters. Example: if action 0 has SpeakerName
                // "Anna" and action 1 has NodeId "n1", node "n1" spoken by Anna runs action 0
                // only.
                if (ShouldExecuteAction(action, node))
                {
                    Debug.Log($"[DialogueCharacterActions] Выполняем действие!");
                    ExecuteAction(action);
                    return; // Нашли действие для текущего узла, завершаем
                }
            }
        }

        /// <summary>
        /// Проверить нужно ли выполнить действие для этого узла
        /// </summary>
        private bool ShouldExecuteAction(DialogueMessageAction action, DialogueNode node)
        {
            // Если указанный NodeId совпал
            if (!string.IsNullOrEmpty(action.NodeId))
            {
                // Returns false on a NodeId mismatch even when the action's SpeakerName would
                // match the node.
                return action.NodeId == node.NodeId;
            }

            // Если указано имя говорящего и оно совпало
            if (!string.IsNullOrEmpty(action.SpeakerName))
            {
                return action.SpeakerName == node.SpeakerName;
            }

            // Ни NodeId, ни SpeakerName не указаны - действие не выполняется
            return false;
        }

        /// <summary>
        /// Выполнить действие
        /// </summary>
        private void ExecuteAction(DialogueMessageAction action)
        {
            // КРИТИЧНО: Проверка, что объект не уничтожен перед обращением к MonoBehaviour
            if (this == null)
            {
                return;
            }

            // Поворот головы
            if (action.LookAtTarget != null && CharacterHead != null)
            {
                // The target is set before the speed, and both come from the same action.
                CharacterHead.SetLookAtTarget(action.LookAtTarget);
                CharacterHead.RotationSpeed = action.RotationSpeed;
                Debug.Log($"[DialogueCharacterActions] Установлена цель для взгляда: {action.LookAtTarget.name}");
            }

            // Анимация триггера
            if (!string.IsNullOrEmpty(action.AnimationTrigger) && Animator != null)
            {
                // A trigger and a bool can both fire from one action; each is skipped when its
                // name is empty or there is no animator.
                Animator.SetTrigger(action.AnimationTrigger);
                Debug.Log($"[DialogueCharacterActions] Запущен триггер анимации: {action.AnimationTrigger}");
            }

            // Анимация параметра
            if (!string.IsNullOrEmpty(action.BoolParameter) && Animator != null)
            {
                Animator.SetBool(action.BoolParameter, action.BoolValue);
                Debug.Log($"[DialogueCharacterActions] Установлен Bool параметр: {action.BoolParameter}={action.BoolValue}");
            }

            // Кастомное событие
            action.OnExecute?.Invoke();
        }

        /// <summary>
        /// Вызвать действие по NodeId (для ручного вызова)
        /// </summary>
        public void ExecuteActionByNodeId(string nodeId)
        {
            // Compares with plain string equality and ignores SpeakerName. Only the first match
            // runs, and no match does nothing.
            foreach (var action in Actions)
            {
                if (action.NodeId == nodeId)
                {
                    ExecuteAction(action);
                    return;
                }
            }
        }

        /// <summary>
        /// Вызвать действие по имени говорящего
        /// </summary>
        public void ExecuteActionBySpeaker(string speakerName)
        {
            // Ignores NodeId, so an action meant for one node also matches here if its SpeakerName
            // equals the argument.
            foreach (var action in Actions)
            {
                if (action.SpeakerName == speakerName)
                {
                    ExecuteAction(action);
                    return;
                }
            }
        }
    }
}
