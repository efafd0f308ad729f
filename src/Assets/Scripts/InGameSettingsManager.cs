/*
 * Runs an in-game pause menu with a settings panel. Input System actions toggle the pause state,
 * and the pause button closes it. Pausing scales time, disables player movement and look through
 * PlayerController, frees the cursor and shows the pause CanvasGroup. The settings panel swaps
 * places with the pause panel. Its sliders, dropdown and toggles send each change to
 * GameSettingsManager.Instance when it exists, otherwise straight to the AudioMixer, Screen or
 * QualitySettings. Start attaches UI listeners, then a coroutine fills the controls from stored
 * values, so changed values flow back through the same handlers.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System;
using UnityEngine.InputSystem;

// InGameSettingsManager - менеджер внутриигрового меню настроек (пауза)
// Вызывается по Esc (новая Input System) и имеет две вкладки: Основное меню паузы и Настройки
public class InGameSettingsManager : MonoBehaviour
{
    [Header("Canvas Groups")]
    [Tooltip("CanvasGroup панели паузы (главное меню паузы)")]
    public CanvasGroup PauseCanvasGroup;
    [Tooltip("CanvasGroup панели настроек")]
    public CanvasGroup SettingsCanvasGroup;

    [Header("Audio Settings")]
    [Tooltip("AudioMixer для настроек звука")]
    public AudioMixer AudioMixer;
    [Tooltip("Название параметра громкости музыки в микшере")]
    public string MusicVolumeParam = "MusicVolume";
    [Tooltip("Название параметра громкости SFX в микшере")]
    public string SFXVolumeParam = "SFXVolume";
    [Tooltip("Название параметра громкости голоса в микшере")]
    public string VoiceVolumeParam = "VoiceVolume";
    [Tooltip("Slider громкости музыки")]
    public Slider MusicVolumeSlider;
    [Tooltip("Текст громкости музыки")]
    public TextMeshProUGUI MusicVolumeText;
    [Tooltip("Slider громкости SFX")]
    public Slider SFXVolumeSlider;
    [Tooltip("Текст громкости SFX")]
    public TextMeshProUGUI SFXVolumeText;
    [Tooltip("Slider громкости голоса")]
    public Slider VoiceVolumeSlider;
    [Tooltip("Текст громкости голоса")]
    public TextMeshProUGUI VoiceVolumeText;
    [Tooltip("Image держателя слайдера музыки")]
    public Image MusicVolumeHandleImage;
    [Tooltip("Image держателя слайдера SFX")]
    public Image SFXVolumeHandleImage;
    [Tooltip("Image держателя слайдера голоса")]
    public Image VoiceVolumeHandleImage;
    [Tooltip("Спрайт обычного состояния держателя слайдера")]
    public Sprite HandleNormalSprite;
    [Tooltip("Спрайт состояния держателя слайдера при нажатии")]
    public Sprite HandlePressedSprite;

    [Header("Resolution Settings")]
    [Tooltip("Dropdown для выбора разрешения")]
    public TMP_Dropdown ResolutionDropdown;
    [Tooltip("Toggle полноэкранного режима")]
    public Toggle FullscreenToggle;
    [Tooltip("Toggle VSync")]
    public Toggle VsyncToggle;

    [Header("Mouse Settings")]
    [Tooltip("Slider чувствительности мыши")]
    public Slider MouseSensitivitySlider;
    [Tooltip("Текст чувствительности мыши")]
    public TextMeshProUGUI MouseSensitivityText;
    [Tooltip("Image держателя слайдера чувствительности")]
    public Image MouseSensitivityHandleImage;
    [Tooltip("Минимальное значение чувствительности")]
    public float MinMouseSensitivity = 0.1f;
    [Tooltip("Максимальное значение чувствительности")]
    public float MaxMouseSensitivity = 10f;

    [Header("Buttons")]
    [Tooltip("Кнопка открытия настроек в меню паузы")]
    public Button OpenSettingsButton;
    [Tooltip("Кнопка закрытия настроек (возврат в паузу)")]
    public Button CloseSettingsButton;
    [Tooltip("Кнопка закрытия паузы (возврат в игру)")]
    public Button ClosePauseButton;

    [Header("Input System (New)")]
    [Tooltip("InputActionReference для открытия/закрытия паузы")]
    public InputActionReference PauseAction;
    [Tooltip("InputActionReference для закрытия паузы (отдельное действие)")]
    public InputActionReference ClosePauseAction;

    [Header("Pause Settings")]
    [Tooltip("Использовать замедление времени при паузе")]
    public bool UseTimeScale = true;
    [Tooltip("Значение TimeScale при паузе")]
    [Range(0f, 1f)]
    public float PauseTimeScale = 0f;
    [Tooltip("Скрывать курсор при выходе из паузы")]
    public bool LockCursorOnResume = true;
    [Tooltip("Режим курсора при игре")]
    public CursorLockMode GameCursorMode = CursorLockMode.Locked;
    [Tooltip("Режим курсора при паузе")]
    public CursorLockMode PauseCursorMode = CursorLockMode.None;

    [Header("Player Reference")]
    [Tooltip("Ссылка на FPSController игрока (для блокировки ввода при паузе)")]
    public FPSController PlayerController;

    // Приватные переменные
    private Resolution[] _resolutions;
    /// <summary>
    /// Holds the time scale captured when the pause opens, restored on close, so a scale of 0.5 set
    /// before pausing comes back as 0.5 rather than 1.
    /// </summary>
    private float _previousTimeScale = 1f;
    /// <summary>
    /// Last sensitivity set by the slider or loaded; SetMouseSensitivity clamps it, while
    /// LoadAllSettings assigns the stored value directly.
    /// </summary>
    private float _currentMouseSensitivity;
    private bool _isPaused;
    /// <summary>
    /// Taken from Time.realtimeSinceStartup, which keeps running while Time.timeScale is 0, so the
    /// close guard still measures elapsed time during a frozen pause.
    /// </summary>
    private float _pauseOpenTime; // Время открытия паузы
    /// <summary>
    /// Example: pause opened at 10.00 s and a ClosePause press at 10.15 s gives 0.15 &lt; 0.2 and
    /// is ignored; a press at 10.25 s closes the pause.
    /// </summary>
    private const float MIN_PAUSE_DURATION = 0.2f; // Минимальное время паузы перед закрытием (0.2 секунды)

    void Awake()
    {
        // Настраиваем обработчики событий для изменения Image слайдера
        // Делаем это в Awake, чтобы обработчики были готовы до вызова слайдера
        SetupSliderPointerEvents(MusicVolumeSlider, MusicVolumeHandleImage);
        SetupSliderPointerEvents(SFXVolumeSlider, SFXVolumeHandleImage);
        SetupSliderPointerEvents(VoiceVolumeSlider, VoiceVolumeHandleImage);
        SetupSliderPointerEvents(MouseSensitivitySlider, MouseSensitivityHandleImage);
    }

    // Настройка обработчиков событий для изменения Image слайдера при нажатии
    private void SetupSliderPointerEvents(Slider slider, Image handleImage)
    {
        // If either reference is missing, both entries are skipped, so that slider gets no sprite
        // swap. Entries are appended, not replaced, so this must run once per slider; Awake is the
        // only caller.
        if (slider == null || handleImage == null) return;

        // An existing EventTrigger is reused, and the new entries are added after any entries it
        // already holds.
        var eventTrigger = slider.gameObject.GetComponent<EventTrigger>();
        if (eventTrigger == null)
        {
            eventTrigger = slider.gameObject.AddComponent<EventTrigger>();
        }

        // PointerDown - изменяем Image на Pressed
        EventTrigger.Entry pointerDownEntry = new EventTrigger.Entry();
        pointerDownEntry.eventID = EventTriggerType.PointerDown;
        // The lambda captures this call's handleImage, so each slider swaps only its own handle
        // even though all sliders share the same two sprites.
        pointerDownEntry.callback.AddListener((data) => { OnSliderPointerDown(handleImage); });
        eventTrigger.triggers.Add(pointerDownEntry);

        // PointerUp - возвращаем Image на Normal
        EventTrigger.Entry pointerUpEntry = new EventTrigger.Entry();
        pointerUpEntry.eventID = EventTriggerType.PointerUp;
        pointerUpEntry.callback.AddListener((data) => { OnSliderPointerUp(handleImage); });
        eventTrigger.triggers.Add(pointerUpEntry);
    }

    /// <summary>
    /// Listeners are attached here while the controls still show their scene values; stored values
    /// arrive later from LoadSettingsDelayed, and assigning them then fires these listeners.
    /// </summary>
    void Start()
    {
        // Инициализируем слайдеры громкости (только UI, без текста)
        // Текст будет обновлён в LoadAllSettings
        InitializeAudioSettings();

        // Инициализируем разрешение и производительность
        InitializeResolutionSettings();

        // Инициализируем настройки мыши
        InitializeMouseSettings();

        // Подписываемся на кнопки
        if (OpenSettingsButton != null)
            OpenSettingsButton.onClick.AddListener(OpenSettings);
        if (CloseSettingsButton != null)
            CloseSettingsButton.onClick.AddListener(CloseSettings);
        if (ClosePauseButton != null)
            ClosePauseButton.onClick.AddListener(ClosePause);

        // Прячем панели при старте
        if (PauseCanvasGroup != null)
            PauseCanvasGroup.gameObject.SetActive(false);
        if (SettingsCanvasGroup != null)
            SettingsCanvasGroup.gameObject.SetActive(false);

        // Подписываемся на Input Actions (если есть)
        SubscribeToInputActions();

        // Загружаем все настройки с задержкой, чтобы GameSettingsManager успел инициализироваться
        StartCoroutine(LoadSettingsDelayed());
    }

    // Загрузка настроек с задержкой
    private System.Collections.IEnumerator LoadSettingsDelayed()
    {
        // Ждём пока GameSettingsManager.Instance не появится (максимум 100 кадров)
        int maxWaitFrames = 100;
        // At 60 frames per second the 100-frame limit is about 1.7 s; after it the coroutine
        // carries on with local fallbacks instead of waiting indefinitely.
        int waitedFrames = 0;
        while (GameSettingsManager.Instance == null && waitedFrames < maxWaitFrames)
        {
            waitedFrames++;
            yield return null;
        }

        if (GameSettingsManager.Instance == null)
        {
            Debug.LogWarning("[InGameSettingsManager] GameSettingsManager не найден! Загружаю настройки без него.");
        }

        // Ждём ещё 0.1 секунды для гарантии инициализации всех компонентов
        yield return new WaitForSeconds(0.1f);

        // Загружаем все настройки
        Debug.Log("[InGameSettingsManager] Загрузка настроек с задержкой...");
        // This runs after the 0.1 s wait above, which counts scaled time and so does not elapse
        // while Time.timeScale is 0; until then the controls keep their scene values.
        LoadAllSettings();
    }

    /// <summary>
    /// OnEnable runs before Start, and Start subscribes again; the remove-then-add inside
    /// SubscribeToInputActions keeps one handler per action, and re-enabling restores handlers
    /// removed in OnDisable.
    /// </summary>
    void OnEnable()
    {
        SubscribeToInputActions();
    }

    void OnDisable()
    {
        // Handlers are detached here, but the actions themselves are left enabled.
        UnsubscribeFromInputActions();
    }

    // Подписка на Input Actions
    private void SubscribeToInputActions()
    {
        if (PauseAction != null && PauseAction.action != null)
        {
            // Removing first makes subscription idempotent: removing a handler that is not
            // attached does nothing, so repeated calls never stack duplicate TogglePause calls.
            PauseAction.action.performed -= OnPausePerformed;
            PauseAction.action.performed += OnPausePerformed;
            // Включаем действие, если не включено
            PauseAction.action.Enable();
        }

        if (ClosePauseAction != null && ClosePauseAction.action != null)
        {
            ClosePauseAction.action.performed -= OnClosePausePerformed;
            ClosePauseAction.action.performed += OnClosePausePerformed;
            // Включаем действие, если не включено
            ClosePauseAction.action.Enable();
        }
    }

    // Отписка от Input Actions
    private void UnsubscribeFromInputActions()
    {
        if (PauseAction != null && PauseAction.action != null)
        {
            PauseAction.action.performed -= OnPausePerformed;
        }

        if (ClosePauseAction != null && ClosePauseAction.action != null)
        {
            ClosePauseAction.action.performed -= OnClosePausePerformed;
        }
    }

    // Обработчик нажатия Pause (Escape)
    private void OnPausePerformed(InputAction.CallbackContext context)
    {
        // There is no time guard here, unlike OnClosePausePerformed, so a press while paused
        // closes the menu at once through TogglePause.
        TogglePause();
    }

    // Обработчик нажатия ClosePause (Escape)
    private void OnClosePausePerformed(InputAction.CallbackContext context)
    {
        // Закрываем только если пауза открыта
        if (_isPaused)
        {
            // Проверяем, прошло ли достаточно времени с момента открытия паузы
            float timeSincePause = Time.realtimeSinceStartup - _pauseOpenTime;
            // If one key press performs both actions to open the menu, the pause stays open in
            // either order: a close that runs first finds _isPaused false, and a close that runs
            // right after finds under 0.2 s elapsed.
            if (timeSincePause < MIN_PAUSE_DURATION)
            {
                Debug.Log($"[InGameSettingsManager] Закрытие заблокировано, прошло {timeSincePause:F3}с (мин. {MIN_PAUSE_DURATION}с)");
                return; // Игнорируем нажатие, если прошло меньше минимального времени
            }
            ClosePause();
        }
    }

    // Открытие настроек (скрывает меню паузы)
    public void OpenSettings()
    {
        // Прячем меню паузы полностью
        if (PauseCanvasGroup != null)
        {
            // All three CanvasGroup flags are cleared along with SetActive, so the group is fully
            // hidden; each show path resets all three to visible values.
            PauseCanvasGroup.alpha = 0f;
            PauseCanvasGroup.interactable = false;
            PauseCanvasGroup.blocksRaycasts = false;
            PauseCanvasGroup.gameObject.SetActive(false);
        }

        // Показываем панель настроек
        if (SettingsCanvasGroup != null)
        {
            // Opening settings leaves _isPaused, the time scale and the cursor untouched, so the
            // pause state stays as it was.
            SettingsCanvasGroup.gameObject.SetActive(true);
            SettingsCanvasGroup.alpha = 1f;
            SettingsCanvasGroup.interactable = true;
            SettingsCanvasGroup.blocksRaycasts = true;
        }
    }

    // Закрытие настроек (возвращает в меню паузы)
    public void CloseSettings()
    {
        // Прячем панель настроек
        if (SettingsCanvasGroup != null)
        {
            // This mirrors OpenSettings in reverse; the pause panel is reactivated before its
            // flags are set back to visible.
            SettingsCanvasGroup.alpha = 0f;
            SettingsCanvasGroup.interactable = false;
            SettingsCanvasGroup.blocksRaycasts = false;
            SettingsCanvasGroup.gameObject.SetActive(false);
        }

        // Показываем меню паузы
        if (PauseCanvasGroup != null)
        {
            PauseCanvasGroup.gameObject.SetActive(true);
            PauseCanvasGroup.alpha = 1f;
            PauseCanvasGroup.interactable = true;
            PauseCanvasGroup.blocksRaycasts = true;
        }
    }

    // Переключение панели настроек
    public void ToggleSettings()
    {
        // A missing SettingsCanvasGroup counts as closed, so the call goes to OpenSettings, which
        // then only hides the pause panel.
        if (SettingsCanvasGroup == null || !SettingsCanvasGroup.gameObject.activeSelf)
        {
            OpenSettings();
        }
        else
        {
            CloseSettings();
        }
    }

    // Переключение паузы
    public void TogglePause()
    {
        if (_isPaused)
            ClosePause();
        else
            OpenPause();
    }

    // Открытие паузы
    public void OpenPause()
    {
        // The early return stops _previousTimeScale from being overwritten with the paused scale;
        // without it, a second call would store 0 and closing would leave the game frozen.
        if (_isPaused) return;

        _isPaused = true;
        _pauseOpenTime = Time.realtimeSinceStartup; // Запоминаем время открытия паузы
        // The scale is captured even when UseTimeScale is false; ClosePause restores it only under
        // the same flag.
        _previousTimeScale = Time.timeScale;

        // Замедляем время, если нужно
        if (UseTimeScale)
        {
            // With the default PauseTimeScale of 0, scaled time, physics and WaitForSeconds stop,
            // while Time.realtimeSinceStartup keeps running.
            Time.timeScale = PauseTimeScale;
        }

        // Блокируем ввод игрока
        if (PlayerController != null)
        {
            // Movement and look are disabled by two separate calls, and ClosePause must reverse
            // both.
            PlayerController.SetEnabled(false);
            Debug.Log("[InGameSettingsManager] PlayerController отключён");
        }

        // Блокируем вращение камеры (отдельный метод)
        if (PlayerController != null)
        {
            PlayerController.SetLookEnabled(false);
            Debug.Log("[InGameSettingsManager] PlayerController.Look отключён");
        }

        // Включаем курсор после отключения ввода
        Cursor.lockState = PauseCursorMode;
        Cursor.visible = true;

        // Показываем меню паузы
        if (PauseCanvasGroup != null)
        {
            // By this point _isPaused, time, input and the cursor have already changed, so with no
            // group assigned the game stays paused and only the input actions can close it.
            PauseCanvasGroup.gameObject.SetActive(true);
            PauseCanvasGroup.alpha = 1f;
            PauseCanvasGroup.interactable = true;
            PauseCanvasGroup.blocksRaycasts = true;
        }
        else
        {
            Debug.LogError("[InGameSettingsManager] PauseCanvasGroup не назначен!");
        }
    }

    // Закрытие паузы
    public void ClosePause()
    {
        // Закрываем только если пауза открыта
        if (!_isPaused) return;

        // Thanks to the early return above, clicks and action callbacks on an already closed menu
        // do nothing.
        _isPaused = false;

        // Возвращаем время
        if (UseTimeScale)
        {
            // This restores the scale saved in OpenPause, such as 1, or any other value in force
            // when the pause opened.
            Time.timeScale = _previousTimeScale;
        }

        // Разблокируем ввод игрока
        if (PlayerController != null)
        {
            PlayerController.SetEnabled(true);
            Debug.Log("[InGameSettingsManager] PlayerController включён");
        }

        // Разблокируем вращение камеры
        if (PlayerController != null)
        {
            PlayerController.SetLookEnabled(true);
            Debug.Log("[InGameSettingsManager] PlayerController.Look включён");
        }

        // Восстанавливаем курсор
        if (LockCursorOnResume)
        {
            // With LockCursorOnResume false, the cursor keeps PauseCursorMode and stays visible
            // after resuming.
            Cursor.lockState = GameCursorMode;
            Cursor.visible = false;
        }

        // Прячем меню паузы ПОЛНОСТЬЮ
        if (PauseCanvasGroup != null)
        {
            PauseCanvasGroup.alpha = 0f;
            PauseCanvasGroup.interactable = false;
            PauseCanvasGroup.blocksRaycasts = false;
            PauseCanvasGroup.gameObject.SetActive(false);
        }

        // Прячем панель настроек
        if (SettingsCanvasGroup != null)
        {
            // The settings panel is hidden too, so closing the pause from settings leaves neither
            // panel showing, and the next OpenPause starts on the pause panel.
            SettingsCanvasGroup.alpha = 0f;
            SettingsCanvasGroup.interactable = false;
            SettingsCanvasGroup.blocksRaycasts = false;
            SettingsCanvasGroup.gameObject.SetActive(false);
        }
    }

    // Проверка на паузу
    public bool IsPaused => _isPaused;

    // Инициализация слайдеров громкости
    private void InitializeAudioSettings()
    {
        // Инициализируем слайдеры громкости
        if (MusicVolumeSlider != null)
        {
            // AddListener does not invoke the handler, so the slider's scene value is not sent to
            // the mixer here; only the text is set.
            MusicVolumeSlider.onValueChanged.AddListener(SetMusicVolume);
            UpdateVolumeText(MusicVolumeText, MusicVolumeSlider.value);
        }

        if (SFXVolumeSlider != null)
        {
            SFXVolumeSlider.onValueChanged.AddListener(SetSFXVolume);
            UpdateVolumeText(SFXVolumeText, SFXVolumeSlider.value);
        }

        if (VoiceVolumeSlider != null)
        {
            VoiceVolumeSlider.onValueChanged.AddListener(SetVoiceVolume);
            UpdateVolumeText(VoiceVolumeText, VoiceVolumeSlider.value);
        }
    }

    // Обновление текста громкости
    private void UpdateVolumeText(TextMeshProUGUI text, float value)
    {
        if (text != null)
        {
            // The value is treated as a 0–1 fraction, so 0.7 becomes "70%". Mathf.RoundToInt
            // rounds to the nearest integer, with .5 going to the even neighbour.
            text.text = $"{Mathf.RoundToInt(value * 100)}%";
        }
    }

    // Обработчики слайдеров громкости
    public void SetMusicVolume(float value)
    {
        // GameSettingsManager takes precedence; the mixer and MusicVolumeParam are used only when
        // no instance exists.
        if (GameSettingsManager.Instance != null)
        {
            GameSettingsManager.Instance.SetMusicVolume(value);
        }
        else if (AudioMixer != null)
        {
            // Устанавливаем значение напрямую в микшер
            float dB = (value <= 0.0001f) ? -80f : Mathf.Log10(value) * 20f;
            // The linear value becomes decibels as 20·log10(v): 1 → 0 dB, 0.5 → about −6 dB, 0.1 →
            // −20 dB. Values at or below 0.0001 map to −80 dB, which avoids log10(0), negative
            // infinity.
            AudioMixer.SetFloat(MusicVolumeParam, dB);
        }

        // Обновляем текст
        UpdateVolumeText(MusicVolumeText, value);
    }

    public void SetSFXVolume(float value)
    {
        // This follows the same manager-first, mixer-fallback order as SetMusicVolume, writing
        // SFXVolumeParam.
        if (GameSettingsManager.Instance != null)
        {
            GameSettingsManager.Instance.SetSFXVolume(value);
        }
        else if (AudioMixer != null)
        {
            float dB = (value <= 0.0001f) ? -80f : Mathf.Log10(value) * 20f;
            AudioMixer.SetFloat(SFXVolumeParam, dB);
        }

        UpdateVolumeText(SFXVolumeText, value);
    }

    public void SetVoiceVolume(float value)
    {
        if (GameSettingsManager.Instance != null)
        {
            GameSettingsManager.Instance.SetVoiceVolume(value);
        }
        else if (AudioMixer != null)
        {
            float dB = (value <= 0.0001f) ? -80f : Mathf.Log10(value) * 20f;
            AudioMixer.SetFloat(VoiceVolumeParam, dB);
        }

        // The text is updated on every path, even when neither a manager nor a mixer exists.
        UpdateVolumeText(VoiceVolumeText, value);
    }

    // Инициализация разрешений экрана
    private void InitializeResolutionSettings()
    {
        // Any exception is logged and the rest of the setup is skipped, so a dropdown failure also
        // leaves the fullscreen and VSync toggles without listeners.
        try
        {
            _resolutions = Screen.resolutions;

            if (_resolutions == null || _resolutions.Length == 0)
            {
                Debug.LogWarning("[InGameSettingsManager] Нет доступных разрешений экрана!");
                // Returning here also skips the fullscreen and VSync toggles and leaves the
                // dropdown with no listener.
                return;
            }

            if (ResolutionDropdown != null)
            {
                ResolutionDropdown.ClearOptions();

                List<string> options = new List<string>();
                int currentResolutionIndex = 0;

                for (int i = 0; i < _resolutions.Length; i++)
                {
                    Resolution res = _resolutions[i];
                    // Labels hold only width and height, so sizes listed several times in
                    // Screen.resolutions, for example at different refresh rates, give repeated
                    // labels.
                    string option = $"{res.width} x {res.height}";
                    options.Add(option);

                    // Matching ignores refresh rate and the loop does not stop, so the last entry
                    // of the current size is selected; with no match, index 0 stays selected.
                    if (res.width == Screen.currentResolution.width && res.height == Screen.currentResolution.height)
                    {
                        currentResolutionIndex = i;
                    }
                }

                ResolutionDropdown.AddOptions(options);
                // The value is set before the listener is added below, so filling the dropdown
                // does not call SetResolution.
                ResolutionDropdown.value = currentResolutionIndex;
                ResolutionDropdown.RefreshShownValue();
                ResolutionDropdown.onValueChanged.AddListener(SetResolution);
            }

            // Полноэкранный режим
            if (FullscreenToggle != null)
            {
                // Likewise, this is set before AddListener, so reading the current mode does not
                // write it back.
                FullscreenToggle.isOn = Screen.fullScreen;
                FullscreenToggle.onValueChanged.AddListener(SetFullscreen);
            }

            // VSync
            if (VsyncToggle != null)
            {
                // Any vSyncCount above zero, such as 2, shows as on; turning VSync on through
                // SetVsync without a manager sets 1.
                VsyncToggle.isOn = QualitySettings.vSyncCount > 0;
                VsyncToggle.onValueChanged.AddListener(SetVsync);
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"[InGameSettingsManager] Ошибка при инициализации разрешений: {e.Message}\n{e.StackTrace}");
        }
    }

    // Установка разрешения
    public void SetResolution(int index)
    {
        // Indexes map one-to-one onto _resolutions, because the dropdown options were built from
        // it in the same order.
        if (index < 0 || index >= _resolutions.Length) return;

        Resolution resolution = _resolutions[index];

        if (GameSettingsManager.Instance != null)
        {
            GameSettingsManager.Instance.SetResolution(resolution.width, resolution.height);
        }
        else
        {
            // The current fullscreen flag is kept when only the size changes.
            Screen.SetResolution(resolution.width, resolution.height, Screen.fullScreen);
        }
    }

    // Установка полноэкранного режима
    public void SetFullscreen(bool isFullscreen)
    {
        if (GameSettingsManager.Instance != null)
        {
            GameSettingsManager.Instance.SetFullscreen(isFullscreen);
        }
        else
        {
            Screen.fullScreen = isFullscreen;
        }
    }

    // Установка VSync
    public void SetVsync(bool vsync)
    {
        if (GameSettingsManager.Instance != null)
        {
            GameSettingsManager.Instance.SetVSync(vsync);
        }
        else
        {
            QualitySettings.vSyncCount = vsync ? 1 : 0;
        }
    }

    // Инициализация настроек мыши
    private void InitializeMouseSettings()
    {
        if (MouseSensitivitySlider != null)
        {
            // The range is set before the listener attaches, so any adjustment of the slider value
            // to the new range raises no SetMouseSensitivity call.
            MouseSensitivitySlider.minValue = MinMouseSensitivity;
            MouseSensitivitySlider.maxValue = MaxMouseSensitivity;
            MouseSensitivitySlider.onValueChanged.AddListener(SetMouseSensitivity);
        }
    }

    // Установка чувствительности мыши
    public void SetMouseSensitivity(float sensitivity)
    {
        // This clamp repeats the slider limits so direct callers get the same range: 12 becomes
        // 10, and 0.05 becomes 0.1.
        _currentMouseSensitivity = Mathf.Clamp(sensitivity, MinMouseSensitivity, MaxMouseSensitivity);
        UpdateMouseSensitivityText(_currentMouseSensitivity);

        // Применяем к контроллеру игрока
        if (PlayerController != null)
        {
            // The value is applied to the player first and then stored through the manager; with
            // no manager it lives only in _currentMouseSensitivity and the player controller.
            PlayerController.SetSensitivity(_currentMouseSensitivity);
        }

        // Сохраняем через GameSettingsManager
        if (GameSettingsManager.Instance != null)
        {
            GameSettingsManager.Instance.SetMouseSensitivity(_currentMouseSensitivity);
        }
    }

    // Обновление текста чувствительности
    private void UpdateMouseSensitivityText(float value)
    {
        if (MouseSensitivityText != null)
        {
            // Shows one decimal place, so 2.34 displays as 2.3.
            MouseSensitivityText.text = value.ToString("F1");
        }
    }

    // Получение текущей чувствительности
    public float GetMouseSensitivity()
    {
        // Falls back to the local field only when no manager exists; before any load or slider
        // change that field is 0.
        if (GameSettingsManager.Instance != null)
        {
            return GameSettingsManager.Instance.GetMouseSensitivity();
        }
        return _currentMouseSensitivity;
    }

    // Загрузка ВСЕХ настроек при запуске
    private void LoadAllSettings()
    {
        // Each assignment to a slider, toggle or dropdown value raises onValueChanged when the
        // value differs. Loading therefore runs the same setters as user input and pushes values
        // back to the manager or to the mixer, screen and quality settings.
        try
        {
            // Загружаем громкость
            if (MusicVolumeSlider != null)
            {
                // 0.7 is the fallback volume when no manager exists, shown as 70%.
                float musicVolume = GameSettingsManager.Instance != null
                    ? GameSettingsManager.Instance.GetMusicVolume()
                    : 0.7f;
                MusicVolumeSlider.value = musicVolume;
            }

            if (SFXVolumeSlider != null)
            {
                float sfxVolume = GameSettingsManager.Instance != null
                    ? GameSettingsManager.Instance.GetSFXVolume()
                    : 0.7f;
                SFXVolumeSlider.value = sfxVolume;
            }

            if (VoiceVolumeSlider != null)
            {
                float voiceVolume = GameSettingsManager.Instance != null
                    ? GameSettingsManager.Instance.GetVoiceVolume()
                    : 0.7f;
                VoiceVolumeSlider.value = voiceVolume;
            }

            // Загружаем разрешение
            if (ResolutionDropdown != null && _resolutions != null && _resolutions.Length > 0)
            {
                // Width and height fall back to the monitor's current mode; a size not found in
                // _resolutions leaves the dropdown as set during initialization.
                int currentWidth = GameSettingsManager.Instance != null
                    ? GameSettingsManager.Instance.GetResolutionWidth()
                    : Screen.currentResolution.width;
                int currentHeight = GameSettingsManager.Instance != null
                    ? GameSettingsManager.Instance.GetResolutionHeight()
                    : Screen.currentResolution.height;

                // Unlike initialization, this loop stops at the first matching size.
                for (int i = 0; i < _resolutions.Length; i++)
                {
                    if (_resolutions[i].width == currentWidth && _resolutions[i].height == currentHeight)
                    {
                        ResolutionDropdown.value = i;
                        break;
                    }
                }
            }

            // Загружаем полноэкранный режим
            if (FullscreenToggle != null)
            {
                bool isFullscreen = GameSettingsManager.Instance != null
                    ? GameSettingsManager.Instance.GetFullscreen()
                    : Screen.fullScreen;
                FullscreenToggle.isOn = isFullscreen;
            }

            // Загружаем VSync
            if (VsyncToggle != null)
            {
                bool vsync = GameSettingsManager.Instance != null
                    ? GameSettingsManager.Instance.GetVSync()
                    : QualitySettings.vSyncCount > 0;
                VsyncToggle.isOn = vsync;
            }

            // Загружаем чувствительность мыши
            if (MouseSensitivitySlider != null)
            {
                // The 0.2 fallback lies inside the default 0.1–10 range. When the slider value
                // changes, SetMouseSensitivity runs, which clamps the value and also reaches
                // PlayerController.
                _currentMouseSensitivity = GameSettingsManager.Instance != null
                    ? GameSettingsManager.Instance.GetMouseSensitivity()
                    : 0.2f;
                MouseSensitivitySlider.value = _currentMouseSensitivity;
                // Called directly because assigning an unchanged slider value raises no event,
                // which would leave the label stale.
                UpdateMouseSensitivityText(_currentMouseSensitivity);
            }
        }
        catch (Exception e)
        {
            // A failure stops the remaining loads, so later controls keep their current values.
            Debug.LogError($"[InGameSettingsManager] Ошибка при загрузке настроек: {e.Message}\n{e.StackTrace}");
        }

        // This is logged even after an exception.
        Debug.Log("[InGameSettingsManager] Загрузка завершена");
    }

    // Обработчик нажатия на слайдер - изменяем спрайт держателя
    private void OnSliderPointerDown(Image handleImage)
    {
        // A missing pressed sprite leaves the handle unchanged.
        if (handleImage != null && HandlePressedSprite != null)
        {
            handleImage.sprite = HandlePressedSprite;
        }
    }

    // Обработчик отпускания слайдера - возвращаем спрайт держателя
    private void OnSliderPointerUp(Image handleImage)
    {
        if (handleImage != null && HandleNormalSprite != null)
        {
            handleImage.sprite = HandleNormalSprite;
        }
    }

    // Очистка при уничтожении
    void OnDestroy()
    {
        // Action handlers are removed here because the referenced actions can outlive this
        // component; left attached, they would call TogglePause on a destroyed object.
        UnsubscribeFromInputActions();

        if (OpenSettingsButton != null)
            OpenSettingsButton.onClick.RemoveListener(OpenSettings);
        if (CloseSettingsButton != null)
            CloseSettingsButton.onClick.RemoveListener(CloseSettings);
        if (ClosePauseButton != null)
            ClosePauseButton.onClick.RemoveListener(ClosePause);
    }
}
