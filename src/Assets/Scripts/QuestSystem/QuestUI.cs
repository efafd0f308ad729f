using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using TMPro;
using System.Collections;

namespace QuestSystem
{
    /// <summary>
    /// UI квеста — показывает текст и маркер на позиции цели
    /// </summary>
    public class QuestUI : MonoBehaviour
    {
        [Header("Quest Panel")]
        [SerializeField] private GameObject _questPanel;
        [SerializeField] private TextMeshProUGUI _questTitleText;
        [SerializeField] private TextMeshProUGUI _questDescriptionText;
        
        [Header("Quest Marker")]
        [SerializeField] private RectTransform _markerImage;
        [SerializeField] private Camera _playerCamera;
        [SerializeField] private float _markerDistance = 50f;
        [SerializeField] private float _minMarkerScale = 0.3f;
        [SerializeField] private float _maxMarkerScale = 1.5f;
        [SerializeField] private bool _rotateMarkerToTarget = true;
        
        [Header("Input")]
        [SerializeField] private InputActionAsset _inputActions;
        [SerializeField] private string _toggleActionName = "Player/Quest";
        
        [Header("Visibility")]
        [SerializeField] private float _screenEdgeOffset = 50f;
        
        [Header("Completion Notification")]
        [SerializeField] private GameObject _completionNotification;
        [SerializeField] private TextMeshProUGUI _completionText;
        
        [Header("Notification Animation")]
        [SerializeField] private float _animationDuration = 0.5f;
        [SerializeField] private float _holdTime = 3f;
        [SerializeField] private float _completionFadeIn = 0.5f;
        [SerializeField] private float _completionDisplayTime = 2f;
        [SerializeField] private float _completionFadeOut = 0.5f;
        
        private QuestData _currentQuest;
        private Image _markerImageComponent;
        private bool _isVisible = true;
        private InputAction _toggleAction;
        private RectTransform _questPanelRect;
        private Vector2 _originalPosition;
        private Vector2 _centerPosition;
        private bool _isAnimating;
        
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                UpdateVisibility();
            }
        }

        public QuestData CurrentQuest => _currentQuest;

        private void Awake()
        {
            if (_markerImage != null)
            {
                _markerImageComponent = _markerImage.GetComponent<Image>();
            }
            
            if (_questPanel != null)
            {
                _questPanelRect = _questPanel.GetComponent<RectTransform>();
            }

            if (_completionText != null)
            {
                _completionText.text = "Задание выполнено!";
            }
            
            if (_completionNotification != null)
            {
                _completionNotification.SetActive(false);
            }
        }

        private void Start()
        {
            if (_playerCamera == null)
            {
                _playerCamera = Camera.main;
            }
            
            QuestManager.Instance?.SetQuestUI(this);
            
            InitializeInput();
            UpdateVisibility();
        }
        
        private void InitializeInput()
        {
            if (_inputActions != null)
            {
                _toggleAction = _inputActions.FindAction(_toggleActionName);
                if (_toggleAction != null)
                {
                    _toggleAction.performed += OnTogglePerformed;
                    _toggleAction.Enable();
                }
            }
            else
            {
                Debug.LogWarning("QuestUI: Input Action Asset не назначен!", this);
            }
        }
        
        private void OnTogglePerformed(InputAction.CallbackContext context)
        {
            IsVisible = !IsVisible;
        }
        
        public void ShowQuestWithAnimation(QuestData quest)
        {
            _currentQuest = quest;

            if (_questPanel == null || _questPanelRect == null)
            {
                ShowQuest(quest);
                return;
            }

            UpdateQuestText();
            _questPanel.SetActive(_isVisible);
            
            if (_markerImage != null)
            {
                _markerImage.gameObject.SetActive(_isVisible);
            }

            StartCoroutine(NotificationAnimation());
        }

        private IEnumerator NotificationAnimation()
        {
            if (_isAnimating)
            {
                yield break;
            }

            _isAnimating = true;

            _originalPosition = _questPanelRect.anchoredPosition;
            Vector2 startPosition = new Vector2(-_originalPosition.x, _originalPosition.y);
            _questPanelRect.anchoredPosition = startPosition;

            float timer = 0f;
            while (timer < _animationDuration)
            {
                timer += Time.deltaTime;
                float t = EaseOutQuad(timer / _animationDuration);
                _questPanelRect.anchoredPosition = Vector2.Lerp(startPosition, _originalPosition, t);
                yield return null;
            }

            _questPanelRect.anchoredPosition = _originalPosition;

            yield return new WaitForSeconds(_holdTime);

            _isAnimating = false;
        }

        public void ShowCompletionNotification()
        {
            if (_completionNotification == null)
            {
                return;
            }

            StartCoroutine(CompletionAnimation());
        }

        private IEnumerator CompletionAnimation()
        {
            CanvasGroup canvasGroup = _completionNotification.GetComponent<CanvasGroup>();
            
            if (canvasGroup == null)
            {
                canvasGroup = _completionNotification.AddComponent<CanvasGroup>();
            }

            _completionNotification.SetActive(true);
            canvasGroup.alpha = 0f;

            float timer = 0f;
            while (timer < _completionFadeIn)
            {
                timer += Time.deltaTime;
                canvasGroup.alpha = EaseOutQuad(timer / _completionFadeIn);
                yield return null;
            }
            canvasGroup.alpha = 1f;

            yield return new WaitForSeconds(_completionDisplayTime);

            timer = 0f;
            while (timer < _completionFadeOut)
            {
                timer += Time.deltaTime;
                canvasGroup.alpha = 1f - EaseInQuad(timer / _completionFadeOut);
                yield return null;
            }
            canvasGroup.alpha = 0f;

            _completionNotification.SetActive(false);
        }

        private float EaseOutQuad(float t)
        {
            return t * (2f - t);
        }

        private float EaseInQuad(float t)
        {
            return t * t;
        }
        
        private void UpdateVisibility()
        {
            if (_questPanel != null)
            {
                _questPanel.SetActive(_isVisible && _currentQuest != null);
            }
            
            if (_markerImage != null)
            {
                _markerImage.gameObject.SetActive(_isVisible && _currentQuest != null);
            }
        }
        
        private void OnDestroy()
        {
            if (_toggleAction != null)
            {
                _toggleAction.performed -= OnTogglePerformed;
                _toggleAction.Disable();
            }
        }

        private void LateUpdate()
        {
            if (!IsVisible || _currentQuest == null || _playerCamera == null)
            {
                return;
            }

            UpdateMarkerPosition();
        }

        public void ShowQuest(QuestData quest)
        {
            _currentQuest = quest;
            
            if (_questPanel != null)
            {
                _questPanel.SetActive(_isVisible);
                UpdateQuestText();
            }
            
            if (_markerImage != null)
            {
                _markerImage.gameObject.SetActive(_isVisible);
            }
        }

        public void HideQuestWithCompletion()
        {
            ShowCompletionNotification();
            HideQuest();
        }

        public void HideQuest()
        {
            _currentQuest = null;
            UpdateVisibility();
        }

        public void Toggle()
        {
            IsVisible = !IsVisible;
        }

        private void UpdateQuestText()
        {
            if (_questTitleText != null && _currentQuest != null)
            {
                _questTitleText.text = _currentQuest.QuestTitle;
            }

            if (_questDescriptionText != null && _currentQuest != null)
            {
                _questDescriptionText.text = _currentQuest.QuestDescription;
            }
        }

        private void UpdateMarkerPosition()
        {
            if (_markerImage == null || _currentQuest == null)
            {
                return;
            }

            Vector3 targetPosition = _currentQuest.GetTargetPosition();
            Vector3 directionToTarget = targetPosition - _playerCamera.transform.position;
            float distanceToTarget = directionToTarget.magnitude;
            directionToTarget.Normalize();

            Vector3 markerScreenPosition = _playerCamera.WorldToScreenPoint(targetPosition);

            bool isInFront = Vector3.Dot(_playerCamera.transform.forward, directionToTarget) > 0;
            
            bool isOnScreen = markerScreenPosition.z > 0 && 
                              markerScreenPosition.x > 0 && 
                              markerScreenPosition.x < Screen.width && 
                              markerScreenPosition.y > 0 && 
                              markerScreenPosition.y < Screen.height;

            if (isInFront && isOnScreen)
            {
                _markerImage.gameObject.SetActive(true);
                _markerImage.position = markerScreenPosition;
                
                float scale = Mathf.Lerp(_maxMarkerScale, _minMarkerScale, distanceToTarget / _markerDistance);
                _markerImage.localScale = Vector3.one * Mathf.Clamp(scale, _minMarkerScale, _maxMarkerScale);
            }
            else
            {
                _markerImage.gameObject.SetActive(false);
            }
        }
    }
}
