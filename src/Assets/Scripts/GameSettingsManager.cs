using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Audio;

/// <summary>
/// Центральный менеджер настроек игры
/// Управляет громкостью, ключами управления, чувствительностью мыши и разрешением
/// </summary>
public class GameSettingsManager : MonoBehaviour
{
    [Header("Audio Settings")]
    [Tooltip("AudioMixer для настроек звука")]
    public AudioMixer AudioMixer;
    [Tooltip("Название параметра громкости музыки в микшере")]
    public string MusicVolumeParam = "MusicVolume";
    [Tooltip("Название параметра громкости SFX в микшере")]
    public string SFXVolumeParam = "SFXVolume";
    [Tooltip("Название параметра громкости голоса в микшере")]
    public string VoiceVolumeParam = "VoiceVolume";

    [Header("Mouse Settings")]
    [Tooltip("Множитель чувствительности мыши")]
    public float MouseSensitivityMultiplier = 1.0f;

    [Header("Input Settings")]
    [Tooltip("InputActionAsset для сохранения переназначений")]
    public InputActionAsset InputActionAsset;

    [Header("Keys")]
    [Tooltip("Ключ для сохранения громкости музыки")]
    public string MusicVolumeKey = "MusicVolume";
    [Tooltip("Ключ для сохранения громкости SFX")]
    public string SFXVolumeKey = "SFXVolume";
    [Tooltip("Ключ для сохранения громкости голоса")]
    public string VoiceVolumeKey = "VoiceVolume";
    [Tooltip("Ключ для сохранения чувствительности мыши")]
    public string MouseSensitivityKey = "MouseSensitivity";
    [Tooltip("Ключ для сохранения разрешения")]
    public string ResolutionWidthKey = "ResolutionWidth";
    public string ResolutionHeightKey = "ResolutionHeight";
    [Tooltip("Ключ для сохранения полноэкранного режима")]
    public string FullscreenKey = "Fullscreen";
    [Tooltip("Ключ для сохранения VSync")]
    public string VSyncKey = "VSync";

    [Tooltip("Название карты действий (например, 'Player')")]
    public string ActionMapName = "Player";

    // Singleton
    private static GameSettingsManager _instance;
    public static GameSettingsManager Instance => _instance;

    private void Awake()
    {
        // A second copy is destroyed before it can reload and reapply settings over the live
        // instance.
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }

        _instance = this;
        // The instance survives scene loads, so Awake and LoadAllSettings run once per play
        // session.
        DontDestroyOnLoad(gameObject);

        // Загружаем настройки при старте
        LoadAllSettings();
    }

    private void Start()
    {
        // AudioMixer не принимает значения, заданные в Awake, поэтому громкость применяем ещё раз здесь
        if (AudioMixer != null)
        {
            SetMusicVolume(GetMusicVolume());
            SetSFXVolume(GetSFXVolume());
            SetVoiceVolume(GetVoiceVolume());
        }
    }

    #region Audio Methods

    /// <summary>
    /// Устанавливает громкость музыки (0-1)
    /// </summary>
    public void SetMusicVolume(float volume)
    {
        volume = Mathf.Clamp01(volume);
        // Prefs get the clamped value before the mixer check, so the volume is kept even when no
        // mixer is assigned.
        PlayerPrefs.SetFloat(MusicVolumeKey, volume);

        // Clamped 0..1 maps to -80..0 dB: 1 gives 0 dB, 0.7 gives about -3.1 dB, 0.5 gives about
        // -6 dB. Anything at or below 0.0001 becomes -80 dB, because Log10(0) would be negative
        // infinity.
        if (AudioMixer != null)
        {
            // Конвертируем линейную громкость в децибелы для AudioMixer
            float dB = volume <= 0.0001f ? -80f : Mathf.Log10(volume) * 20f;
            AudioMixer.SetFloat(MusicVolumeParam, dB);
        }
    }

    /// <summary>
    /// Получает сохраненную громкость музыки
    /// </summary>
    public float GetMusicVolume()
    {
        return PlayerPrefs.GetFloat(MusicVolumeKey, 0.7f);
    }

    /// <summary>
    /// Устанавливает громкость SFX (0-1)
    /// </summary>
    public void SetSFXVolume(float volume)
    {
        volume = Mathf.Clamp01(volume);
        PlayerPrefs.SetFloat(SFXVolumeKey, volume);

        if (AudioMixer != null)
        {
            float dB = volume <= 0.0001f ? -80f : Mathf.Log10(volume) * 20f;
            AudioMixer.SetFloat(SFXVolumeParam, dB);
        }
    }

    /// <summary>
    /// Получает сохраненную громкость SFX
    /// </summary>
    public float GetSFXVolume()
    {
        return PlayerPrefs.GetFloat(SFXVolumeKey, 0.7f);
    }

    /// <summary>
    /// Устанавливает громкость голоса (0-1)
    /// </summary>
    public void SetVoiceVolume(float volume)
    {
        volume = Mathf.Clamp01(volume);
        PlayerPrefs.SetFloat(VoiceVolumeKey, volume);

        if (AudioMixer != null)
        {
            float dB = volume <= 0.0001f ? -80f : Mathf.Log10(volume) * 20f;
            AudioMixer.SetFloat(VoiceVolumeParam, dB);
        }
    }

    /// <summary>
    /// Получает сохраненную громкость голоса
    /// </summary>
    public float GetVoiceVolume()
    {
        return PlayerPrefs.GetFloat(VoiceVolumeKey, 0.7f);
    }

    #endregion

    #region Mouse Settings Methods

    /// <summary>
    /// Устанавливает чувствительность мыши
    /// </summary>
    public void SetMouseSensitivity(float sensitivity)
    {
        // The value is not clamped, so zero or negative values are stored as given.
        PlayerPrefs.SetFloat(MouseSensitivityKey, sensitivity);
        MouseSensitivityMultiplier = sensitivity;
    }

    /// <summary>
    /// Получает сохраненную чувствительность мыши
    /// </summary>
    public float GetMouseSensitivity()
    {
        // The 0.2 fallback differs from the 1.0 field default. LoadAllSettings replaces the field
        // with 0.2 when nothing is stored.
        return PlayerPrefs.GetFloat(MouseSensitivityKey, 0.2f);
    }

    #endregion

    #region Screen Settings Methods

    /// <summary>
    /// Устанавливает разрешение экрана
    /// </summary>
    public void SetResolution(int width, int height)
    {
        PlayerPrefs.SetInt(ResolutionWidthKey, width);
        PlayerPrefs.SetInt(ResolutionHeightKey, height);
        // This uses the current fullscreen state, not the saved one. LoadAllSettings applies the
        // saved fullscreen flag right after this call.
        Screen.SetResolution(width, height, Screen.fullScreen);
    }

    /// <summary>
    /// Получает сохраненную ширину разрешения
    /// </summary>
    public int GetResolutionWidth()
    {
        // With nothing stored, this falls back to the monitor's current mode. The first load then
        // stores that size through SetResolution.
        return PlayerPrefs.GetInt(ResolutionWidthKey, Screen.currentResolution.width);
    }

    /// <summary>
    /// Получает сохраненную высоту разрешения
    /// </summary>
    public int GetResolutionHeight()
    {
        return PlayerPrefs.GetInt(ResolutionHeightKey, Screen.currentResolution.height);
    }

    /// <summary>
    /// Устанавливает полноэкранный режим
    /// </summary>
    public void SetFullscreen(bool fullscreen)
    {
        PlayerPrefs.SetInt(FullscreenKey, fullscreen ? 1 : 0);
        Screen.fullScreen = fullscreen;
    }

    /// <summary>
    /// Получает сохраненный режим полноэкранного отображения
    /// </summary>
    public bool GetFullscreen()
    {
        return PlayerPrefs.GetInt(FullscreenKey, 1) == 1;
    }

    /// <summary>
    /// Устанавливает VSync
    /// </summary>
    public void SetVSync(bool vsync)
    {
        PlayerPrefs.SetInt(VSyncKey, vsync ? 1 : 0);
        // 1 waits for every vertical blank, and 0 turns sync off.
        QualitySettings.vSyncCount = vsync ? 1 : 0;
    }

    /// <summary>
    /// Получает сохраненный режим VSync
    /// </summary>
    public bool GetVSync()
    {
        return PlayerPrefs.GetInt(VSyncKey, 1) == 1;
    }

    #endregion

    #region Save/Load All Settings

    /// <summary>
    /// Загружает все сохраненные настройки
    /// </summary>
    public void LoadAllSettings()
    {
        // Применяем аудио настройки
        if (AudioMixer != null)
        {
            SetMusicVolume(GetMusicVolume());
            SetSFXVolume(GetSFXVolume());
            SetVoiceVolume(GetVoiceVolume());
        }

        // Применяем настройки мыши
        MouseSensitivityMultiplier = GetMouseSensitivity();

        // Применяем настройки экрана
        SetResolution(GetResolutionWidth(), GetResolutionHeight());
        SetFullscreen(GetFullscreen());
        SetVSync(GetVSync());

        // Применяем переназначения клавиш
        LoadInputSettings();

        Debug.Log("[GameSettingsManager] Все настройки загружены и применены");
    }

    /// <summary>
    /// Сохраняет все переназначения клавиш
    /// </summary>
    public void SaveInputSettings(InputActionMap actionMap)
    {
        // A null map returns without flushing PlayerPrefs to disk.
        if (actionMap == null) return;

        foreach (InputAction action in actionMap.actions)
        {
            for (int i = 0; i < action.bindings.Count; i++)
            {
                InputBinding binding = action.bindings[i];
                if (!string.IsNullOrEmpty(binding.effectivePath))
                {
                    // Сохраняем originalPath (effectivePath) и name для более надежного восстановления
                    string bindingName = !string.IsNullOrEmpty(binding.name) ? binding.name : 
                                         (!string.IsNullOrEmpty(binding.path) ? binding.path : $"binding_{i}");
                    
                    // Keys combine the action name and binding index but not the map name.
                    // Reordering bindings in the asset makes saved paths land on a different
                    // binding.
                    PlayerPrefs.SetString($"Input_{action.name}_{i}_name", bindingName);
                    PlayerPrefs.SetString($"Input_{action.name}_{i}", binding.effectivePath);
                }
            }
        }
        // This writes to disk right away. The other setters only change PlayerPrefs in memory
        // until SaveAllSettings runs.
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Загружает сохраненные переназначения клавиш
    /// </summary>
    public void LoadInputSettings()
    {
        // Loading reads only the map named ActionMapName, while saving accepts any map passed in.
        if (InputActionAsset == null) return;

        InputActionMap actionMap = InputActionAsset.FindActionMap(ActionMapName);
        if (actionMap == null) return;

        foreach (InputAction action in actionMap.actions)
        {
            for (int i = 0; i < action.bindings.Count; i++)
            {
                string key = $"Input_{action.name}_{i}";
                string nameKey = $"Input_{action.name}_{i}_name";

                // Bindings without a saved key keep whatever override they already have.
                if (PlayerPrefs.HasKey(key))
                {
                    string path = PlayerPrefs.GetString(key);
                    
                    // Создаем override binding с правильным путем
                    InputBinding overrideBinding = new InputBinding
                    {
                        overridePath = path
                    };
                    
                    // Восстанавливаем имя binding если оно было сохранено
                    if (PlayerPrefs.HasKey(nameKey))
                    {
                        overrideBinding.name = PlayerPrefs.GetString(nameKey);
                    }
                    
                    action.ApplyBindingOverride(i, overrideBinding);
                }
            }
        }
    }

    /// <summary>
    /// Сбрасывает все настройки к значениям по умолчанию
    /// </summary>
    public void ResetToDefaults()
    {
        // This wipes every PlayerPrefs key in the project, not only the keys named on this
        // component.
        PlayerPrefs.DeleteAll();

        // Снимаем переназначения клавиш: сохранённых больше нет, возвращаем управление по умолчанию
        InputActionMap actionMap = InputActionAsset != null ? InputActionAsset.FindActionMap(ActionMapName) : null;
        if (actionMap != null)
        {
            foreach (InputAction action in actionMap.actions)
            {
                // Needed because LoadInputSettings only adds overrides from saved keys. Overrides
                // already applied would stay after the wipe without this.
                action.RemoveAllBindingOverrides();
            }
        }

        // The setters called here write the defaults back into PlayerPrefs, so after a reset the
        // keys exist again with default values.
        LoadAllSettings();
        Debug.Log("[GameSettingsManager] Настройки сброшены к значениям по умолчанию");
    }

    /// <summary>
    /// Сохраняет все изменения настроек в PlayerPrefs
    /// </summary>
    public void SaveAllSettings()
    {
        PlayerPrefs.Save();
        Debug.Log("[GameSettingsManager] Настройки сохранены");
    }

    #endregion
}
