/*
 * Plays a dialogue as a walk over DialogueNodes. StartDialogue resolves the first node and hands
 * it to NavigateToNode, which stops the previous node's coroutines, updates the speaker label,
 * starts the typewriter and raises message and camera events, then sets up the node by type.
 * Progress is gated by flags: the typewriter coroutine marks the text complete, waits
 * AutoContinueDelay, then sets _isWaitingForInput. HandleInput first skips typing and only
 * advances on a later press. Choice nodes advance only through MakeChoice, which the generated
 * buttons call. Each event is raised on the instance UnityEvent and then on the static
 * DialogueEventManager. EndDialogue clears state and UI.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using UnityEngine.InputSystem;

namespace DialogueSystem.Core
{
    /// <summary>
    /// Менеджер диалоговой системы - управляет отображением текста, выбором вариантов и навигацией по узлам
    /// </summary>
    public class DialogueManager : MonoBehaviour
    {
        #region Inspector Fields
        [Header("UI References")]
        [Tooltip("TMP текст для имени говорящего")]
        public TextMeshProUGUI SpeakerNameText;

        [Tooltip("TMP текст для сообщения")]
        public TextMeshProUGUI MessageText;

        [Tooltip("Панель с вариантами ответов")]
        public GameObject ChoicesPanel;

        [Tooltip("Префаб кнопки выбора")]
        public GameObject ChoiceButtonPrefab;

        [Tooltip("Родитель для кнопок выбора")]
        public Transform ChoiceButtonsParent;

        [Header("Dialogue Events")]
        public UnityEvent OnDialogueStart = new UnityEvent();
        public UnityEvent OnDialogueEnd = new UnityEvent();
        public UnityEvent<DialogueNode> OnMessageStart = new UnityEvent<DialogueNode>();
        public UnityEvent<DialogueNode> OnMessageEnd = new UnityEvent<DialogueNode>();
        public UnityEvent<DialogueChoice[]> OnChoicesShow = new UnityEvent<DialogueChoice[]>();
        public UnityEvent<DialogueChoice> OnChoiceMade = new UnityEvent<DialogueChoice>();

        [Header("Audio")]
        [Tooltip("Звук печати по умолчанию")]
        public AudioClip DefaultTypewriterSound;

        [Tooltip("AudioSource для звуков печати")]
        public AudioSource TypewriterAudioSource;

        [Header("Settings")]
        [Tooltip("Задержка перед авто-продолжением после завершения печати")]
        [Range(0f, 3f)]
        public float AutoContinueDelay = 0.5f;

        [Tooltip("Можно ли пропускать анимацию печати кликом")]
        public bool AllowSkipTypewriter = true;

        [Tooltip("Обрабатывать ли ввод в этом компоненте (отключи если используешь New Input System)")]
        public bool HandleInputInManager = false;

        [Tooltip("Кнопка для продолжения диалога (New Input System)")]
        public string ContinueButton = "Fire1";
        #endregion

        #region Properties
        public DialogueData CurrentDialogue => _currentDialogue;
        public DialogueNode CurrentNode => _currentNode;
        public bool IsDialogueRunning => _isDialogueRunning;
        public bool IsTypewriterComplete => _isTypewriterComplete;
        #endregion

        #region Private Fields
        protected DialogueData _currentDialogue;
        protected DialogueNode _currentNode;
        protected Coroutine _typewriterCoroutine;
        private Coroutine _autoAdvanceCoroutine;
        /// <summary>
        /// Set once every character is shown. HandleInput continues only when this flag and
        /// _isWaitingForInput are both true.
        /// </summary>
        protected bool _isTypewriterComplete = false;
        protected bool _isDialogueRunning = false;
        protected string _fullMessageText;
        protected bool _isWaitingForInput = false;
        /// <summary>
        /// Set during the 0.1-second window after a skip, so a repeated skip call in that window
        /// returns early.
        /// </summary>
        protected bool _isSkippingTypewriter = false;
        #endregion

        #region Dialogue Control
        /// <summary>
        /// Начать диалог с указанного DialogueData
        /// </summary>
        public virtual void StartDialogue(DialogueData dialogue)
        {
            // КРИТИЧНО: Проверка, что объект не уничтожен перед обращением к Unity API
            if (this == null)
            {
                // Unity's overloaded null check catches a destroyed manager whose C# reference is
                // still held by a caller.
                return;
            }
            
            if (dialogue == null)
            {
                Debug.LogError("[DialogueManager] DialogueData is null!");
                return;
            }

            _currentDialogue = dialogue;
            _isDialogueRunning = true;
            _isWaitingForInput = false;
            _isSkippingTypewriter = false;

            // If no start node is found, the running flag is already set, so EndDialogue is called
            // to reset it. That raises OnDialogueEnd without a preceding OnDialogueStart.
            DialogueNode startNode = dialogue.GetStartNode();
            if (startNode == null)
            {
                Debug.LogError("[DialogueManager] Start node not found!");
                EndDialogue();
                return;
            }

            // Вызываем событие начала диалога
            OnDialogueStart?.Invoke();
            // Start events fire before NavigateToNode, so start listeners run before the first
            // OnMessageStart.
            DialogueSystem.Core.DialogueEventManager.InvokeDialogueStart(dialogue);

            NavigateToNode(startNode);
        }

        /// <summary>
        /// Начать диалог с указанного узла
        /// </summary>
        public virtual void StartDialogue(DialogueData dialogue, string startNodeId)
        {
            if (dialogue == null)
            {
                Debug.LogError("[DialogueManager] DialogueData is null!");
                return;
            }

            _currentDialogue = dialogue;
            _isDialogueRunning = true;
            _isWaitingForInput = false;
            _isSkippingTypewriter = false;

            // Same flow as the overload above, but the first node is looked up by id instead of
            // GetStartNode.
            DialogueNode startNode = dialogue.GetNode(startNodeId);
            if (startNode == null)
            {
                Debug.LogError($"[DialogueManager] Start node '{startNodeId}' not found!");
                EndDialogue();
                return;
            }

            OnDialogueStart?.Invoke();
            DialogueSystem.Core.DialogueEventManager.InvokeDialogueStart(dialogue);

            NavigateToNode(startNode);
        }

        /// <summary>
        /// Обработать нажатие кнопки для продолжения диалога
        /// </summary>
        public virtual void HandleInput()
        {
            if (!_isDialogueRunning)
                return;

            // Если сейчас показываем варианты ответов, ввод не обрабатывается здесь
            if (_currentNode?.NodeType == DialogueNodeType.Choice)
                return;

            // Если печать ещё не завершена — пропускаем её или ничего не делаем
            if (!_isTypewriterComplete)
            {
                // Example: a click mid-typing shows the full text, and after 0.1 seconds a second
                // click calls ContinueDialogue. With skipping disabled, clicks during typing are
                // ignored.
                if (AllowSkipTypewriter)
                {
                    SkipTypewriter();
                }
                return;
            }

            // Если печать завершена и мы ждем ввода — продолжаем
            if (_isWaitingForInput)
            {
                ContinueDialogue();
            }
        }

        /// <summary>
        /// Пропустить печать текста
        /// </summary>
        public void SkipTypewriter()
        {
            // Once typing has completed, including during the AutoContinueDelay wait, a skip does
            // nothing. OnMessageEnd therefore comes from either this method or the coroutine, not
            // both.
            if (_isTypewriterComplete)
                return;

            if (_isSkippingTypewriter)
                return;

            _isSkippingTypewriter = true;

            // Останавливаем текущую корутину печати
            if (_typewriterCoroutine != null)
            {
                // Stopping the coroutine keeps it from appending more characters after the full
                // text is placed, and from raising OnMessageEnd a second time.
                StopCoroutine(_typewriterCoroutine);
                _typewriterCoroutine = null;
            }

            // Сразу отображаем весь текст
            if (MessageText != null && _currentNode != null)
            {
                // _fullMessageText was stored by StartTypewriterEffect for this purpose.
                MessageText.text = _fullMessageText;
            }

            // Marking completion here makes a further HandleInput during the delay return without
            // skipping again or continuing.
            _isTypewriterComplete = true;

            // Небольшая задержка перед ожиданием ввода
            StartCoroutine(SkipDelayCoroutine());

            // On a skip, OnMessageEnd is raised at once rather than after AutoContinueDelay.
            OnMessageEnd?.Invoke(_currentNode);
            DialogueSystem.Core.DialogueEventManager.InvokeMessageEnd(_currentNode);
        }

        protected virtual System.Collections.IEnumerator SkipDelayCoroutine()
        {
            // Input during these 0.1 seconds is ignored by HandleInput because _isWaitingForInput
            // is still false.
            yield return new WaitForSeconds(0.1f);
            _isWaitingForInput = true;
            _isSkippingTypewriter = false;
        }

        /// <summary>
        /// Продолжить диалог (перейти к следующему узлу)
        /// </summary>
        public virtual void ContinueDialogue()
        {
            // An empty NextNodeId, or one that GetNode cannot resolve, falls through to
            // EndDialogue.
            if (_currentNode == null)
                return;

            // Проверяем, есть ли следующий узел
            if (!string.IsNullOrEmpty(_currentNode.NextNodeId))
            {
                DialogueNode nextNode = _currentDialogue.GetNode(_currentNode.NextNodeId);
                if (nextNode != null)
                {
                    NavigateToNode(nextNode);
                    return;
                }
            }

            // Если следующего узла нет, завершаем диалог
            EndDialogue();
        }

        /// <summary>
        /// Выбрать ответ по индексу (для узлов типа Choice)
        /// </summary>
        public virtual void MakeChoice(int choiceIndex)
        {
            // Also returns when no node is current, since the null-conditional gives null, which
            // differs from Choice.
            if (_currentNode?.NodeType != DialogueNodeType.Choice)
                return;

            // Out-of-range indexes are ignored, and the choice panel stays open.
            if (choiceIndex < 0 || choiceIndex >= _currentNode.Choices.Length)
                return;

            DialogueChoice selectedChoice = _currentNode.Choices[choiceIndex];
            
            // Вызываем событие
            OnChoiceMade?.Invoke(selectedChoice);
            // Choice events fire before the panel hides and before the next node's OnMessageStart.
            DialogueSystem.Core.DialogueEventManager.InvokeChoiceMade(selectedChoice);

            // Скрываем варианты
            HideChoices();

            // Переходим к следующему узлу
            if (!string.IsNullOrEmpty(selectedChoice.NextNodeId))
            {
                // An empty or unresolved NextNodeId on the choice ends the dialogue.
                DialogueNode nextNode = _currentDialogue.GetNode(selectedChoice.NextNodeId);
                if (nextNode != null)
                {
                    NavigateToNode(nextNode);
                    return;
                }
            }

            // Если следующего узла нет, завершаем диалог
            EndDialogue();
        }

        /// <summary>
        /// Завершить текущий диалог
        /// </summary>
        public virtual void EndDialogue()
        {
            // КРИТИЧНО: Проверка, что объект не уничтожен перед обращением к Unity API
            if (this == null)
            {
                return;
            }
            
            _isDialogueRunning = false;
            // The dialogue is kept in a local so InvokeDialogueEnd still receives it after the
            // field is cleared.
            DialogueData dialogue = _currentDialogue;
            _currentDialogue = null;
            _currentNode = null;
            _isSkippingTypewriter = false;

            // Останавливаем печать
            if (_typewriterCoroutine != null)
            {
                // Stopping the coroutine keeps it from writing into the cleared text or raising
                // OnMessageEnd after the end.
                StopCoroutine(_typewriterCoroutine);
                _typewriterCoroutine = null;
            }

            // Скрываем варианты выбора
            HideChoices();

            // Очищаем текст
            ClearUI();

            // Вызываем события
            OnDialogueEnd?.Invoke();
            // Raised after the UI is cleared, so end listeners see an empty dialogue box.
            DialogueSystem.Core.DialogueEventManager.InvokeDialogueEnd(dialogue);
        }
        #endregion

        #region Node Navigation
        private void NavigateToNode(DialogueNode node)
        {
            // Останавливаем печать и авто-переход прошлого узла
            if (_typewriterCoroutine != null)
            {
                // Stops the old node's typing and auto-advance so they cannot write into, or
                // advance past, the new node.
                StopCoroutine(_typewriterCoroutine);
            }

            if (_autoAdvanceCoroutine != null)
            {
                StopCoroutine(_autoAdvanceCoroutine);
            }

            // Проверяем на смену говорящего
            if (_currentNode == null || _currentNode.SpeakerName != node.SpeakerName)
            {
                if (!string.IsNullOrEmpty(node.SpeakerName))
                {
                    DialogueSystem.Core.DialogueEventManager.InvokeSpeakerChange(node.SpeakerName);
                }
            }

            // Must be set before the typewriter and events run, because the coroutine and
            // OnMessageEnd read _currentNode.
            _currentNode = node;
            _isTypewriterComplete = false;
            _isWaitingForInput = false;
            _isSkippingTypewriter = false;

            // Обновляем UI
            if (SpeakerNameText != null)
            {
                SpeakerNameText.text = node.SpeakerName;
                // The name object is hidden for narrator-style nodes with no speaker.
                SpeakerNameText.gameObject.SetActive(!string.IsNullOrEmpty(node.SpeakerName));
            }

            // Запускаем печать текста
            StartTypewriterEffect(node);

            // Вызываем события
            OnMessageStart?.Invoke(node);
            // Raised after typing has started, so listeners run while the text box is still empty.
            DialogueSystem.Core.DialogueEventManager.InvokeMessageStart(node);

            // Камера
            if (node.CameraLookAtTarget != null || node.UseCameraCoordinates)
            {
                // Fires when a target Transform is set or the coordinates flag is on; the receiver
                // gets all three values.
                DialogueSystem.Core.DialogueEventManager.InvokeCameraTargetChange(
                    node.CameraLookAtTarget,
                    node.CameraLookAtCoordinates,
                    node.UseCameraCoordinates);
            }

            // Обрабатываем тип узла
            switch (node.NodeType)
            {
                case DialogueNodeType.Message:
                    SetupMessageNode(node);
                    break;
                case DialogueNodeType.Choice:
                    SetupChoiceNode(node);
                    break;
                case DialogueNodeType.End:
                    // End nodes need no setup: they type their text and wait for input like a
                    // message, then ContinueDialogue ends the dialogue unless NextNodeId leads on.
                    SetupEndNode(node);
                    break;
            }
        }

        private void SetupMessageNode(DialogueNode node)
        {
            // Если есть авто-переход, ждём указанное время и затем вызываем ContinueDialogue()
            if (node.AutoAdvanceTime > 0)
            {
                // This timer runs alongside the typewriter and calls ContinueDialogue after the
                // delay whether or not typing has finished. Example: time 2 with 200 letters at 50
                // per second moves on at 2 s, while typing would need 4 s.
                _autoAdvanceCoroutine = StartCoroutine(AutoAdvanceCoroutine(node.AutoAdvanceTime));
            }
            // Иначе ждём ввода пользователя (обрабатывается в ContinueDialogue после печати)
        }

        private void SetupChoiceNode(DialogueNode node)
        {
            // Typing still runs for choice nodes; the buttons appear at once, next to the text
            // being typed.
            ShowChoices(node.Choices);
        }

        private void SetupEndNode(DialogueNode node)
        {
        }
        #endregion

        #region Typewriter Effect
        protected virtual void StartTypewriterEffect(DialogueNode node)
        {
            if (MessageText == null)
            {
                Debug.LogError("[DialogueManager] MessageText is not assigned!");
                return;
            }

            // Stored so SkipTypewriter can show the whole message at once.
            _fullMessageText = node.MessageText;
            MessageText.text = "";

            // Получаем звук печати
            AudioClip sound = node.TypewriterSound != null ? node.TypewriterSound : DefaultTypewriterSound;

            // The handle is kept so a skip, navigation or EndDialogue can stop this run.
            _typewriterCoroutine = StartCoroutine(TypewriterCoroutine(_fullMessageText, node.TypewriterSpeed, sound));
        }

        protected virtual System.Collections.IEnumerator TypewriterCoroutine(string text, float lettersPerSecond, AudioClip sound)
        {
            // Example: 50 letters per second gives a 0.02 s step and a 0.05 s sound interval. The
            // timer reaches 0.06 on the third letter, so a sound plays every third letter. At 10
            // per second the step is 0.1 s and every letter plays.
            float delay = 1f / lettersPerSecond;
            float soundInterval = Mathf.Max(0.05f, delay);
            float soundTimer = 0f;

            for (int i = 0; i < text.Length; i++)
            {
                // Appends one character per step, so the text grows by exactly text.Length steps.
                MessageText.text += text[i];

                soundTimer += delay;

                if (soundTimer >= soundInterval && TypewriterAudioSource != null && sound != null)
                {
                    TypewriterAudioSource.PlayOneShot(sound);
                    soundTimer = 0f;
                }

                yield return new WaitForSeconds(delay);
            }

            // Set before the wait, so HandleInput during AutoContinueDelay neither skips nor
            // continues.
            _isTypewriterComplete = true;

            // Небольшая задержка перед ожиданием ввода
            yield return new WaitForSeconds(AutoContinueDelay);

            // Cleared only after the wait, so a stop during the wait still targets this coroutine.
            _typewriterCoroutine = null;
            _isWaitingForInput = true;

            OnMessageEnd?.Invoke(_currentNode);
            DialogueSystem.Core.DialogueEventManager.InvokeMessageEnd(_currentNode);
        }
        #endregion

        #region UI Management
        private void ShowChoices(DialogueChoice[] choices)
        {
            if (ChoicesPanel == null || ChoiceButtonsParent == null || ChoiceButtonPrefab == null)
            {
                Debug.LogWarning("[DialogueManager] Choice UI not configured!");
                return;
            }

            // Уничтожаем старые кнопки
            foreach (Transform child in ChoiceButtonsParent)
            {
                // Destroy takes effect at the end of the frame, so old buttons still exist as
                // children while the new ones are created.
                Destroy(child.gameObject);
            }

            // Создаём новые кнопки
            for (int i = 0; i < choices.Length; i++)
            {
                DialogueChoice choice = choices[i];
                GameObject buttonObj = Instantiate(ChoiceButtonPrefab, ChoiceButtonsParent);

                // Настраиваем текст
                var textComponent = buttonObj.GetComponentInChildren<TextMeshProUGUI>(true);
                if (textComponent != null)
                {
                    textComponent.text = choice.Text;
                }

                // Настраиваем кнопку
                int index = i; // Захватываем для closure
                // index is a copy made per loop pass, so each button's listener calls MakeChoice
                // with its own position. A prefab without a Button component shows text but cannot
                // be clicked.
                var button = buttonObj.GetComponent<UnityEngine.UI.Button>();
                if (button != null)
                {
                    button.onClick.AddListener(() => MakeChoice(index));
                }
            }

            // The panel is shown only after all buttons are built, and events report the same
            // array.
            ChoicesPanel.SetActive(true);
            
            OnChoicesShow?.Invoke(choices);
            DialogueSystem.Core.DialogueEventManager.InvokeChoicesShow(choices);
        }

        private void HideChoices()
        {
            if (ChoicesPanel != null)
            {
                // Safe to call when no choices are shown; it only deactivates the panel.
                ChoicesPanel.SetActive(false);
            }
        }

        private void ClearUI()
        {
            // The speaker text is emptied but its object's active state is left as it was.
            if (SpeakerNameText != null)
                SpeakerNameText.text = "";

            if (MessageText != null)
                MessageText.text = "";

            HideChoices();
        }
        #endregion

        #region Coroutines
        private System.Collections.IEnumerator AutoAdvanceCoroutine(float delay)
        {
            yield return new WaitForSeconds(delay);
            // Moves on through the same path as a manual continue, including ending when there is
            // no next node.
            ContinueDialogue();
        }
        #endregion

        #region Unity Lifecycle
        private void Awake()
        {
            if (TypewriterAudioSource == null)
            {
                // Falls back to an AudioSource on this object; without one, typing is silent.
                TypewriterAudioSource = GetComponent<AudioSource>();
            }
        }

        private void Update()
        {
            // Проверка ввода только если включено в настройках
            if (HandleInputInManager && _isDialogueRunning)
            {
                // Either input source sets the same flag, so a click detected by both calls
                // HandleInput only once.
                bool inputPressed = false;
                
                // Старый Input System (fallback)
                if (Input.GetMouseButtonDown(0))
                    inputPressed = true;
                
                // New Input System
                if (Mouse.current != null && Mouse.current.leftButton.wasPressedThisFrame)
                    inputPressed = true;

                if (inputPressed)
                {
                    HandleInput();
                }
            }
        }
        #endregion
    }
}
