/*
 * Holds one dialogue as an asset: a list of nodes, a list of speakers and the id of the node to
 * begin with. The lookups are linear searches that skip null entries and return null when nothing
 * matches, so callers must handle null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DialogueSystem.Core
{
    /// <summary>
    /// ScriptableObject с данными диалога: узлы, участники и начальный узел
    /// </summary>
    [CreateAssetMenu(fileName = "NewDialogue", menuName = "DialogueSystem/Dialogue Data")]
    public class DialogueData : ScriptableObject
    {
        [Header("Диалог")]
        [Tooltip("ID начального узла (если пусто или не найден - первый узел)")]
        public string StartNodeId;

        [Tooltip("Узлы диалога")]
        public List<DialogueNode> Nodes = new List<DialogueNode>();

        [Header("Участники")]
        [Tooltip("Участники диалога (имена и портреты)")]
        public List<DialogueParticipant> Participants = new List<DialogueParticipant>();

        /// <summary>
        /// Получить начальный узел диалога
        /// </summary>
        public DialogueNode GetStartNode()
        {
            // An empty or unmatched StartNodeId falls back to the first entry. For example,
            // "intro" with no such node returns Nodes[0], and an empty list returns null. Nodes[0]
            // is returned as it is, even if that entry is null.
            DialogueNode startNode = GetNode(StartNodeId);
            if (startNode != null)
            {
                return startNode;
            }

            return Nodes != null && Nodes.Count > 0 ? Nodes[0] : null;
        }

        /// <summary>
        /// Получить узел по ID
        /// </summary>
        public DialogueNode GetNode(string nodeId)
        {
            if (string.IsNullOrEmpty(nodeId) || Nodes == null)
            {
                return null;
            }

            // List.Find returns the first match, so with duplicate ids the earlier node wins. The
            // comparison is exact and case-sensitive.
            return Nodes.Find(node => node != null && node.NodeId == nodeId);
        }

        /// <summary>
        /// Получить участника по имени говорящего
        /// </summary>
        public DialogueParticipant GetParticipant(string speakerName)
        {
            if (string.IsNullOrEmpty(speakerName) || Participants == null)
            {
                return null;
            }

            // The same rule applies to speakers: the first participant whose Name equals
            // speakerName exactly, or null.
            return Participants.Find(participant => participant != null && participant.Name == speakerName);
        }
    }
}
