/*
 * A static hub where dialogue code raises start, end, message, speaker, camera-target and choice
 * events, and other code subscribes, so senders and listeners need no references to each other.
 * Each Invoke method only forwards its arguments, and the start and end pair also update
 * IsDialogueRunning. Because the events are static, handlers stay attached across scene loads
 * until they are removed with -=.
 */
using System;
using UnityEngine;

namespace DialogueSystem.Core
{
    /// <summary>
    /// Менеджер глобальных событий диалоговой системы
    /// </summary>
    public static class DialogueEventManager
    {
        public static event Action<DialogueData> OnDialogueStart;
        public static event Action<DialogueData> OnDialogueEnd;
        public static event Action<DialogueNode> OnMessageStart;
        public static event Action<DialogueNode> OnMessageEnd;
        public static event Action<string> OnSpeakerChange;
        public static event Action<Transform, Vector3, bool> OnCameraTargetChange; // target, coordinates, useCoordinates
        public static event Action<DialogueChoice[]> OnChoicesShow;
        public static event Action<DialogueChoice> OnChoiceMade;

        /// <summary>
        /// A flag, not a counter: two starts followed by one end already read false. It is set
        /// before the event fires, so OnDialogueStart and OnDialogueEnd handlers see the new value.
        /// </summary>
        public static bool IsDialogueRunning { get; private set; }

        public static void InvokeDialogueStart(DialogueData dialogue)
        {
            IsDialogueRunning = true;
            OnDialogueStart?.Invoke(dialogue);
        }

        public static void InvokeDialogueEnd(DialogueData dialogue)
        {
            IsDialogueRunning = false;
            OnDialogueEnd?.Invoke(dialogue);
        }

        public static void InvokeMessageStart(DialogueNode node)
        {
            OnMessageStart?.Invoke(node);
        }

        public static void InvokeMessageEnd(DialogueNode node)
        {
            OnMessageEnd?.Invoke(node);
        }

        public static void InvokeSpeakerChange(string speakerName)
        {
            OnSpeakerChange?.Invoke(speakerName);
        }

        public static void InvokeCameraTargetChange(Transform target, Vector3 coordinates, bool useCoordinates)
        {
            OnCameraTargetChange?.Invoke(target, coordinates, useCoordinates);
        }

        public static void InvokeChoicesShow(DialogueChoice[] choices)
        {
            OnChoicesShow?.Invoke(choices);
        }

        public static void InvokeChoiceMade(DialogueChoice choice)
        {
            OnChoiceMade?.Invoke(choice);
        }
    }
}
