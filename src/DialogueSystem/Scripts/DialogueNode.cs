/*
 * Holds the serialized data for one dialogue step: its type, speaker, text, links to other nodes
 * by id, choices, timing, typing sound, display condition and camera direction. DialogueManager
 * reads these fields to type the text, pick the next node and raise camera events. A node built
 * with the parameterless constructor gets a fresh GUID as its NodeId, while the four-argument
 * constructor uses the id it is given. CheckCondition hands the Condition string to a
 * caller-supplied checker.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace DialogueSystem.Core
{
    /// <summary>
    /// Узел диалога - представляет одного персонажа или сообщение в диалоге
    /// </summary>
    [System.Serializable]
    public class DialogueNode
    {
        [Tooltip("Тип узла")]
        public DialogueNodeType NodeType;
        
        [Tooltip("Имя персонажа, который говорит")]
        public string SpeakerName;
        
        [Tooltip("Текст сообщения")]
        [TextArea(3, 10)]
        public string MessageText;
        
        [Tooltip("Уникальный ID узла")]
        public string NodeId = System.Guid.NewGuid().ToString();
        
        [Tooltip("ID следующего узла (для типа Message)")]
        public string NextNodeId;
        
        [Tooltip("Варианты ответов (для типа Choice)")]
        public DialogueChoice[] Choices = new DialogueChoice[0];
        
        [Tooltip("Время авто-перехода (0 = ждать ввода)")]
        [Range(0f, 10f)]
        public float AutoAdvanceTime;
        
        [Tooltip("Скорость печати текста (букв в секунду)")]
        [Range(10f, 200f)]
        public float TypewriterSpeed = 50f;
        
        [Tooltip("Звук печати для этого узла (если есть)")]
        public AudioClip TypewriterSound;
        
        [Tooltip("Условие для отображения этого узла")]
        public string Condition;
        
        [Header("Camera Direction")]
        [Tooltip("Точка куда поворачивать камеру во время этого сообщения (опционально)")]
        public Transform CameraLookAtTarget;
        
        [Tooltip("Использовать координаты вместо Transform")]
        public bool UseCameraCoordinates = false;
        
        [Tooltip("Координаты куда поворачивать камеру (если нет Transform)")]
        public Vector3 CameraLookAtCoordinates = Vector3.zero;

        public DialogueNode()
        {
            NodeId = System.Guid.NewGuid().ToString();
        }

        /// <summary>
        /// NextNodeId defaults to empty, which makes the manager end the dialogue after this node.
        /// </summary>
        public DialogueNode(string nodeId, string speakerName, string messageText, string nextNodeId = "")
        {
            NodeId = nodeId;
            SpeakerName = speakerName;
            MessageText = messageText;
            NextNodeId = nextNodeId;
        }

        /// <summary>
        /// Проверить, выполнено ли условие для отображения узла
        /// </summary>
        public bool CheckCondition(Func<string, bool> conditionChecker)
        {
            if (!string.IsNullOrEmpty(Condition))
            {
                // An empty Condition or a null checker yields true; otherwise the checker's answer
                // decides.
                return conditionChecker?.Invoke(Condition) ?? true;
            }
            return true;
        }
    }
}
