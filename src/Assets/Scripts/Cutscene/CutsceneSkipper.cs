using System.Collections;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.InputSystem;
using UnityEngine.Events;

namespace Scripts.Cutscene
{
    /// <summary>
    /// Скрипт для пропуска кат-сцены по кнопке
    /// </summary>
    public class CutsceneSkipper : MonoBehaviour
    {
        [Header("References")]
        [Tooltip("Playable Director, управляющий кат-сценой")]
        public PlayableDirector Director;

        [Header("Input Action")]
        [Tooltip("Input Action для пропуска кат-сцены")]
        public InputActionReference SkipCutsceneAction;

        [Header("Skip Settings")]
        [Tooltip("Целевой кадр (в секундах), до которого нужно перемотать при пропуске. -1 = конец кат-сцены")]
        public float TargetFrameTime = -1f;
        
        [Tooltip("Можно ли пропускать кат-сцену")]
        public bool AllowSkip = true;
        
        [Tooltip("Минимальное время (секунды), после которого разрешён пропуск (защита от случайного нажатия в начале)")]
        public float MinTimeBeforeSkip = 0.5f;

        [Header("Events")]
        [Tooltip("Событие при пропуске кат-сцены")]
        public UnityEvent OnCutsceneSkipped = new UnityEvent();

        private bool _isSkippingAllowed;
        private bool _isCutscenePlaying;
        private Coroutine _enableSkipCoroutine;

        private void Update()
        {
            if (Director != null && Director.state == PlayState.Playing && !_isCutscenePlaying)
            {
                Debug.Log("[CutsceneSkipper] Обнаружено воспроизведение через Update!");
                OnCutsceneStarted(Director);
            }
            else if (Director != null && Director.state != PlayState.Playing && _isCutscenePlaying)
            {
                Debug.Log("[CutsceneSkipper] Кат-сцена остановлена (через Update)");
                OnCutsceneStopped(Director);
            }
        }

        private void OnEnable()
        {
            if (Director != null)
            {
                Director.played += OnCutsceneStarted;
                Director.stopped += OnCutsceneStopped;
            }

            if (SkipCutsceneAction != null && SkipCutsceneAction.action != null)
            {
                SkipCutsceneAction.action.started += OnSkipAction;
                SkipCutsceneAction.action.Enable();
            }
        }

        private void OnDisable()
        {
            if (Director != null)
            {
                Director.played -= OnCutsceneStarted;
                Director.stopped -= OnCutsceneStopped;
            }

            if (SkipCutsceneAction != null && SkipCutsceneAction.action != null)
            {
                SkipCutsceneAction.action.started -= OnSkipAction;
                SkipCutsceneAction.action.Disable();
            }
        }

        private void OnCutsceneStarted(PlayableDirector director)
        {
            if (_isCutscenePlaying)
                return;

            Debug.Log($"[CutsceneSkipper] Кат-сцена запущена! Director state={Director.state}, time={Director.time}, duration={Director.duration}");
            _isCutscenePlaying = true;
            _isSkippingAllowed = false;
            _enableSkipCoroutine = StartCoroutine(EnableSkipAfterDelay());
        }

        private void OnCutsceneStopped(PlayableDirector director)
        {
            Debug.Log("[CutsceneSkipper] Кат-сцена остановлена");
            _isCutscenePlaying = false;
            _isSkippingAllowed = false;

            if (_enableSkipCoroutine != null)
            {
                StopCoroutine(_enableSkipCoroutine);
            }
        }

        private IEnumerator EnableSkipAfterDelay()
        {
            yield return new WaitForSecondsRealtime(MinTimeBeforeSkip);
            _isSkippingAllowed = true;
            Debug.Log($"[CutsceneSkipper] Пропуск разрешён после {MinTimeBeforeSkip} сек");
        }

        private void OnSkipAction(InputAction.CallbackContext context)
        {
            if (!_isCutscenePlaying)
            {
                Debug.Log("[CutsceneSkipper] Игнорирую нажатие - кат-сцена не играет");
                return;
            }

            Debug.Log($"[CutsceneSkipper] OnSkipAction! AllowSkip={AllowSkip}, _isSkippingAllowed={_isSkippingAllowed}");

            if (!AllowSkip)
            {
                Debug.LogWarning("[CutsceneSkipper] Пропуск запрещён (AllowSkip=false)");
                return;
            }
            
            if (!_isSkippingAllowed)
            {
                Debug.LogWarning($"[CutsceneSkipper] Пропуск запрещён (MinTimeBeforeSkip={MinTimeBeforeSkip}, ещё не прошло)");
                return;
            }

            SkipToTargetFrame();
        }

        /// <summary>
        /// Пропуск к целевому кадру
        /// </summary>
        public void SkipToTargetFrame()
        {
            if (Director == null)
            {
                Debug.LogWarning("[CutsceneSkipper] Director не назначен!");
                return;
            }

            double targetTime;
            
            if (TargetFrameTime < 0)
            {
                targetTime = Director.duration;
            }
            else
            {
                targetTime = Mathf.Min(TargetFrameTime, (float)Director.duration);
            }

            Director.time = targetTime;
            Debug.Log($"[CutsceneSkipper] Пропуск кат-сцены к кадру {targetTime:F2} / {Director.duration:F2}");

            OnCutsceneSkipped?.Invoke();
        }

        /// <summary>
        /// Перемотать в начало кат-сцены
        /// </summary>
        public void SkipToStart()
        {
            if (Director == null)
            {
                Debug.LogWarning("[CutsceneSkipper] Director не назначен!");
                return;
            }

            Director.time = 0;
        }

        /// <summary>
        /// Перемотать в конец кат-сцены
        /// </summary>
        public void SkipToEnd()
        {
            if (Director == null)
            {
                Debug.LogWarning("[CutsceneSkipper] Director не назначен!");
                return;
            }

            Director.time = Director.duration;
        }
    }
}
