/*
 * Bridges two Input System actions to UnityEvents stored in a shared asset: when either action
 * starts, the matching event fires. The asset subscribes when Unity enables it and unsubscribes
 * when it is disabled, and StartListening and StopListening can also be called directly; the
 * _isListening flag keeps handlers from being added twice.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.InputSystem;

namespace DialogueSystem.Components
{
    /// <summary>
    /// Компонент для связи Input Actions New Input System с диалоговой системой.
    /// Обрабатывает нажатия кнопок для продолжения диалога и пропуска печати.
    /// </summary>
    [CreateAssetMenu(fileName = "DialogueInputReferences", menuName = "Dialogue System/Input References", order = 10)]
    public class DialogueInputReferences : ScriptableObject
    {
        [Header("Input Actions")]
        [Tooltip("Input Action для продолжения диалога")]
        public InputActionReference ContinueAction;

        [Tooltip("Input Action для пропуска печати")]
        public InputActionReference SkipTypewriterAction;

        [Header("Events")]
        [Tooltip("Событие нажатия кнопки продолжения")]
        public UnityEvent OnContinuePressed = new();

        [Tooltip("Событие нажатия кнопки пропуска")]
        public UnityEvent OnSkipPressed = new();

        private bool _isListening;

        /// <summary>
        /// Начинает слушать события ввода
        /// </summary>
        public void StartListening()
        {
            if (_isListening)
            {
                return;
            }

            if (ContinueAction != null && ContinueAction.action != null)
            {
                // Only the started phase is hooked, so each event fires once when a press begins
                // and not again on release.
                ContinueAction.action.started += OnContinueAction;
            }

            if (SkipTypewriterAction != null && SkipTypewriterAction.action != null)
            {
                SkipTypewriterAction.action.started += OnSkipAction;
            }

            // Set even when both references are missing, so actions assigned later are not hooked
            // until StopListening runs first.
            _isListening = true;
        }

        /// <summary>
        /// Останавливает прослушивание событий ввода
        /// </summary>
        public void StopListening()
        {
            if (!_isListening)
            {
                return;
            }

            if (ContinueAction != null && ContinueAction.action != null)
            {
                ContinueAction.action.started -= OnContinueAction;
            }

            if (SkipTypewriterAction != null && SkipTypewriterAction.action != null)
            {
                SkipTypewriterAction.action.started -= OnSkipAction;
            }

            _isListening = false;
        }

        private void OnContinueAction(InputAction.CallbackContext context)
        {
            OnContinuePressed?.Invoke();
        }

        private void OnSkipAction(InputAction.CallbackContext context)
        {
            OnSkipPressed?.Invoke();
        }

        /// <summary>
        /// For a ScriptableObject these run when the asset is loaded or enabled and when it is
        /// unloaded, so listening follows the asset's lifetime.
        /// </summary>
        private void OnEnable()
        {
            StartListening();
        }

        private void OnDisable()
        {
            StopListening();
        }
    }
}
