/*
 * Computes a clamped mouse sensitivity from the static Settings.MouseSensitivity times a
 * per-object multiplier, in Start and whenever UpdateSensitivity is called.
 */
using UnityEngine;

// Настройки игрока
public class PlayerSettings : MonoBehaviour
{
    [Header("Settings")]
    [Tooltip("Множитель чувствительности (будет умножаться на Settings.MouseSensitivity)")]
    public float SensitivityMultiplier = 1f;

    [Tooltip("Минимальное значение чувствительности")]
    public float MinSensitivity = 0.1f;

    [Tooltip("Максимальное значение чувствительности")]
    public float MaxSensitivity = 10f;

    // Приватные переменные
    private float _currentSensitivity;

    void Start()
    {
        UpdateSensitivity();
    }

    // Обновление чувствительности
    public void UpdateSensitivity()
    {
        // The multiplier applies before clamping: 4 × 3 = 12 is stored as 10, and 0.5 × 0.1 = 0.05
        // as 0.1.
        _currentSensitivity = Mathf.Clamp(Settings.MouseSensitivity * SensitivityMultiplier,
            MinSensitivity, MaxSensitivity);

        Debug.Log($"[PlayerSettings] Чувствительность обновлена: {_currentSensitivity}");
    }

    // Получение текущей чувствительности
    public float GetSensitivity()
    {
        return _currentSensitivity;
    }

    public void ApplyMouseLook(Vector2 mouseDelta)
    {
    }
}
