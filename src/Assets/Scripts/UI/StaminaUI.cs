/*
 * Looks up a PlayerStats in the scene and subscribes to its stamina events. Each stamina change
 * redraws the fill image, its colour and the number. Update hides the container once stamina has
 * stayed near full for _hideDelay seconds and shows it again as soon as stamina drops. Update and
 * the event handlers share _isHidden and _hideTimer. OnDestroy removes the same method references
 * that Awake added.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// UI для отображения стамины игрока
/// Показывает полоску стамины рядом с хп
/// </summary>
public class StaminaUI : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Image _staminaFillImage;
    [SerializeField] private TextMeshProUGUI _staminaText;
    [SerializeField] private GameObject _staminaContainer;
    
    [Header("Settings")]
    [SerializeField] private bool _showText = true;
    [SerializeField] private bool _hideWhenFull = true;
    [SerializeField] private float _hideDelay = 2f;
    
    [Header("Colors")]
    [SerializeField] private Color _normalColor = new Color(0.2f, 0.8f, 0.4f);
    [SerializeField] private Color _lowColor = new Color(0.9f, 0.3f, 0.2f);
    [SerializeField] private float _lowThreshold = 0.25f;
    
    private PlayerStats _playerStats;
    private float _hideTimer;
    private bool _isHidden;
    
    private void Awake()
    {
        // Takes whichever PlayerStats the search returns first; if there is none, Update and
        // UpdateStaminaUI return at once and the bar stays inert.
        _playerStats = FindObjectOfType<PlayerStats>();
        
        if (_playerStats != null)
        {
            _playerStats.OnStaminaChanged.AddListener(UpdateStaminaUI);
            _playerStats.OnBlocked.AddListener(OnBlocked);
            _playerStats.OnStaminaExhausted.AddListener(OnStaminaExhausted);
            _playerStats.OnStaminaRecovered.AddListener(OnStaminaRecovered);
        }
        else
        {
            Debug.LogWarning("[StaminaUI] PlayerStats не найден!", this);
        }
        
        if (_staminaFillImage != null)
        {
            // Sets the starting colour before any stamina event arrives; Start then redraws with
            // real values.
            _staminaFillImage.color = _normalColor;
        }
    }
    
    private void OnDestroy()
    {
        if (_playerStats != null)
        {
            _playerStats.OnStaminaChanged.RemoveListener(UpdateStaminaUI);
            _playerStats.OnBlocked.RemoveListener(OnBlocked);
            _playerStats.OnStaminaExhausted.RemoveListener(OnStaminaExhausted);
            _playerStats.OnStaminaRecovered.RemoveListener(OnStaminaRecovered);
        }
    }
    
    private void Start()
    {
        // Draws the current values once, because the change event may not fire until stamina
        // actually moves.
        UpdateStaminaUI();
        
        // Изначально всегда показываем полоску
        _isHidden = false;
        ShowStaminaBar();
    }
    
    private void Update()
    {
        if (_playerStats == null) return;
        
        // Скрываем когда стамина полная
        bool isFull = Mathf.Approximately(_playerStats.CurrentStamina, _playerStats.MaxStamina) ||
                      _playerStats.CurrentStamina >= _playerStats.MaxStamina - 0.1f;
        
        if (_hideWhenFull && isFull)
        {
            if (!_isHidden)
            {
                // The timer keeps counting only while the bar is visible and full; with _hideDelay
                // 2 at 60 frames per second it hides after about 120 frames.
                _hideTimer += Time.deltaTime;
                if (_hideTimer >= _hideDelay)
                {
                    Debug.Log($"[StaminaUI] Скрываю стамину: Current={_playerStats.CurrentStamina}, Max={_playerStats.MaxStamina}");
                    HideStaminaBar();
                }
            }
        }
        else
        {
            // Any drop below full restarts the countdown from zero, so the bar hides only after a
            // full, uninterrupted delay.
            _hideTimer = 0f;
            if (_isHidden)
            {
                ShowStaminaBar();
            }
        }
    }
    
    private void UpdateStaminaUI()
    {
        if (_playerStats == null) return;
        
        float normalized = _playerStats.StaminaNormalized;
        
        // Обновляем заполнение
        if (_staminaFillImage != null)
        {
            _staminaFillImage.fillAmount = normalized;
            
            // Меняем цвет при низкой стамине
            if (normalized <= _lowThreshold)
            {
                _staminaFillImage.color = _lowColor;
            }
            else
            {
                _staminaFillImage.color = _normalColor;
            }
        }
        
        // Текст
        if (_staminaText != null && _showText)
        {
            // Shows CurrentStamina rather than the normalized value; Mathf.RoundToInt sends halves
            // to the even number, so 12.5 shows 12 and 13.5 shows 14.
            _staminaText.text = Mathf.RoundToInt(_playerStats.CurrentStamina).ToString();
        }
    }
    
    private void OnBlocked()
    {
        // Показываем при блокировании
        if (_staminaContainer != null && _isHidden)
        {
            ShowStaminaBar();
        }
        
        // Resets the timer even when the bar is already visible, so blocking at full stamina
        // restarts the hide delay.
        _hideTimer = 0f;
    }
    
    private void OnStaminaExhausted()
    {
        // Показываем при исчерпании
        if (_staminaContainer != null && !_staminaContainer.activeSelf)
        {
            ShowStaminaBar();
        }
    }
    
    private void OnStaminaRecovered()
    {
        // Блокировка снята - стамина восстановлена до 50%
        Debug.Log("[StaminaUI] Стамина восстановлена до 50%");
    }
    
    private void HideStaminaBar()
    {
        if (_staminaContainer != null)
        {
            _staminaContainer.SetActive(false);
            _isHidden = true;
        }
    }
    
    private void ShowStaminaBar()
    {
        if (_staminaContainer != null)
        {
            _staminaContainer.SetActive(true);
            _isHidden = false;
        }
    }
    
    /// <summary>
    /// Changes only the container's active state and leaves _isHidden and _hideTimer as they are.
    /// </summary>
    public void SetVisibility(bool visible)
    {
        if (_staminaContainer != null)
        {
            _staminaContainer.SetActive(visible);
        }
    }
    
    public bool HideWhenFull 
    { 
        get => _hideWhenFull; 
        set => _hideWhenFull = value; 
    }
}
