/*
 * Exposes read-only game settings as static properties that forward to the GameSettingsManager
 * singleton when it exists and otherwise return fixed defaults. The instance is checked on every
 * read and nothing is cached, so values follow the manager as soon as it is available.
 */
using UnityEngine;

public static class Settings
{
    // ==================== КАМЕРА ====================
    
    /// <summary>
    /// Чувствительность мыши (0.1 - 5.0)
    /// </summary>
    public static float MouseSensitivity
    {
        // Falls back to 2 before the manager exists; this class does not clamp to the stated
        // range, so any bounds come from the manager.
        get => GameSettingsManager.Instance != null 
            ? GameSettingsManager.Instance.GetMouseSensitivity() 
            : 2f;
    }
    
    // ==================== ЗВУК ====================
    
    /// <summary>
    /// Громкость музыки (0.0 - 1.0)
    /// </summary>
    public static float MusicVolume
    {
        get => GameSettingsManager.Instance != null 
            ? GameSettingsManager.Instance.GetMusicVolume() 
            : 0.7f;
    }
    
    /// <summary>
    /// Громкость звуковых эффектов (0.0 - 1.0)
    /// </summary>
    public static float SFXVolume
    {
        get => GameSettingsManager.Instance != null 
            ? GameSettingsManager.Instance.GetSFXVolume() 
            : 0.7f;
    }
    
    /// <summary>
    /// Громкость голосов (0.0 - 1.0)
    /// </summary>
    public static float VoiceVolume
    {
        get => GameSettingsManager.Instance != null 
            ? GameSettingsManager.Instance.GetVoiceVolume() 
            : 0.7f;
    }
    
    // ==================== ГРАФИКА ====================
    
    /// <summary>
    /// Ширина экрана (например, 1920)
    /// </summary>
    public static int ResolutionWidth
    {
        // Without the manager the width comes from Screen.currentResolution, which in windowed
        // mode is the desktop resolution rather than the window size.
        get => GameSettingsManager.Instance != null 
            ? GameSettingsManager.Instance.GetResolutionWidth() 
            : Screen.currentResolution.width;
    }
    
    /// <summary>
    /// Высота экрана (например, 1080)
    /// </summary>
    public static int ResolutionHeight
    {
        get => GameSettingsManager.Instance != null 
            ? GameSettingsManager.Instance.GetResolutionHeight() 
            : Screen.currentResolution.height;
    }
    
    /// <summary>
    /// Полноэкранный режим
    /// </summary>
    public static bool Fullscreen
    {
        // Both graphics flags default to true when no manager is present.
        get => GameSettingsManager.Instance != null 
            ? GameSettingsManager.Instance.GetFullscreen() 
            : true;
    }
    
    /// <summary>
    /// Вертикальная синхронизация
    /// </summary>
    public static bool VSync
    {
        get => GameSettingsManager.Instance != null 
            ? GameSettingsManager.Instance.GetVSync() 
            : true;
    }
}
