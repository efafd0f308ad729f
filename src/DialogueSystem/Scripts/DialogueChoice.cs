using UnityEngine;

namespace DialogueSystem.Core
{
    /// <summary>
    /// Вариант ответа в узле диалога типа Choice
    /// </summary>
    [System.Serializable]
    public class DialogueChoice
    {
        [Tooltip("Текст варианта ответа")]
        public string Text;

        [Tooltip("ID узла, к которому ведёт этот ответ (пусто = конец диалога)")]
        public string NextNodeId;

        [Tooltip("Условие доступности ответа (пусто = всегда доступен)")]
        public string Condition;
    }
}
