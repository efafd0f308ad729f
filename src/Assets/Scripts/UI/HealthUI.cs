/*
 * Shows the player's health as a filled image and an optional current/max text, switching the fill
 * colour at a low-health threshold. Awake finds a PlayerStats in the scene and subscribes to its
 * health-change event, and OnDestroy unsubscribes. Start draws the initial state, so the bar is
 * correct before any change is reported.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Простой UI для отображения здоровья игрока
/// </summary>
public class HealthUI : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Image _healthFillImage; // Полоска здоровья (fill)
    [SerializeField] private TextMeshProUGUI _healthText; // Текст с числом HP
    [SerializeField] private GameObject _healthContainer; // Контейнер для скрытия/показа

    [Header("Settings")]
    [SerializeField] private bool _showText = true;
    
    [Header("Colors")]
    [SerializeField] private Color _normalColor = new Color(0.8f, 0.2f, 0.2f);
    [SerializeField] private Color _lowColor = new Color(0.9f, 0.1f, 0.1f);
    [SerializeField] private float _lowThreshold = 0.25f;
    
    private PlayerStats _playerStats;
    
    private void Awake()
    {
        // Находим PlayerStats на игроке
        _playerStats = FindObjectOfType<PlayerStats>();
        
        if (_playerStats != null)
        {
            Debug.Log($"[HealthUI] Найден PlayerStats: {_playerStats.gameObject.name}");
            _playerStats.OnHealthChanged.AddListener(UpdateHealthUI);
            Debug.Log("[HealthUI] Подписан на OnHealthChanged");
        }
        else
        {
            Debug.LogError("[HealthUI] PlayerStats не найден в сцене!");
        }
        
        if (_healthFillImage != null)
        {
            _healthFillImage.color = _normalColor;
        }
    }

    private void OnDestroy()
    {
        if (_playerStats != null)
        {
            _playerStats.OnHealthChanged.RemoveListener(UpdateHealthUI);
        }
    }

    private void Start()
    {
        // Drawn once here because the subscription only reports later changes.
        UpdateHealthUI();
    }
    
    /// <summary>
    /// Обновляет полоску здоровья
    /// </summary>
    private void UpdateHealthUI()
    {
        if (_playerStats == null)
        {
            Debug.LogWarning("[HealthUI] UpdateHealthUI вызван, но PlayerStats null!");
            return;
        }
        
        // The listener takes no arguments and rereads all values from PlayerStats, so it behaves
        // the same from Start and from the event.
        float healthNormalized = _playerStats.HealthNormalized;
        
        Debug.Log($"[HealthUI] Обновление UI: HP={_playerStats.CurrentHealth}/{_playerStats.MaxHealth}, fill={healthNormalized}");
        
        // Обновляем Image.fillAmount
        if (_healthFillImage != null)
        {
            _healthFillImage.fillAmount = healthNormalized;
            
            // Меняем цвет при низком здоровье
            if (healthNormalized <= _lowThreshold)
            {
                _healthFillImage.color = _lowColor;
            }
            else
            {
                _healthFillImage.color = _normalColor;
            }
        }
        
        // Обновляем текст
        if (_healthText != null && _showText)
        {
            // Values are rounded for display, so 37.4 of 100 shows as 37/100; when _showText is
            // off the text keeps its last value.
            _healthText.text = $"{Mathf.RoundToInt(_playerStats.CurrentHealth)}/{Mathf.RoundToInt(_playerStats.MaxHealth)}";
        }
    }
    
    /// <summary>
    /// Скрывает/показывает UI здоровья
    /// </summary>
    public void SetVisibility(bool visible)
    {
        if (_healthContainer != null)
        {
            _healthContainer.SetActive(visible);
        }
    }
}
