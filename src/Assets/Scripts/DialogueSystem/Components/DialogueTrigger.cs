/*
 * Starts a conversation through a DialogueManager when the player presses the interaction key
 * while in range. Start fills in the manager and player references from the scene if they are left
 * empty. Each frame, Update works out whether the player is in range: it measures distance, or
 * with RequireTriggerEnter it leaves that to OnTriggerEnter and OnTriggerExit. After one start,
 * the _dialogueStarted flag blocks further starts until ResetTrigger clears it.
 */
using UnityEngine;
using DialogueSystem.Core;

namespace DialogueSystem.Components
{
    /// <summary>
    /// Триггер для запуска диалога (например, при входе в триггер или взаимодействии)
    /// </summary>
    public class DialogueTrigger : MonoBehaviour
    {
        [Header("Dialogue Settings")]
        [Tooltip("Диалог для запуска")]
        public DialogueData Dialogue;
        
        [Tooltip("ID начального узла (оставьте пустым для начала с первого узла)")]
        public string StartNodeId;
        
        [Tooltip("Клавиша для взаимодействия")]
        public KeyCode InteractionKey = KeyCode.E;
        
        [Tooltip("Требовать ли нахождения игрока в триггере")]
        public bool RequireTriggerEnter;
        
        [Tooltip("Текст подсказки для взаимодействия")]
        public string InteractionPrompt = "Press {key} to talk";
        
        [Tooltip("Показывать ли подсказку")]
        public bool ShowPrompt = true;
        
        [Tooltip("Максимальное расстояние для взаимодействия")]
        public float MaxInteractionDistance = 3f;
        
        [Header("References")]
        [Tooltip("Менеджер диалогов (если null, ищем в сцене)")]
        public DialogueManager DialogueManager;
        
        [Tooltip("Игрок (для проверки расстояния)")]
        public Transform Player;
        
        /// <summary>
        /// Written by Update in distance mode or by the trigger callbacks in RequireTriggerEnter
        /// mode, and stays false until one of them sets it.
        /// </summary>
        private bool _playerInRange;
        /// <summary>
        /// Only ResetTrigger clears this, so after one start the key does nothing until something
        /// outside calls it.
        /// </summary>
        private bool _dialogueStarted;
        
        private void Start()
        {
            // Находим DialogueManager в сцене, если не указан
            if (DialogueManager == null)
            {
                // Runs once in Start; if the scene has no manager the field stays null, and both
                // Update and StartDialogue then return early.
                DialogueManager = FindObjectOfType<DialogueManager>();
            }
            
            // Находим игрока, если не указан
            if (Player == null)
            {
                // If no object carries the "Player" tag, Player stays null and Update treats the
                // player as always in range.
                var playerObj = GameObject.FindGameObjectWithTag("Player");
                if (playerObj != null)
                {
                    Player = playerObj.transform;
                }
            }
        }
        
        private void Update()
        {
            if (this == null)
            {
                return;
            }
            
            if (Dialogue == null || DialogueManager == null)
            {
                return;
            }
            
            // Проверяем расстояние до игрока, если Player есть (при RequireTriggerEnter состояние задают OnTriggerEnter/Exit)
            if (Player != null && !RequireTriggerEnter)
            {
                float distance = Vector3.Distance(transform.position, Player.position);
                // With MaxInteractionDistance 3, a player 2.5 units away is in range and one 3.1
                // units away is not; exactly 3 still counts.
                _playerInRange = distance <= MaxInteractionDistance;
            }
            else if (Player == null)
            {
                // This also runs when RequireTriggerEnter is set, because the trigger callbacks
                // ignore collisions without a Player, so the key then works from anywhere.
                _playerInRange = true; // Если Player не указан, триггер всегда активен
            }
            
            // Обработка взаимодействия
            if (_playerInRange && !_dialogueStarted && Input.GetKeyDown(InteractionKey))
            {
                // GetKeyDown is true only on the frame the key goes down, so holding the key does
                // not fire again.
                StartDialogue();
            }
        }
        
        /// <summary>
        /// Запустить диалог
        /// </summary>
        public void StartDialogue()
        {
            if (this == null)
            {
                return;
            }
            
            if (Dialogue == null || DialogueManager == null)
            {
                return;
            }
            
            // Callers of this public method skip Update's range and key checks; setting the flag
            // here still stops Update from starting the dialogue a second time.
            _dialogueStarted = true;
            
            // A null or empty id uses the manager's overload that takes no start node.
            if (string.IsNullOrEmpty(StartNodeId))
            {
                DialogueManager.StartDialogue(Dialogue);
            }
            else
            {
                DialogueManager.StartDialogue(Dialogue, StartNodeId);
            }
        }
        
        /// <summary>
        /// Сбросить триггер (для повторного использования)
        /// </summary>
        public void ResetTrigger()
        {
            _dialogueStarted = false;
        }
        
        private void OnTriggerEnter(Collider other)
        {
            if (RequireTriggerEnter && Player != null)
            {
                // Either the assigned transform or any collider tagged "Player" counts as the
                // player.
                if (other.transform == Player || other.CompareTag("Player"))
                {
                    _playerInRange = true;
                }
            }
        }
        
        
        private void OnTriggerExit(Collider other)
        {
            if (RequireTriggerEnter && Player != null)
            {
                if (other.transform == Player || other.CompareTag("Player"))
                {
                    // Leaving the collider ends the range at once, since distance is not measured
                    // in this mode.
                    _playerInRange = false;
                }
            }
        }
        
        /// <summary>
        /// Показать Gizmos для визуализации триггера
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            // Область взаимодействия
            Gizmos.color = new Color(1f, 1f, 0f, 0.3f);
            // The sphere shows the distance range, which has no effect while RequireTriggerEnter
            // is on and Player is set.
            Gizmos.DrawWireSphere(transform.position, MaxInteractionDistance);
            
            // Линия к DialogueManager
            if (DialogueManager != null)
            {
                Gizmos.color = Color.green;
                Gizmos.DrawLine(transform.position, DialogueManager.transform.position);
            }
        }
    }
}
