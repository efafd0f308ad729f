using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using DialogueSystem.Core;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DialogueSystem.Components
{
    /// <summary>
    /// Расширенный менеджер диалогов с поддержкой портретов и типографского эффекта
    /// </summary>
    public class AdvancedDialogueManager : DialogueManager
    {
        [Header("Dialogue Window")]
        [Tooltip("Окно диалога - будет включаться/выключаться при начале/конце диалога")]
        public GameObject DialogueWindow;

        [Header("Portrait UI")]
        [Tooltip("Изображение портрета текущего говорящего")]
        public Image SpeakerPortrait;

        [Tooltip("Панель портрета")]
        public GameObject PortraitPanel;

        [Header("Typewriter Settings")]
        [Tooltip("Использовать тег <wait> в тексте")]
        public bool SupportWaitTags = true;

        [Tooltip("Время ожидания для тега <wait=X>")]
        public float DefaultWaitTime = 1f;

        [Tooltip("Громкость звука печати")]
        [Range(0f, 1f)]
        public float TypewriterVolume = 0.5f;

        [Header("Audio")]
        [Tooltip("Звук завершения сообщения")]
        public AudioClip MessageCompleteSound;

        [Tooltip("Звук выбора варианта")]
        public AudioClip ChoiceSelectSound;

        [Header("Input System")]
        [Tooltip("Input References для New Input System")]
        public DialogueInputReferences InputReferences;

        private DialogueParticipant _currentParticipant;

        public DialogueParticipant CurrentParticipant => _currentParticipant;

        private void OnEnable()
        {
            if (InputReferences != null)
            {
                InputReferences.OnContinuePressed.AddListener(HandleInput);
                InputReferences.OnSkipPressed.AddListener(SkipTypewriter);
            }
        }

        private void OnDisable()
        {
            if (InputReferences != null)
            {
                InputReferences.OnContinuePressed.RemoveListener(HandleInput);
                InputReferences.OnSkipPressed.RemoveListener(SkipTypewriter);
            }
        }

        /// <summary>
        /// Input listening starts and the window opens first. The portrait panel is hidden so a
        /// portrait from an earlier dialogue does not show before UpdatePortrait resolves the first
        /// speaker.
        /// </summary>
        public override void StartDialogue(DialogueData dialogue)
        {
            if (InputReferences != null)
            {
                InputReferences.StartListening();
            }

            if (DialogueWindow != null)
            {
                DialogueWindow.SetActive(true);
            }

            if (PortraitPanel != null)
            {
                PortraitPanel.SetActive(false);
            }

            base.StartDialogue(dialogue);
        }

        public override void StartDialogue(DialogueData dialogue, string startNodeId)
        {
            if (InputReferences != null)
            {
                InputReferences.StartListening();
            }

            if (DialogueWindow != null)
            {
                DialogueWindow.SetActive(true);
            }

            if (PortraitPanel != null)
            {
                PortraitPanel.SetActive(false);
            }

            base.StartDialogue(dialogue, startNodeId);
        }

        /// <summary>
        /// Listening stops before teardown, so continue or skip presses made while the dialogue
        /// closes do not reach HandleInput or SkipTypewriter.
        /// </summary>
        public override void EndDialogue()
        {
            if (InputReferences != null)
            {
                InputReferences.StopListening();
            }

            base.EndDialogue();

            if (DialogueWindow != null)
            {
                DialogueWindow.SetActive(false);
            }

            if (PortraitPanel != null)
            {
                PortraitPanel.SetActive(false);
            }
        }

        protected override void StartTypewriterEffect(DialogueNode node)
        {
            UpdatePortrait(node.SpeakerName);

            if (MessageText == null)
            {
                Debug.LogError("[AdvancedDialogueManager] MessageText is not assigned!");
                return;
            }

            // Полный текст без тегов <wait>: его показывает пропуск печати
            _fullMessageText = SupportWaitTags ? Regex.Replace(node.MessageText, "<wait(=[^>]*)?>", "") : node.MessageText;
            MessageText.text = "";

            // A sound set on the node overrides DefaultTypewriterSound for that node only.
            AudioClip sound = node.TypewriterSound != null ? node.TypewriterSound : DefaultTypewriterSound;

            // The coroutine gets the raw text with its wait tags, since it is the one that turns
            // them into pauses.
            _typewriterCoroutine = StartCoroutine(TypewriterCoroutine(node.MessageText, node.TypewriterSpeed, sound));
        }

        private void UpdatePortrait(string speakerName)
        {
            if (SpeakerPortrait == null || PortraitPanel == null)
            {
                return;
            }

            // With no speaker name, or no current dialogue, the panel is hidden and
            // _currentParticipant keeps the previous speaker.
            if (string.IsNullOrEmpty(speakerName) || _currentDialogue == null)
            {
                PortraitPanel.SetActive(false);
                return;
            }

            DialogueParticipant participant = _currentDialogue.GetParticipant(speakerName);
            // Stored even when the lookup returns null, so CurrentParticipant can be null for an
            // unknown speaker.
            _currentParticipant = participant;

            if (participant != null && participant.Portrait != null)
            {
                SpeakerPortrait.sprite = participant.Portrait;
                PortraitPanel.SetActive(true);
            }
            else
            {
                PortraitPanel.SetActive(false);
            }
        }

        protected override System.Collections.IEnumerator TypewriterCoroutine(string text, float lettersPerSecond, AudioClip sound)
        {
            // lettersPerSecond is expected to be positive. For example, 20 letters per second
            // gives a delay of 0.05 s per letter.
            float delay = 1f / lettersPerSecond;
            // Clicks are spaced at least 0.05 s apart. At 40 letters per second the delay is 0.025
            // s, so a click plays on every second letter; at 10 letters per second it plays on
            // every letter.
            float soundInterval = Mathf.Max(0.05f, delay);
            float soundTimer = 0f;

            // Text without "<wait" takes the plain loop below, which only passes other tags
            // through.
            if (SupportWaitTags && text.Contains("<wait"))
            {
                yield return TypewriterWithTags(text, delay, sound, soundInterval);
                yield break;
            }

            for (int i = 0; i < text.Length; i++)
            {
                char currentChar = text[i];

                // A rich text tag is appended whole, with no delay or sound, so TMP never sees
                // half a tag. A '<' with no '>' after it is typed as a normal letter.
                if (currentChar == '<')
                {
                    int tagEnd = text.IndexOf('>', i);
                    if (tagEnd > i)
                    {
                        MessageText.text += text.Substring(i, tagEnd - i + 1);
                        i = tagEnd;
                        continue;
                    }
                }

                MessageText.text += currentChar;

                soundTimer += delay;
                if (soundTimer >= soundInterval && TypewriterAudioSource != null && sound != null)
                {
                    // The volume is applied before each click.
                    TypewriterAudioSource.volume = TypewriterVolume;
                    TypewriterAudioSource.PlayOneShot(sound);
                    soundTimer = 0f;
                }

                yield return new WaitForSeconds(delay);
            }

            // The completion flags are set before AutoContinueDelay. _isWaitingForInput becomes
            // true only after the delay.
            _isTypewriterComplete = true;
            _isSkippingTypewriter = false;

            if (MessageCompleteSound != null && TypewriterAudioSource != null)
            {
                TypewriterAudioSource.PlayOneShot(MessageCompleteSound);
            }

            yield return new WaitForSeconds(AutoContinueDelay);

            _typewriterCoroutine = null;
            _isWaitingForInput = true;
            // Both the UnityEvent and the static DialogueEventManager fire. DialogueCharacterHead
            // listens to the static one.
            OnMessageEnd?.Invoke(_currentNode);

            DialogueEventManager.InvokeMessageEnd(_currentNode);
        }

        /// <summary>
        /// Same flow as TypewriterCoroutine, except that wait tags become pauses and are never
        /// printed.
        /// </summary>
        private System.Collections.IEnumerator TypewriterWithTags(string text, float delay, AudioClip sound, float soundInterval)
        {
            float soundTimer = 0f;
            int i = 0;

            while (i < text.Length)
            {
                char currentChar = text[i];

                if (currentChar == '<')
                {
                    int tagEnd = text.IndexOf('>', i);
                    if (tagEnd > i)
                    {
                        string tag = text.Substring(i, tagEnd - i + 1);

                        if (tag.StartsWith("<wait=") && tag.EndsWith(">"))
                        {
                            // "<wait=1.5>" gives the substring from index 6 of length 10 - 7 = 3,
                            // which is "1.5".
                            string waitTimeStr = tag.Substring(6, tag.Length - 7);
                            // Invariant culture, so "1.5" parses the same in every locale. A value
                            // that does not parse drops the tag with no pause.
                            if (float.TryParse(waitTimeStr, NumberStyles.Float, CultureInfo.InvariantCulture, out float waitTime))
                            {
                                yield return new WaitForSeconds(waitTime);
                            }
                        }
                        else if (tag == "<wait>")
                        {
                            // A bare "<wait>" pauses for DefaultWaitTime.
                            yield return new WaitForSeconds(DefaultWaitTime);
                        }
                        else
                        {
                            MessageText.text += tag;
                        }

                        i = tagEnd + 1;
                        continue;
                    }
                }

                MessageText.text += currentChar;

                soundTimer += delay;
                if (soundTimer >= soundInterval && TypewriterAudioSource != null && sound != null)
                {
                    TypewriterAudioSource.volume = TypewriterVolume;
                    TypewriterAudioSource.PlayOneShot(sound);
                    soundTimer = 0f;
                }

                yield return new WaitForSeconds(delay);
                i++;
            }

            _isTypewriterComplete = true;
            _isSkippingTypewriter = false;

            if (MessageCompleteSound != null && TypewriterAudioSource != null)
            {
                TypewriterAudioSource.PlayOneShot(MessageCompleteSound);
            }

            yield return new WaitForSeconds(AutoContinueDelay);

            _typewriterCoroutine = null;
            _isWaitingForInput = true;
            OnMessageEnd?.Invoke(_currentNode);

            DialogueEventManager.InvokeMessageEnd(_currentNode);
        }

        public override void MakeChoice(int choiceIndex)
        {
            // The selection sound plays only after the base has handled the choice.
            base.MakeChoice(choiceIndex);

            if (ChoiceSelectSound != null && TypewriterAudioSource != null)
            {
                TypewriterAudioSource.PlayOneShot(ChoiceSelectSound);
            }
        }
    }
}
