/*
 * Starts an assigned dialogue on request and blocks restarts while it runs and for a cooldown
 * afterwards. StartDialogue sets the running flag and hooks the manager's end event; OnDialogueEnd
 * unhooks it, clears the flag and starts the cooldown coroutine.
 */
using DialogueSystem.Core;
using UnityEngine;

namespace DialogueSystem.Components
{
    /// <summary>
    /// Компонент для запуска диалога по взаимодействию (например, по клику ЛКМ)
    /// </summary>
    public class DialogueInteraction : MonoBehaviour
    {
        [Header("Dialogue Settings")]
        [Tooltip("Диалог для запуска")]
        public DialogueData Dialogue;

        [Tooltip("Менеджер диалогов (если null, ищем в сцене)")]
        public DialogueManager DialogueManager;

        [Header("Cooldown")]
        [Tooltip("Задержка после завершения диалога перед возможностью начать снова (сек)")]
        public float CooldownAfterDialogue = 2f;

        private bool _isDialogueRunning;
        private bool _isOnCooldown;

        public void StartDialogue()
        {
            if (_isDialogueRunning || _isOnCooldown)
            {
                return;
            }

            if (DialogueManager == null)
            {
                // Looked up on first use and cached; if no manager or dialogue exists, nothing
                // starts and both flags stay false.
                DialogueManager = FindObjectOfType<DialogueManager>();
            }

            if (DialogueManager != null && Dialogue != null)
            {
                _isDialogueRunning = true;
                // The listener is attached before the dialogue starts, so an end raised during
                // StartDialogue itself is still caught.
                DialogueManager.OnDialogueEnd.AddListener(OnDialogueEnd);
                DialogueManager.StartDialogue(Dialogue);
            }
        }

        private void OnDialogueEnd()
        {
            if (this == null)
            {
                return;
            }

            _isDialogueRunning = false;

            if (DialogueManager != null)
            {
                // Removing the listener makes it fire once per start, so repeated interactions do
                // not stack handlers.
                DialogueManager.OnDialogueEnd.RemoveListener(OnDialogueEnd);
            }

            if (CooldownAfterDialogue > 0)
            {
                _isOnCooldown = true;
                StartCoroutine(CooldownCoroutine());
            }
            else
            {
                _isOnCooldown = false;
            }
        }

        private System.Collections.IEnumerator CooldownCoroutine()
        {
            if (this == null)
            {
                yield break;
            }

            // WaitForSeconds uses scaled time, so a time scale of 0 holds the cooldown until time
            // runs again.
            yield return new WaitForSeconds(CooldownAfterDialogue);
            _isOnCooldown = false;
        }
    }
}
