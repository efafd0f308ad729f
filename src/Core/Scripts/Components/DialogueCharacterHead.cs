/*
 * Turns a head or neck bone toward a target transform during a dialogue and adds a fading shake
 * while a matching speaker talks. Static dialogue events drive two flags: dialogue start sets
 * _isInDialogue, message start and end toggle _isSpeaking, and dialogue end clears both and, with
 * ResetOnDialogueEnd on, drops the target. Each frame Update removes last frame's shake, then
 * either eases the bone toward the target or eases it back to the local rotation captured in
 * Awake, and only then layers a fresh shake on top.
 */
using DialogueSystem.Core;
using UnityEngine;

namespace DialogueSystem.Components
{
    /// <summary>
    /// Компонент для плавной смены угла головы при диалоге через ригу.
    /// Поворачивает кость головы/шеи к целевой точке.
    /// </summary>
    public class DialogueCharacterHead : MonoBehaviour
    {
        [Header("Head Bone")]
        [Tooltip("Кость головы/шеи из рига (оставь пустым для этого объекта)")]
        public Transform HeadBone;

        [Header("Settings")]
        [Tooltip("Скорость поворота к цели")]
        public float RotationSpeed = 5f;

        [Tooltip("Скорость возврата в исходное положение")]
        public float ReturnSpeed = 3f;

        [Tooltip("Смещение направления взгляда")]
        public Vector3 LookOffset = Vector3.zero;

        [Header("Speaking Animation")]
        [Tooltip("Добавлять ли тряску головы во время разговора")]
        public bool AddSpeakingShake = true;

        [Tooltip("Амплитуда тряски головы (градусы)")]
        [Range(0f, 30f)]
        public float ShakeAmplitude = 5f;

        [Tooltip("Частота тряски головы")]
        [Range(1f, 20f)]
        public float ShakeFrequency = 10f;

        [Tooltip("Затухание тряски (0-1). 1 = быстро затухает")]
        [Range(0f, 1f)]
        public float ShakeDamping = 0.1f;

        [Header("Look At Target")]
        [Tooltip("Целевая точка, куда поворачивать голову")]
        public Transform LookAtTarget;

        [Header("Dialogue Integration")]
        [Tooltip("Автоматически поворачиваться при начале диалога")]
        public bool AutoRotateOnDialogue = true;

        [Tooltip("Возвращать голову в исходное положение после диалога")]
        public bool ResetOnDialogueEnd = true;

        [Tooltip("Имя персонажа для которого работает тряска (оставь пустым для любого)")]
        public string SpeakerName;

        private bool _isInDialogue;
        private Quaternion _initialRotation;
        private bool _hasInitialRotation;
        private bool _isSpeaking;
        private float _shakeTimer;
        /// <summary>
        /// The rotation multiplied onto the bone's local rotation last frame, kept so Update can
        /// remove exactly that amount before rotating again.
        /// </summary>
        private Quaternion _shakeOffset = Quaternion.identity;

        private void Awake()
        {
            if (HeadBone == null)
            {
                HeadBone = transform;
            }

            if (HeadBone != null)
            {
                _initialRotation = HeadBone.localRotation;
                _hasInitialRotation = true;
            }
        }

        private void OnEnable()
        {
            // The events are static, so every handler added here must be removed in OnDisable or
            // the event would keep a reference to this component.
            DialogueEventManager.OnDialogueStart += HandleDialogueStart;
            DialogueEventManager.OnDialogueEnd += HandleDialogueEnd;
            DialogueEventManager.OnMessageStart += HandleMessageStart;
            DialogueEventManager.OnMessageEnd += HandleMessageEnd;

            _isInDialogue = false;
            _isSpeaking = false;
        }

        private void OnDisable()
        {
            // Unity's overloaded == reports a destroyed object as null, so this and the similar
            // checks below skip work on a destroyed component.
            if (this == null)
            {
                return;
            }

            DialogueEventManager.OnDialogueStart -= HandleDialogueStart;
            DialogueEventManager.OnDialogueEnd -= HandleDialogueEnd;
            DialogueEventManager.OnMessageStart -= HandleMessageStart;
            DialogueEventManager.OnMessageEnd -= HandleMessageEnd;

            _isInDialogue = false;
            _isSpeaking = false;
        }

        private void Update()
        {
            if (this == null || HeadBone == null)
            {
                return;
            }

            // With ResetOnDialogueEnd off, the bone is left alone outside a dialogue; with it on,
            // Update keeps running so the head can ease back afterwards.
            if (!_isInDialogue && !ResetOnDialogueEnd)
            {
                return;
            }

            // Снимаем тряску прошлого кадра, чтобы она не накапливалась
            HeadBone.localRotation = HeadBone.localRotation * Quaternion.Inverse(_shakeOffset);
            _shakeOffset = Quaternion.identity;

            // A target wins over returning home; HandleDialogueEnd clears the target when
            // ResetOnDialogueEnd is on, which hands control to ReturnToDefault.
            if (LookAtTarget != null)
            {
                LookAtTargetBone();
            }
            else if (ResetOnDialogueEnd)
            {
                ReturnToDefault();
            }
        }

        public void SetLookAtTarget(Transform target)
        {
            LookAtTarget = target;
        }

        public void ResetAll()
        {
            LookAtTarget = null;
        }

        private void HandleDialogueStart(DialogueData dialogue)
        {
            if (AutoRotateOnDialogue)
            {
                _isInDialogue = true;
                Debug.Log($"[DialogueCharacterHead] Начало диалога - включаем поворот: {gameObject.name}");
            }
        }

        private void HandleDialogueEnd(DialogueData dialogue)
        {
            if (this == null)
            {
                return;
            }

            Debug.Log($"[DialogueCharacterHead] Конец диалога: {gameObject.name}");
            _isInDialogue = false;
            _isSpeaking = false;

            if (ResetOnDialogueEnd)
            {
                ResetAll();
            }
        }

        private void HandleMessageStart(DialogueNode node)
        {
            if (this == null)
            {
                return;
            }

            if (AddSpeakingShake && _isInDialogue)
            {
                // An empty SpeakerName accepts every speaker; otherwise the node's speaker must
                // match exactly, case included.
                if (!string.IsNullOrEmpty(SpeakerName) && node.SpeakerName != SpeakerName)
                {
                    return;
                }

                _isSpeaking = true;
                // Restarting the timer restarts the damping envelope, so each new message shakes
                // at full strength again.
                _shakeTimer = 0f;
                Debug.Log($"[DialogueCharacterHead] Начинаем тряску: {node.SpeakerName}");
            }
        }

        private void HandleMessageEnd(DialogueNode node)
        {
            if (this == null)
            {
                return;
            }

            if (AddSpeakingShake)
            {
                if (!string.IsNullOrEmpty(SpeakerName) && node.SpeakerName != SpeakerName)
                {
                    return;
                }

                _isSpeaking = false;
            }
        }

        private void LookAtTargetBone()
        {
            if (this == null || LookAtTarget == null || HeadBone == null)
            {
                return;
            }

            Vector3 lookDirection = (LookAtTarget.position + LookOffset) - HeadBone.position;
            // Flattening to the horizontal plane limits the head to turning left and right; a
            // target straight above or below gives a zero vector and the rotation is left
            // unchanged.
            lookDirection.y = 0f;

            if (lookDirection != Vector3.zero)
            {
                Quaternion targetRotation = Quaternion.LookRotation(lookDirection);
                // Slerp by RotationSpeed * deltaTime covers a fixed fraction of the remaining
                // angle each frame, e.g. 5 * 0.02 s = 10 percent, so the turn slows near the
                // target; a speed of 0 or less snaps at once. This sets world rotation, while the
                // shake and ReturnToDefault work in local space.
                HeadBone.rotation = RotationSpeed > 0f ? Quaternion.Slerp(HeadBone.rotation, targetRotation, RotationSpeed * Time.deltaTime) : targetRotation;
            }

            if (AddSpeakingShake && _isSpeaking)
            {
                ApplySpeakingShake();
            }
        }

        private void ApplySpeakingShake()
        {
            if (HeadBone == null || ShakeAmplitude <= 0f)
            {
                return;
            }

            _shakeTimer += Time.deltaTime;

            // Pitch uses full amplitude and frequency, yaw half of each: with amplitude 5,
            // frequency 10 and 0.1 s elapsed, pitch is sin(1) * 5 ≈ 4.2 degrees and yaw is
            // cos(0.5) * 2.5 ≈ 2.2 degrees.
            float shakeX = Mathf.Sin(_shakeTimer * ShakeFrequency) * ShakeAmplitude;
            float shakeY = Mathf.Cos(_shakeTimer * ShakeFrequency * 0.5f) * ShakeAmplitude * 0.5f;

            Quaternion shakeRotation = Quaternion.Euler(shakeX, shakeY, 0);
            // The weight 1 - timer * ShakeDamping falls linearly and Slerp clamps it to 0..1, so
            // damping 0.1 fades the shake out after 10 s, damping 1 after 1 s, and damping 0
            // never.
            _shakeOffset = Quaternion.Slerp(Quaternion.identity, shakeRotation, 1f - (_shakeTimer * ShakeDamping));
            HeadBone.localRotation = HeadBone.localRotation * _shakeOffset;
        }

        private void ReturnToDefault()
        {
            if (this == null || HeadBone == null || !_hasInitialRotation)
            {
                return;
            }

            // Same fraction-per-frame easing as the look-at path, in local space at ReturnSpeed,
            // e.g. 3 * 0.02 s = 6 percent of the remaining angle per frame.
            HeadBone.localRotation = Quaternion.Slerp(HeadBone.localRotation, _initialRotation, ReturnSpeed * Time.deltaTime);
        }

        private void OnDrawGizmosSelected()
        {
            // The line is drawn to the raw target position, without LookOffset.
            if (HeadBone != null && LookAtTarget != null)
            {
                Gizmos.color = Color.yellow;
                Gizmos.DrawLine(HeadBone.position, LookAtTarget.position);
            }
        }
    }
}
