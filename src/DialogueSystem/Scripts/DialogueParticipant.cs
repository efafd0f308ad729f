using UnityEngine;

namespace DialogueSystem.Core
{
    /// <summary>
    /// Участник диалога: имя говорящего и его портрет
    /// </summary>
    [System.Serializable]
    public class DialogueParticipant
    {
        [Tooltip("Имя персонажа (совпадает с SpeakerName в узлах)")]
        public string Name;

        [Tooltip("Портрет персонажа")]
        public Sprite Portrait;
    }
}
