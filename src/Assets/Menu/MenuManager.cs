/*
 * Runs a game's main menu: it cross-fades four CanvasGroup windows, wires the settings controls
 * (three volume sliders, resolution, fullscreen, VSync, mouse sensitivity) and lets the player
 * rebind keys in one Input System action map. Awake builds everything in a fixed order: windows
 * hidden, main menu shown, listeners added, saved values loaded, rebind panel hidden. Listeners
 * must exist before loading, because assigning a slider, toggle or dropdown value fires them. Each
 * setter forwards to GameSettingsManager.Instance when it exists and otherwise changes the mixer,
 * Screen or QualitySettings itself. Rebinding shares the _currentRebinding* fields across two
 * paths: simple actions use the Input System's interactive rebinding, and composite parts are
 * polled each frame from Update.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;
using TMPro;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Interactions;
using UnityEngine.InputSystem.Utilities;
using UnityEngine.SceneManagement;

public class MenuManager : MonoBehaviour
{
    // Ссылки на окна (CanvasGroup)
    [Header("Окна")]
    [Tooltip("CanvasGroup главного меню")]
    public CanvasGroup MainMenuCanvas;

    [Tooltip("CanvasGroup настроек")]
    public CanvasGroup SettingsCanvas;

    [Tooltip("CanvasGroup новой игры")]
    public CanvasGroup NewGameCanvas;

    [Tooltip("CanvasGroup выхода из игры")]
    public CanvasGroup ExitGameCanvas;

    // Slider'ы для громкости
    [Header("Audio Settings")]
    [Tooltip("AudioMixer для настроек звука")]
    public AudioMixer AudioMixer;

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

    // Настройки разрешения экрана
    [Header("Resolution Settings")]
    [Tooltip("Dropdown для выбора разрешения")]
    public TMP_Dropdown ResolutionDropdown;

    [Tooltip("Toggle полноэкранного режима")]
    public Toggle FullscreenToggle;

    [Tooltip("Toggle VSync")]
    public Toggle VsyncToggle;

    // Настройки мыши
    [Header("Mouse Settings")]
    [Tooltip("Slider чувствительности мыши")]
    public Slider MouseSensitivitySlider;

    [Tooltip("Текст чувствительности мыши")]
    public TextMeshProUGUI MouseSensitivityText;

    [Tooltip("Image держателя слайдера чувствительности")]
    public Image MouseSensitivityHandleImage;

    /// <summary>
    /// Becomes the slider's minimum in InitializeResolutionSettings and the lower clamp bound in
    /// SetMouseSensitivity; the maximum below plays the same two roles.
    /// </summary>
    [Tooltip("Минимальное значение чувствительности")]
    public float MinMouseSensitivity = 0.1f;

    [Tooltip("Максимальное значение чувствительности")]
    public float MaxMouseSensitivity = 10f;

    // Настройки управления
    [Header("Input Action Map Name")]
    [Tooltip("Название карты действий (например, 'Player')")]
    public string ActionMapName = "Player";

    [Header("Input Settings")]
    [Tooltip("InputActionAsset с действиями")]
    public InputActionAsset InputActionAsset;

    /// <summary>
    /// ReloadBindings is called on this controller after input settings are saved and after they
    /// are loaded, so the player object picks up changed keys.
    /// </summary>
    [Tooltip("Ссылка на FPSController игрока (для применения настроек)")]
    public FPSController PlayerController;

    [Tooltip("Контейнер для кнопок переназначения (родитель)")]
    public Transform RebindButtonsContainer;

    [Tooltip("Префаб кнопки переназначения клавиши")]
    public GameObject RebindButtonPrefab;

    // Input Action Names (названия действий в Map)
    [Header("Input Actions Names")]
    public string MoveForwardAction = "Move/Forward";
    /// <summary>
    /// A name with a slash is split as Action/Part. The text before the first slash names the
    /// action, and the last segment names a composite part: "Move/Backward" targets the part
    /// "Backward" of action "Move". Names without a slash are looked up whole and rebound
    /// interactively.
    /// </summary>
    public string MoveBackwardAction = "Move/Backward";
    public string MoveLeftAction = "Move/Left";
    public string MoveRightAction = "Move/Right";
    public string InteractAction = "Interact";
    public string ToggleHintsAction = "ToggleHints";
    public string BlockAction = "Block";
    public string MainAttackAction = "MainAttack";
    public string SecondaryAttackAction = "SecondaryAttack";
    public string JumpAction = "Jump";
    
    // UI Кнопки для управления
    [Header("Input UI References")]
    public Button MoveForwardButton;
    public Button MoveBackwardButton;
    public Button MoveLeftButton;
    public Button MoveRightButton;
    public Button InteractButton;
    public Button ToggleHintsButton;
    public Button BlockButton;
    public Button MainAttackButton;
    public Button SecondaryAttackButton;
    public Button JumpButton;
    
    // Панель переназначения
    [Header("Rebind Panel")]
    [Tooltip("CanvasGroup панели переназначения")]
    public CanvasGroup RebindPanelCanvasGroup;
    
    [Tooltip("Текст с инструкцией на панели")]
    public TextMeshProUGUI RebindPanelText;
    
    // Звуки переназначения
    [Header("Audio")]
    [Tooltip("AudioSource для звука переназначения клавиши")]
    public AudioSource RebindAudioSource;
    
    [Tooltip("Звук успешного переназначения клавиши")]
    public AudioClip RebindSuccessSound;
    
    [Tooltip("Звук отмены переназначения")]
    public AudioClip RebindCancelSound;

    // Параметры перехода между окнами
    [Header("Настройки")]
    [Tooltip("Длительность плавного перехода (секунды)")]
    [Range(0.1f, 2f)]
    public float FadeDuration = 0.3f;

    // Unity Event
    [Header("Unity Events")]
    public UnityEvent OnMainMenuOpen = new UnityEvent();
    public UnityEvent OnSettingsOpen = new UnityEvent();
    public UnityEvent OnNewGameOpen = new UnityEvent();
    public UnityEvent OnExitGameOpen = new UnityEvent();

    // Внутренние переменные
    private CanvasGroup _currentCanvas;
    /// <summary>
    /// Together with _currentCanvas, this field describes a fade: _currentCanvas is the visible
    /// window and _targetCanvas is the one fading in, which replaces _currentCanvas when the fade
    /// ends.
    /// </summary>
    private CanvasGroup _targetCanvas;
    /// <summary>
    /// While true, SwitchToCanvas ignores new requests, so only one fade runs at a time.
    /// </summary>
    private bool _isSwitching;
    /// <summary>
    /// Seconds elapsed in the running fade, reset to zero by SwitchToCanvas and advanced by
    /// Time.deltaTime in Update.
    /// </summary>
    private float _fadeTimer;
    private bool _isFadingIn;
    
    // Настройки звука
    [Tooltip("Название параметра громкости музыки в микшере")]
    public string MusicVolumeParam = "MusicVolume";
    
    /// <summary>
    /// These exposed mixer parameter names, together with MusicVolumeParam above, are read once in
    /// InitializeAudioSettings and written by the fallback branch of each volume setter.
    /// </summary>
    [Tooltip("Название параметра громкости SFX в микшере")]
    public string SFXVolumeParam = "SFXVolume";
    
    [Tooltip("Название параметра громкости голоса в микшере")]
    public string VoiceVolumeParam = "VoiceVolume";
    
    // Настройки управления
    private InputActionMap _inputActionMap;
    /// <summary>
    /// Guards StartRebinding so that a second button click cannot start another rebind while one is
    /// waiting for a key.
    /// </summary>
    private bool _isRebinding;
    /// <summary>
    /// For a composite part this holds the parent action (for example "Move"), not a separate
    /// action for the part.
    /// </summary>
    private InputAction _currentRebindingAction;
    /// <summary>
    /// For a composite part this becomes the index of the matching part inside the parent's
    /// bindings. If no part's name matches, it stays -1, and CompleteManualRebinding then cancels
    /// instead of writing an override.
    /// </summary>
    private int _currentRebindingBindingIndex = -1; // -1 если не составное действие
    private Button _currentRebindingButton;
    private TextMeshProUGUI _currentRebindingText;
    /// <summary>
    /// A non-null value selects the manual path: Update polls the keyboard only while this is set.
    /// The interactive path clears it.
    /// </summary>
    private string _currentRebindingCompositeName;
    /// <summary>
    /// An absolute deadline in Time.time, set five seconds ahead by StartManualRebinding and
    /// checked each frame by UpdateManualRebinding.
    /// </summary>
    private float _rebindTimeout;
    
    // Кэш для текстовых компонентов кнопок
    private Dictionary<Button, TextMeshProUGUI> _buttonTextCache = new Dictionary<Button, TextMeshProUGUI>();
    
    // Настройки мыши
    private float _currentMouseSensitivity = 2f;
    
    // Настройки разрешения экрана
    private Resolution[] _resolutions;

    /// <summary>
    /// The order of steps matters here. The audio and mouse listeners are added before values are
    /// assigned, so loading a value also applies it. SetupRebindButton fills _buttonTextCache
    /// before LoadSettings, which is what lets LoadInputSettings refresh the button labels. The
    /// rebind panel is hidden last.
    /// </summary>
    private void Awake()
    {
        // Инициализация CanvasGroup - все окна выключены по умолчанию
        InitializeCanvasGroup(MainMenuCanvas);
        InitializeCanvasGroup(SettingsCanvas);
        InitializeCanvasGroup(NewGameCanvas);
        InitializeCanvasGroup(ExitGameCanvas);

        // Включаем главное меню
        if (MainMenuCanvas != null)
        {
            MainMenuCanvas.alpha = 1f;
            MainMenuCanvas.interactable = true;
            MainMenuCanvas.blocksRaycasts = true;
            _currentCanvas = MainMenuCanvas;
        }

        // Инициализация настроек звука
        InitializeAudioSettings();

        // Инициализация настроек разрешения
        InitializeResolutionSettings();

        // Инициализация настроек управления
        InitializeInputSettings();

        // Загрузка сохранённых настроек
        LoadSettings();
        
        // Инициализация панели переназначения
        InitializeRebindPanel();
    }
    
    /// <summary>
    /// Unlike the windows, the rebind panel is deactivated as well as made transparent;
    /// ShowRebindPanel reactivates it.
    /// </summary>
    private void InitializeRebindPanel()
    {
        if (RebindPanelCanvasGroup != null)
        {
            RebindPanelCanvasGroup.alpha = 0f;
            RebindPanelCanvasGroup.interactable = false;
            RebindPanelCanvasGroup.blocksRaycasts = false;
            RebindPanelCanvasGroup.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Windows stay active and are hidden only through alpha, interactable and blocksRaycasts, so
    /// the fade in Update only has to change those three properties.
    /// </summary>
    private void InitializeCanvasGroup(CanvasGroup canvas)
    {
        if (canvas != null)
        {
            canvas.alpha = 0f;
            canvas.interactable = false;
            canvas.blocksRaycasts = false;
            canvas.gameObject.SetActive(true); // Объект активен, но невидим через alpha
        }
    }

    /// <summary>
    /// The same steps run for each slider that is present: add the setter as a listener, add the
    /// handle-sprite triggers, read the mixer's decibel value into the slider as a linear 0–1
    /// value, then show the percentage. The listener is already attached when the value is
    /// assigned, so a changed value also runs the setter.
    /// </summary>
    private void InitializeAudioSettings()
    {
        // MusicVolumeSlider - setup
        if (MusicVolumeSlider != null)
        {
            MusicVolumeSlider.onValueChanged.AddListener(SetMusicVolume);
            SetupSliderPointerEvents(MusicVolumeSlider, MusicVolumeHandleImage);
            
            if (AudioMixer != null)
            {
                AudioMixer.GetFloat(MusicVolumeParam, out float volume);
                // This converts decibels to a linear gain: 0 dB gives 1, -20 dB gives 0.1 and -80
                // dB gives 0.0001.
                MusicVolumeSlider.value = Mathf.Pow(10, volume / 20);
            }
            UpdateVolumeText(MusicVolumeText, MusicVolumeSlider.value);
        }

        // SFXVolumeSlider - setup
        if (SFXVolumeSlider != null)
        {
            SFXVolumeSlider.onValueChanged.AddListener(SetSFXVolume);
            SetupSliderPointerEvents(SFXVolumeSlider, SFXVolumeHandleImage);
            
            if (AudioMixer != null)
            {
                AudioMixer.GetFloat(SFXVolumeParam, out float volume);
                SFXVolumeSlider.value = Mathf.Pow(10, volume / 20);
            }
            UpdateVolumeText(SFXVolumeText, SFXVolumeSlider.value);
        }

        // VoiceVolumeSlider - setup
        if (VoiceVolumeSlider != null)
        {
            VoiceVolumeSlider.onValueChanged.AddListener(SetVoiceVolume);
            SetupSliderPointerEvents(VoiceVolumeSlider, VoiceVolumeHandleImage);
            
            if (AudioMixer != null)
            {
                AudioMixer.GetFloat(VoiceVolumeParam, out float volume);
                VoiceVolumeSlider.value = Mathf.Pow(10, volume / 20);
            }
            UpdateVolumeText(VoiceVolumeText, VoiceVolumeSlider.value);
        }
    }
    
    /// <summary>
    /// Reuses an EventTrigger already on the slider or adds one, then appends a PointerDown entry
    /// and a PointerUp entry. Entries are appended, not replaced, so calling this twice for the
    /// same slider runs each swap twice. Nothing happens if either argument is missing.
    /// </summary>
    private void SetupSliderPointerEvents(Slider slider, Image handleImage)
    {
        if (slider == null || handleImage == null) return;
        
        EventTrigger trigger = slider.gameObject.GetComponent<EventTrigger>();
        if (trigger == null)
            trigger = slider.gameObject.AddComponent<EventTrigger>();
        
        // PointerDown
        EventTrigger.Entry pointerDownEntry = new EventTrigger.Entry();
        pointerDownEntry.eventID = EventTriggerType.PointerDown;
        // Each lambda captures its own handleImage, so pressing one slider swaps only that
        // slider's handle sprite.
        pointerDownEntry.callback.AddListener((data) => { OnSliderPointerDown(handleImage); });
        trigger.triggers.Add(pointerDownEntry);
        
        // PointerUp
        EventTrigger.Entry pointerUpEntry = new EventTrigger.Entry();
        pointerUpEntry.eventID = EventTriggerType.PointerUp;
        pointerUpEntry.callback.AddListener((data) => { OnSliderPointerUp(handleImage); });
        trigger.triggers.Add(pointerUpEntry);
    }
    
    /// <summary>
    /// Shows a linear 0–1 volume as a whole percentage: 0.42 becomes "42%".
    /// </summary>
    private void UpdateVolumeText(TextMeshProUGUI text, float value)
    {
        if (text != null)
        {
            text.text = $"{Mathf.RoundToInt(value * 100)}%";
        }
    }

    /// <summary>
    /// The manager takes precedence. The mixer is written directly only when there is no manager
    /// instance, and the label updates either way. This runs both from the slider's listener and
    /// from the loaders.
    /// </summary>
    public void SetMusicVolume(float value)
    {
        // Используем GameSettingsManager
        if (GameSettingsManager.Instance != null)
        {
            GameSettingsManager.Instance.SetMusicVolume(value);
        }
        else if (AudioMixer != null)
        {
            // Fallback: прямое изменение AudioMixer
            float dbValue = value <= 0.0001f ? -80f : Mathf.Log10(value) * 20;
            // Converts the linear value to decibels: 0.1 gives -20 dB and 1 gives 0 dB. Values at
            // or below 0.0001 are pinned to -80 dB, which also keeps Log10 away from zero.
            AudioMixer.SetFloat(MusicVolumeParam, dbValue);
        }
        UpdateVolumeText(MusicVolumeText, value);
    }

    /// <summary>
    /// Same flow as SetMusicVolume, for the SFX slider and its mixer parameter.
    /// </summary>
    public void SetSFXVolume(float value)
    {
        // Используем GameSettingsManager
        if (GameSettingsManager.Instance != null)
        {
            GameSettingsManager.Instance.SetSFXVolume(value);
        }
        else if (AudioMixer != null)
        {
            // Fallback: прямое изменение AudioMixer
            float dbValue = value <= 0.0001f ? -80f : Mathf.Log10(value) * 20;
            AudioMixer.SetFloat(SFXVolumeParam, dbValue);
        }
        UpdateVolumeText(SFXVolumeText, value);
    }

    /// <summary>
    /// Same flow as SetMusicVolume, for the voice slider and its mixer parameter.
    /// </summary>
    public void SetVoiceVolume(float value)
    {
        // Используем GameSettingsManager
        if (GameSettingsManager.Instance != null)
        {
            GameSettingsManager.Instance.SetVoiceVolume(value);
        }
        else if (AudioMixer != null)
        {
            // Fallback: прямое изменение AudioMixer
            float dbValue = value <= 0.0001f ? -80f : Mathf.Log10(value) * 20;
            AudioMixer.SetFloat(VoiceVolumeParam, dbValue);
        }
        UpdateVolumeText(VoiceVolumeText, value);
    }

    /// <summary>
    /// Copies Screen.resolutions into _resolutions, and each dropdown index maps to the entry at
    /// the same position there. SetResolution and the saved "ResolutionIndex" both rely on that
    /// position. Mouse sensitivity setup also lives here.
    /// </summary>
    private void InitializeResolutionSettings()
    {
        // Получаем доступные разрешения
        _resolutions = Screen.resolutions;
        
        if (ResolutionDropdown != null)
        {
            ResolutionDropdown.ClearOptions();
            List<string> options = new List<string>();
            int currentResolutionIndex = 0;
            
            for (int i = 0; i < _resolutions.Length; i++)
            {
                Resolution res = _resolutions[i];
                string option = $"{res.width} x {res.height}";
                options.Add(option);
                
                // Only width and height are compared. If several entries match the current size,
                // the last one wins; if none match, the index stays 0.
                if (res.width == Screen.currentResolution.width && 
                    res.height == Screen.currentResolution.height)
                {
                    currentResolutionIndex = i;
                }
            }
            
            ResolutionDropdown.AddOptions(options);
            // The value is assigned before the listener is added, so filling the dropdown does not
            // call SetResolution. The toggles below follow the same order.
            ResolutionDropdown.value = currentResolutionIndex;
            ResolutionDropdown.RefreshShownValue();
            ResolutionDropdown.onValueChanged.AddListener(SetResolution);
        }
        
        if (FullscreenToggle != null)
        {
            FullscreenToggle.isOn = Screen.fullScreen;
            FullscreenToggle.onValueChanged.AddListener(SetFullscreen);
        }
        
        if (VsyncToggle != null)
        {
            VsyncToggle.isOn = QualitySettings.vSyncCount > 0;
            VsyncToggle.onValueChanged.AddListener(SetVsync);
        }

        // Mouse Sensitivity
        if (MouseSensitivitySlider != null)
        {
            // The range is set before the value, so a stored value outside the range is clamped by
            // the slider itself.
            MouseSensitivitySlider.minValue = MinMouseSensitivity;
            MouseSensitivitySlider.maxValue = MaxMouseSensitivity;
            MouseSensitivitySlider.onValueChanged.AddListener(SetMouseSensitivity);
            SetupSliderPointerEvents(MouseSensitivitySlider, MouseSensitivityHandleImage);
            
            // Загружаем из PlayerPrefs напрямую, так как GameSettingsManager может ещё не загрузиться
            if (PlayerPrefs.HasKey("MouseSensitivity"))
            {
                _currentMouseSensitivity = PlayerPrefs.GetFloat("MouseSensitivity");
            }
            // The listener is already attached, so if this changes the slider's value,
            // SetMouseSensitivity runs and forwards the value to the manager.
            MouseSensitivitySlider.value = _currentMouseSensitivity;
            UpdateMouseSensitivityText(_currentMouseSensitivity);
        }
    }

    /// <summary>
    /// Out-of-range indexes are ignored. The manager receives only width and height, while the
    /// direct fallback keeps the current fullscreen state.
    /// </summary>
    public void SetResolution(int index)
    {
        if (index < 0 || index >= _resolutions.Length) return;
        
        Resolution selectedResolution = _resolutions[index];
        
        // Используем GameSettingsManager
        if (GameSettingsManager.Instance != null)
        {
            GameSettingsManager.Instance.SetResolution(selectedResolution.width, selectedResolution.height);
        }
        else
        {
            Screen.SetResolution(
                selectedResolution.width, 
                selectedResolution.height, 
                Screen.fullScreen
            );
        }
    }

    /// <summary>
    /// Forwards to the manager when one exists, otherwise sets Screen.fullScreen directly.
    /// </summary>
    public void SetFullscreen(bool isFullscreen)
    {
        // Используем GameSettingsManager
        if (GameSettingsManager.Instance != null)
        {
            GameSettingsManager.Instance.SetFullscreen(isFullscreen);
        }
        else
        {
            Screen.fullScreen = isFullscreen;
        }
    }

    public void SetVsync(bool vsync)
    {
        // Используем GameSettingsManager
        if (GameSettingsManager.Instance != null)
        {
            GameSettingsManager.Instance.SetVSync(vsync);
        }
        else
        {
            // 1 syncs each frame to the display refresh and 0 turns syncing off. The toggle in
            // InitializeResolutionSettings treats any count above zero as on.
            QualitySettings.vSyncCount = vsync ? 1 : 0;
        }
    }

    /// <summary>
    /// Clamps before storing and forwarding. With the default range, 12 becomes 10 and 0.05 becomes
    /// 0.1.
    /// </summary>
    public void SetMouseSensitivity(float sensitivity)
    {
        _currentMouseSensitivity = Mathf.Clamp(sensitivity, MinMouseSensitivity, MaxMouseSensitivity);
        UpdateMouseSensitivityText(_currentMouseSensitivity);
        
        // Используем GameSettingsManager
        if (GameSettingsManager.Instance != null)
        {
            GameSettingsManager.Instance.SetMouseSensitivity(_currentMouseSensitivity);
        }
    }
    /// <summary>
    /// One decimal place, so 3.14 displays as "3.1".
    /// </summary>
    private void UpdateMouseSensitivityText(float value)
    {
        if (MouseSensitivityText != null)
        {
            MouseSensitivityText.text = value.ToString("F1");
        }
    }
    
    /// <summary>
    /// Returns the manager's value when a manager exists, otherwise the value this menu last
    /// stored.
    /// </summary>
    public float GetMouseSensitivity()
    {
        if (GameSettingsManager.Instance != null)
        {
            return GameSettingsManager.Instance.GetMouseSensitivity();
        }
        return _currentMouseSensitivity;
    }
    /// <summary>
    /// Swaps only when both the handle image and the pressed sprite are assigned, so an empty
    /// sprite slot leaves the handle unchanged.
    /// </summary>
    private void OnSliderPointerDown(Image handleImage)
    {
        if (handleImage != null && HandlePressedSprite != null)
        {
            handleImage.sprite = HandlePressedSprite;
        }
    }
    
    /// <summary>
    /// Restores the normal sprite on release, under the same null checks as the pressed swap.
    /// </summary>
    private void OnSliderPointerUp(Image handleImage)
    {
        if (handleImage != null && HandleNormalSprite != null)
        {
            handleImage.sprite = HandleNormalSprite;
        }
    }

    // Методы для новой системы управления с полной поддержкой переназначения
    private void InitializeInputSettings()
    {
        if (InputActionAsset != null)
        {
            // If the asset has no map with this name, _inputActionMap stays null. Labels then show
            // "—", and StartRebinding, the loaders and ResetToDefaults do nothing.
            _inputActionMap = InputActionAsset.FindActionMap(ActionMapName);
        }
        
        // Настраиваем все кнопки переназначения
        SetupRebindButton(MoveForwardButton, MoveForwardAction);
        SetupRebindButton(MoveBackwardButton, MoveBackwardAction);
        SetupRebindButton(MoveLeftButton, MoveLeftAction);
        SetupRebindButton(MoveRightButton, MoveRightAction);
        SetupRebindButton(InteractButton, InteractAction);
        SetupRebindButton(ToggleHintsButton, ToggleHintsAction);
        SetupRebindButton(BlockButton, BlockAction);
        SetupRebindButton(MainAttackButton, MainAttackAction);
        SetupRebindButton(SecondaryAttackButton, SecondaryAttackAction);
        SetupRebindButton(JumpButton, JumpAction);
    }

    /// <summary>
    /// Buttons without a TextMeshProUGUI child get no click handler and no cache entry, so they are
    /// left out of rebinding and label refreshes.
    /// </summary>
    private void SetupRebindButton(Button button, string actionName)
    {
        if (button != null)
        {
            // Получаем компонент TextMeshProUGUI из кнопки
            TextMeshProUGUI text = GetButtonTextFromButton(button);
            
            if (text != null)
            {
                // Сохраняем в кэш
                _buttonTextCache[button] = text;
                
                // The lambda captures this button's action name and label, so one StartRebinding
                // method serves all ten buttons.
                button.onClick.AddListener(() => { StartRebinding(actionName, button, text); });
                UpdateBindingText(text, actionName);
            }
        }
    }
    
    /// <summary>
    /// The true argument includes inactive children, so a label under a disabled child object is
    /// still found.
    /// </summary>
    private TextMeshProUGUI GetButtonTextFromButton(Button button)
    {
        if (button == null)
            return null;
        
        // Ищем TextMeshProUGUI в дочерних объектах
        return button.GetComponentInChildren<TextMeshProUGUI>(true);
    }

    /// <summary>
    /// Writes the current key name for an action or composite part into a label, and falls back to
    /// "—" when nothing usable is found. It is called at setup, after rebinds, after duplicates are
    /// cleared, after a reset and after loading.
    /// </summary>
    private void UpdateBindingText(TextMeshProUGUI text, string actionName)
    {
        if (_inputActionMap == null || text == null)
        {
            Debug.LogWarning($"[MenuManager] UpdateBindingText: inputActionMap={_inputActionMap}, text={text}");
            return;
        }
        
        Debug.Log($"[MenuManager] UpdateBindingText для: {actionName}");
        
        // Пробуем разные варианты поиска действия
        InputAction action = _inputActionMap.FindAction(actionName);
        
        // Если не нашли по полному имени, пробуем без префикса
        if (action == null)
        {
            // Если есть префикс типа "Move/WASD/Up", пробуем "Move"
            string[] parts = actionName.Split('/');
            // If the full name is not found, the part before the first slash is tried, so
            // "Move/Forward" falls back to the action "Move".
            if (parts.Length > 1)
            {
                string parentAction = parts[0];
                action = _inputActionMap.FindAction(parentAction);
                Debug.Log($"[MenuManager] Найдено родительское действие: {parentAction}");
            }
        }
        
        if (action != null)
        {
            Debug.Log($"[MenuManager] Действие найдено, биндингов: {action.bindings.Count}");
            
            // Проверяем, содержит ли actionName композитного биндинга
            // Формат: "Действие/Биндинг" например "Move/WASD/Up"
            if (actionName.Contains("/"))
            {
                // Example: "Move/Forward" gives the parent "Move" and the part "Forward". If that
                // part's effectivePath is "<Keyboard>/w", the label shows "W". If no part matches,
                // the loop ends and the label falls back to "—".
                string[] parts = actionName.Split('/');
                string parentAction = parts[0];
                string compositeName = parts[parts.Length - 1];
                
                InputAction parent = _inputActionMap.FindAction(parentAction);
                if (parent != null)
                {
                    // Ищем биндинг с именем compositeName
                    for (int i = 0; i < parent.bindings.Count; i++)
                    {
                        InputBinding binding = parent.bindings[i];
                        Debug.Log($"[MenuManager] Биндинг {i}: name={binding.name}, composite={compositeName}, isPartOfComposite={binding.isPartOfComposite}");
                        
                        // Requiring isPartOfComposite prevents a plain binding that happens to
                        // share the name from being picked.
                        if (binding.name == compositeName && binding.isPartOfComposite)
                        {
                            Debug.Log($"[MenuManager] Найден композитный биндинг: {binding.name}");
                            text.text = FormatKeyName(binding.effectivePath).ToUpper();
                            return;
                        }
                    }
                }
            }
            else
            {
                // Простое действие - берём первый биндинг
                InputBinding currentBinding = action.bindings.FirstOrDefault();
                
                // An action with no bindings yields a default InputBinding with an empty path,
                // which leads to the "—" fallback.
                if (!string.IsNullOrEmpty(currentBinding.effectivePath))
                {
                    string keyName = FormatKeyName(currentBinding.effectivePath);
                    text.text = keyName.ToUpper();
                    Debug.Log($"[MenuManager] Установлен текст: {text.text}");
                    return;
                }
            }
        }
        else
        {
            Debug.LogWarning($"[MenuManager] Действие не найдено: {actionName}");
        }
        
        // Reached when the action is missing, no composite part matches, or the first binding has
        // no path.
        text.text = "—";
    }

    /// <summary>
    /// Does nothing while another rebind runs or without an action map. Composite parts get their
    /// state set and a five-second deadline; the key itself is read later in Update. Simple actions
    /// hand control to an interactive rebinding operation, whose callbacks end the rebind. Either
    /// way the panel is shown before waiting starts.
    /// </summary>
    private void StartRebinding(string actionName, Button button, TextMeshProUGUI text)
    {
        if (_isRebinding || _inputActionMap == null) return;
        
        // Проверяем, содержит ли actionName композитного биндинга (формат: "Действие/Биндинг")
        if (actionName.Contains("/"))
        {
            string[] parts = actionName.Split('/');
            string parentAction = parts[0];
            string compositeName = parts[parts.Length - 1];
            
            InputAction parent = _inputActionMap.FindAction(parentAction);
            if (parent == null) return;
            
            _isRebinding = true;
            _currentRebindingAction = parent;
            _currentRebindingButton = button;
            _currentRebindingText = text;
            _currentRebindingCompositeName = compositeName;
            _currentRebindingBindingIndex = -1; // -1 означает что нужно найти композитный биндинг
            
            ShowRebindPanel(actionName);
            
            // Находим индекс композитного биндинга
            for (int i = 0; i < parent.bindings.Count; i++)
            {
                InputBinding binding = parent.bindings[i];
                if (binding.name == compositeName && binding.isPartOfComposite)
                {
                    _currentRebindingBindingIndex = i;
                    break;
                }
            }
            
            // Only the deadline is set here. UpdateManualRebinding picks up the key because
            // _currentRebindingCompositeName is now non-null.
            StartManualRebinding();
        }
        else
        {
            // Простое действие
            InputAction action = _inputActionMap.FindAction(actionName);
            if (action == null) return;
            
            _isRebinding = true;
            _currentRebindingAction = action;
            _currentRebindingButton = button;
            _currentRebindingText = text;
            _currentRebindingCompositeName = null;
            _currentRebindingBindingIndex = -1;
            
            ShowRebindPanel(actionName);
            
            // The operation listens for the next input, can be cancelled with Escape, and gives up
            // after 5 seconds. OnComplete and OnCancel each reset the shared state and dispose the
            // operation.
            action.PerformInteractiveRebinding()
                .OnComplete(operation => OnRebindComplete(operation))
                .OnCancel(operation => OnRebindCancel(operation))
                .WithCancelingThrough("<Keyboard>/escape")
                .WithTimeout(5.0f)
                .Start();
        }
    }
    
    /// <summary>
    /// Sets the deadline five seconds after the current Time.time.
    /// </summary>
    private void StartManualRebinding()
    {
        _rebindTimeout = Time.time + 5f;
    }
    
    /// <summary>
    /// Runs once per frame from Update, in a fixed order: the timeout is checked first, then
    /// Escape, then the first other key pressed this frame, which is saved through
    /// CompleteManualRebinding.
    /// </summary>
    private void UpdateManualRebinding()
    {
        if (!_isRebinding || _currentRebindingCompositeName == null) return;
        
        // Таймаут
        if (Time.time > _rebindTimeout)
        {
            // Time.time is scaled time, so this deadline does not run out while Time.timeScale is
            // 0.
            Debug.Log("[MenuManager] Таймаут переназначения");
            CancelRebinding();
            return;
        }
        
        // Проверяем ESC
        if (Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame)
        {
            Debug.Log("[MenuManager] Отмена переназначения (ESC)");
            CancelRebinding();
            return;
        }
        
        // Проверяем нажатия клавиш
        if (Keyboard.current != null)
        {
            // Keys are scanned in allKeys order, and the first one pressed this frame wins, even
            // if several went down together.
            foreach (var key in Keyboard.current.allKeys)
            {
                // Escape has already been handled above as cancel. Backspace and Delete are never
                // accepted as a new binding here.
                if (key == Keyboard.current.escapeKey || 
                    key == Keyboard.current.backspaceKey || 
                    key == Keyboard.current.deleteKey)
                    continue;
                
                if (key.wasPressedThisFrame)
                {
                    // Путь в форме биндинга (<Keyboard>/k), а не путь контрола (/Keyboard/k), чтобы сравнивать с биндингами других действий
                    string keyPath = "<Keyboard>/" + key.path.Substring(key.path.LastIndexOf('/') + 1);
                    Debug.Log($"[MenuManager] Назначена клавиша: {keyPath}");
                    
                    CompleteManualRebinding(keyPath);
                    return;
                }
            }
        }
    }
    
    /// <summary>
    /// Writes a key chosen by manual polling into the stored composite part. On success it plays
    /// the success sound and clears the shared state; with no stored action or part index it logs
    /// an error and cancels instead.
    /// </summary>
    private void CompleteManualRebinding(string newPath)
    {
        // Index -1 means no composite part matched the name in StartRebinding, so there is nothing
        // to override.
        if (_currentRebindingAction == null || _currentRebindingBindingIndex < 0)
        {
            Debug.LogError($"[MenuManager] Не удалось сохранить биндинг: action={_currentRebindingAction}, index={_currentRebindingBindingIndex}");
            CancelRebinding();
            return;
        }

        // The order of steps matters here. Clearing duplicates may refresh this same button's
        // label using the old path, because the new override is applied only afterwards. The text
        // assignment further down then overwrites that label with the new key.
        Debug.Log($"[MenuManager] Сохраняем биндинг: {_currentRebindingAction.name}[{_currentRebindingBindingIndex}] = {newPath}");
        
        // Сначала убираем этот путь из всех других действий
        ClearBindingFromOtherActions(_currentRebindingAction, _currentRebindingBindingIndex, newPath);
        
        // Применяем новый биндинг - используем ApplyBindingOverride
        _currentRebindingAction.ApplyBindingOverride(_currentRebindingBindingIndex, new InputBinding { overridePath = newPath });
        
        // Обновляем текст на кнопке
        if (_currentRebindingText != null)
        {
            // Formats the new path directly, e.g. "<Keyboard>/e" shows as "E", so the label shows
            // the new key even if a duplicate refresh just wrote the old one.
            string keyName = FormatKeyName(newPath);
            _currentRebindingText.text = keyName.ToUpper();
            Debug.Log($"[MenuManager] Установлен текст: {_currentRebindingText.text}");
        }

        // Воспроизводим звук успешного переназначения
        PlayRebindSound(RebindSuccessSound);
        
        // Скрываем панель и сбрасываем состояние
        HideRebindPanel();
        _isRebinding = false;
        _currentRebindingAction = null;
        _currentRebindingButton = null;
        _currentRebindingText = null;
        _currentRebindingCompositeName = null;
        _currentRebindingBindingIndex = -1;
        
        Debug.Log("[MenuManager] Переназначение завершено");
    }
    
    /// <summary>
    /// Makes a key unique in the map. In every other action, any binding whose effectivePath equals
    /// newPath is overridden to "&lt;NoPath&gt;". The same is done for other bindings of the
    /// current action, which covers the remaining parts of the same composite. Each change
    /// refreshes the affected buttons' labels. Empty paths and a missing map do nothing.
    /// </summary>
    private void ClearBindingFromOtherActions(InputAction currentAction, int currentBindingIndex, string newPath)
    {
        if (string.IsNullOrEmpty(newPath) || _inputActionMap == null)
            return;
        
        // Проходим по всем действиям в маппинге
        foreach (var action in _inputActionMap.actions)
        {
            // Пропускаем текущее действие
            if (action == currentAction)
                continue;
            
            // Проверяем все биндинги этого действия
            for (int i = 0; i < action.bindings.Count; i++)
            {
                var binding = action.bindings[i];
                string currentPath = binding.effectivePath;
                
                // Если найден такой же путь - очищаем его
                if (!string.IsNullOrEmpty(currentPath) && currentPath == newPath)
                {
                    Debug.Log($"[MenuManager] Очищаем биндинг {action.name}[{i}] (был: {currentPath})");
                    // Example: if "Jump" is on "<Keyboard>/space" and space is assigned to
                    // "Move/Forward", the Jump binding is overridden here and its button label is
                    // refreshed.
                    action.ApplyBindingOverride(i, new InputBinding { overridePath = "<NoPath>" });
                    
                    // Пытаемся обновить текст кнопки для этого действия
                    UpdateBindingTextForAction(action);
                }
            }
        }
        
        // Также проверяем текущее действие (на случай композитных биндингов)
        for (int i = 0; i < currentAction.bindings.Count; i++)
        {
            // The binding being assigned is skipped, so the new key is not cleared from itself.
            if (i == currentBindingIndex)
                continue;
                
            var binding = currentAction.bindings[i];
            string path = binding.effectivePath;
            
            if (!string.IsNullOrEmpty(path) && path == newPath)
            {
                Debug.Log($"[MenuManager] Очищаем биндинг {currentAction.name}[{i}] (был: {path})");
                currentAction.ApplyBindingOverride(i, new InputBinding { overridePath = "<NoPath>" });
                UpdateBindingTextForAction(currentAction);
            }
        }
    }
    
    /// <summary>
    /// Finds the buttons tied to an action by name prefix: for action "Move", all four buttons
    /// whose names start with "Move/" are refreshed through UpdateBindingText.
    /// </summary>
    private void UpdateBindingTextForAction(InputAction action)
    {
        // Ищем кнопку, связанную с этим действием, и обновляем её текст
        foreach (var kvp in _buttonTextCache)
        {
            string actionName = GetActionNameForButton(kvp.Key);
            // StartsWith also matches the exact name, so simple actions such as "Jump" refresh
            // their own button.
            if (!string.IsNullOrEmpty(actionName) && actionName.StartsWith(action.name))
            {
                UpdateBindingText(kvp.Value, actionName);
            }
        }
    }
    
    /// <summary>
    /// The reverse of the button setup, comparing the same fields. The first matching field wins,
    /// and a button that is none of them gives null.
    /// </summary>
    private string GetActionNameForButton(Button button)
    {
        if (button == MoveForwardButton) return MoveForwardAction;
        if (button == MoveBackwardButton) return MoveBackwardAction;
        if (button == MoveLeftButton) return MoveLeftAction;
        if (button == MoveRightButton) return MoveRightAction;
        if (button == InteractButton) return InteractAction;
        if (button == ToggleHintsButton) return ToggleHintsAction;
        if (button == BlockButton) return BlockAction;
        if (button == MainAttackButton) return MainAttackAction;
        if (button == SecondaryAttackButton) return SecondaryAttackAction;
        if (button == JumpButton) return JumpAction;
        return null;
    }

    /// <summary>
    /// Strips the "&lt;Keyboard&gt;/" and "&lt;Mouse&gt;/" prefixes and square brackets, then keeps
    /// the last slash-separated segment. "&lt;Mouse&gt;/leftButton" becomes "leftButton", and
    /// "&lt;Gamepad&gt;/buttonSouth" keeps only "buttonSouth". Callers uppercase the result, and an
    /// empty path gives "—".
    /// </summary>
    private string FormatKeyName(string effectivePath)
    {
        if (string.IsNullOrEmpty(effectivePath)) return "—";
        
        string keyName = effectivePath.Replace("<Keyboard>/", "")
                                      .Replace("<Mouse>/", "")
                                      .Replace("[", "")
                                      .Replace("]", "");
        
        // Paths with device prefixes this method does not strip still contain a slash, and this
        // reduces them to the control name.
        if (keyName.Contains("/"))
        {
            string[] parts = keyName.Split('/');
            keyName = parts[parts.Length - 1];
        }
        
        return keyName;
    }
    
    /// <summary>
    /// The text combines a fixed prompt with the display name inside a TextMeshPro color tag.
    /// </summary>
    private void ShowRebindPanel(string actionName)
    {
        if (RebindPanelCanvasGroup != null)
        {
            RebindPanelCanvasGroup.gameObject.SetActive(true);
            RebindPanelCanvasGroup.alpha = 1f;
            // The panel only shows a message. Keys are read through the Input System, so the panel
            // does not need to take clicks or block the menu behind it.
            RebindPanelCanvasGroup.interactable = false;
            RebindPanelCanvasGroup.blocksRaycasts = false;
            
            if (RebindPanelText != null)
            {
                RebindPanelText.text = "Нажмите клавишу для:<color=yellow>" + GetActionDisplayName(actionName) + "</color>\n(или ESC для отмены)";
            }
        }
    }
    
    /// <summary>
    /// Deactivates the panel as well as hiding it, matching its state after InitializeRebindPanel.
    /// </summary>
    private void HideRebindPanel()
    {
        if (RebindPanelCanvasGroup != null)
        {
            RebindPanelCanvasGroup.alpha = 0f;
            RebindPanelCanvasGroup.interactable = false;
            RebindPanelCanvasGroup.blocksRaycasts = false;
            RebindPanelCanvasGroup.gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// The first matching case wins. Movement and hint names are compared with the configurable
    /// fields.
    /// </summary>
    private string GetActionDisplayName(string actionName)
    {
        switch (actionName)
        {
            case var _ when actionName == MoveForwardAction: return "Вперёд";
            case var _ when actionName == MoveBackwardAction: return "Назад";
            case var _ when actionName == MoveLeftAction: return "Влево";
            case var _ when actionName == MoveRightAction: return "Вправо";
            // This and the other literal cases match only the default action names. If the field
            // is renamed, the raw action name is shown instead.
            case "Interact": return "Взаимодействие";
            case var _ when actionName == ToggleHintsAction: return "Подсказки";
            case "Block": return "Блок";
            case "MainAttack": return "Основной удар";
            case "SecondaryAttack": return "Доп. удар";
            case "Jump": return "Прыжок";
            default: return actionName;
        }
    }

    /// <summary>
    /// Runs when the interactive operation finishes. The label is read back from the binding
    /// through UpdateBindingText, then the success sound plays and the shared state is cleared.
    /// StartRebinding clears the composite name before starting an operation, so for operations it
    /// starts the plain-name branch runs.
    /// </summary>
    private void OnRebindComplete(InputActionRebindingExtensions.RebindingOperation operation)
    {
        if (_currentRebindingText != null && _currentRebindingAction != null)
        {
            // Обновляем текст с учётом композитного имени
            if (!string.IsNullOrEmpty(_currentRebindingCompositeName))
            {
                UpdateBindingText(_currentRebindingText, _currentRebindingAction.name + "/" + _currentRebindingCompositeName);
            }
            else
            {
                UpdateBindingText(_currentRebindingText, _currentRebindingAction.name);
            }
        }
        
        // Воспроизводим звук успешного переназначения
        PlayRebindSound(RebindSuccessSound);
        
        HideRebindPanel();
        _isRebinding = false;
        _currentRebindingAction = null;
        _currentRebindingButton = null;
        _currentRebindingText = null;
        _currentRebindingCompositeName = null;
        _currentRebindingBindingIndex = -1;
        // The operation is disposed last, after this menu has stopped referring to it.
        operation.Dispose();
    }

    /// <summary>
    /// CancelRebinding resets the menu state, then the operation is disposed.
    /// </summary>
    private void OnRebindCancel(InputActionRebindingExtensions.RebindingOperation operation)
    {
        // Звук отмены воспроизводится в CancelRebinding
        CancelRebinding();
        operation.Dispose();
    }
    
    /// <summary>
    /// The shared exit for timeout, Escape, a failed manual save and interactive cancel. No binding
    /// is changed, so the previous key stays.
    /// </summary>
    private void CancelRebinding()
    {
        // Воспроизводим звук отмены
        PlayRebindSound(RebindCancelSound);
        
        HideRebindPanel();
        _isRebinding = false;
        _currentRebindingAction = null;
        _currentRebindingButton = null;
        _currentRebindingText = null;
        _currentRebindingCompositeName = null;
        _currentRebindingBindingIndex = -1;
    }
    
    /// <summary>
    /// PlayOneShot lets a new sound overlap one still playing on the same source. A missing source
    /// or clip is silent.
    /// </summary>
    private void PlayRebindSound(AudioClip clip)
    {
        if (RebindAudioSource != null && clip != null)
        {
            RebindAudioSource.PlayOneShot(clip);
        }
    }

    // Сброс к стандартным настройкам
    public void ResetToDefaults()
    {
        // Only the in-memory overrides of each action in the map are removed. Keys already saved
        // in PlayerPrefs stay until ApplySettings saves again, and LoadInputSettings would reapply
        // them on the next load.
        if (_inputActionMap == null) return;
        
        foreach (var action in _inputActionMap.actions)
        {
            action.RemoveAllBindingOverrides();
        }
        
        // Labels are re-read so they show the default paths.
        UpdateAllBindingTexts();
    }

    // Обновить все тексты биндингов
    private void UpdateAllBindingTexts()
    {
        // Only buttons found in _buttonTextCache change, so buttons skipped by SetupRebindButton
        // keep their text.
        if (MoveForwardButton != null) UpdateBindingFromCache(MoveForwardButton, MoveForwardAction);
        if (MoveBackwardButton != null) UpdateBindingFromCache(MoveBackwardButton, MoveBackwardAction);
        if (MoveLeftButton != null) UpdateBindingFromCache(MoveLeftButton, MoveLeftAction);
        if (MoveRightButton != null) UpdateBindingFromCache(MoveRightButton, MoveRightAction);
        if (InteractButton != null) UpdateBindingFromCache(InteractButton, InteractAction);
        if (ToggleHintsButton != null) UpdateBindingFromCache(ToggleHintsButton, ToggleHintsAction);
        if (BlockButton != null) UpdateBindingFromCache(BlockButton, BlockAction);
        if (MainAttackButton != null) UpdateBindingFromCache(MainAttackButton, MainAttackAction);
        if (SecondaryAttackButton != null) UpdateBindingFromCache(SecondaryAttackButton, SecondaryAttackAction);
        if (JumpButton != null) UpdateBindingFromCache(JumpButton, JumpAction);
    }
    
    /// <summary>
    /// A button without a cache entry is skipped silently.
    /// </summary>
    private void UpdateBindingFromCache(Button button, string actionName)
    {
        if (button == null) return;
        
        if (_buttonTextCache.TryGetValue(button, out TextMeshProUGUI text))
        {
            UpdateBindingText(text, actionName);
        }
    }
    
    // Методы для Apply и сохранения
    public void ApplySettings()
    {
        // Mouse sensitivity is saved inside SaveResolutionSettings, and input saving also triggers
        // ReloadBindings on the player.
        SaveAudioSettings();
        SaveResolutionSettings();
        SaveInputSettings();
        
        Debug.Log("[MenuManager] Настройки сохранены!");
    }
    
    /// <summary>
    /// Stores the linear 0–1 slider values, not decibels; LoadAudioSettings feeds them back through
    /// the setters.
    /// </summary>
    private void SaveAudioSettings()
    {
        if (MusicVolumeSlider != null)
            PlayerPrefs.SetFloat("MusicVolume", MusicVolumeSlider.value);
        if (SFXVolumeSlider != null)
            PlayerPrefs.SetFloat("SFXVolume", SFXVolumeSlider.value);
        if (VoiceVolumeSlider != null)
            PlayerPrefs.SetFloat("VoiceVolume", VoiceVolumeSlider.value);
        PlayerPrefs.Save();
    }
    
    /// <summary>
    /// The resolution is stored as a dropdown index, which is a position in Screen.resolutions. The
    /// loader range-checks it for that reason.
    /// </summary>
    private void SaveResolutionSettings()
    {
        if (ResolutionDropdown != null)
            PlayerPrefs.SetInt("ResolutionIndex", ResolutionDropdown.value);
        if (FullscreenToggle != null)
            PlayerPrefs.SetInt("Fullscreen", FullscreenToggle.isOn ? 1 : 0);
        if (VsyncToggle != null)
            PlayerPrefs.SetInt("Vsync", VsyncToggle.isOn ? 1 : 0);
        // Saved even without a slider, from the last value stored in this menu.
        PlayerPrefs.SetFloat("MouseSensitivity", _currentMouseSensitivity);
        PlayerPrefs.Save();
    }
    
    /// <summary>
    /// Saves through the manager when it exists, otherwise through PlayerPrefs keys; in both cases
    /// the player controller then reloads its bindings.
    /// </summary>
    private void SaveInputSettings()
    {
        // Если есть GameSettingsManager - используем его для сохранения
        if (GameSettingsManager.Instance != null)
        {
            GameSettingsManager.Instance.SaveInputSettings(_inputActionMap);
        }
        else
        {
            // Fallback: старый метод
            SaveInputSettingsLegacy();
        }
        
        // Применяем новые настройки к персонажу
        if (PlayerController != null)
        {
            PlayerController.ReloadBindings();
        }
    }
    
    /// <summary>
    /// Writes two keys per binding that has an effective path: the path under
    /// "Input_{action}_{index}" and a label under the same key plus "_name". The label is the
    /// binding's name, else its path, else "binding_{index}".
    /// </summary>
    private void SaveInputSettingsLegacy()
    {
        if (_inputActionMap == null) return;
        
        // Сохраняем каждый биндинг с его именем
        foreach (var action in _inputActionMap.actions)
        {
            for (int i = 0; i < action.bindings.Count; i++)
            {
                var binding = action.bindings[i];
                if (!string.IsNullOrEmpty(binding.effectivePath))
                {
                    // Сохраняем имя биндинга тоже
                    string bindingName = !string.IsNullOrEmpty(binding.name) 
                        ? binding.name 
                        : (!string.IsNullOrEmpty(binding.path) ? binding.path : $"binding_{i}");
                    
                    // Example: binding 0 of "Jump" on space is written as "Input_Jump_0" =
                    // "<Keyboard>/space" and "Input_Jump_0_name".
                    PlayerPrefs.SetString($"Input_{action.name}_{i}_name", bindingName);
                    PlayerPrefs.SetString($"Input_{action.name}_{i}", binding.effectivePath);
                }
            }
        }
        PlayerPrefs.Save();
    }

    /// <summary>
    /// With a manager, values come from it. Otherwise each group is read from PlayerPrefs. Both
    /// routes load input overrides from the PlayerPrefs keys through LoadInputSettings.
    /// </summary>
    private void LoadSettings()
    {
        // Если есть GameSettingsManager - используем его для загрузки
        if (GameSettingsManager.Instance != null)
        {
            LoadSettingsFromGameSettingsManager();
        }
        else
        {
            // Fallback: старый метод
            LoadAudioSettings();
            LoadResolutionSettings();
            LoadInputSettings();
        }
    }
    
    /// <summary>
    /// Assigning slider, toggle and dropdown values here fires the listeners attached earlier in
    /// Awake whenever a value changes, so each value also passes back through the setters to the
    /// manager.
    /// </summary>
    private void LoadSettingsFromGameSettingsManager()
    {
        // Загружаем параметры со слайдеров в UI
        if (MusicVolumeSlider != null)
            MusicVolumeSlider.value = GameSettingsManager.Instance.GetMusicVolume();
        if (SFXVolumeSlider != null)
            SFXVolumeSlider.value = GameSettingsManager.Instance.GetSFXVolume();
        if (VoiceVolumeSlider != null)
            VoiceVolumeSlider.value = GameSettingsManager.Instance.GetVoiceVolume();
        
        // Загружаем разрешение
        if (ResolutionDropdown != null && _resolutions != null)
        {
            int width = GameSettingsManager.Instance.GetResolutionWidth();
            int height = GameSettingsManager.Instance.GetResolutionHeight();
            
            // Ищем индекс разрешения
            for (int i = 0; i < _resolutions.Length; i++)
            {
                // The first entry with the stored size is chosen. If none matches, the dropdown
                // keeps the index set during initialization.
                if (_resolutions[i].width == width && _resolutions[i].height == height)
                {
                    ResolutionDropdown.value = i;
                    break;
                }
            }
        }
        
        if (FullscreenToggle != null)
            FullscreenToggle.isOn = GameSettingsManager.Instance.GetFullscreen();
        if (VsyncToggle != null)
            VsyncToggle.isOn = GameSettingsManager.Instance.GetVSync();
        if (MouseSensitivitySlider != null)
        {
            // The field is updated as well as the slider, so the label and GetMouseSensitivity
            // agree even when the slider value does not change.
            _currentMouseSensitivity = GameSettingsManager.Instance.GetMouseSensitivity();
            MouseSensitivitySlider.value = _currentMouseSensitivity;
            UpdateMouseSensitivityText(_currentMouseSensitivity);
        }
        
        // Загружаем управление
        LoadInputSettings();
    }
    
    /// <summary>
    /// Each slider is set only when its key exists. The setter is then called explicitly, because
    /// assigning an equal value does not fire the listener, and the mixer still has to be updated.
    /// </summary>
    private void LoadAudioSettings()
    {
        if (MusicVolumeSlider != null && PlayerPrefs.HasKey("MusicVolume"))
        {
            MusicVolumeSlider.value = PlayerPrefs.GetFloat("MusicVolume");
            // Applies the stored value even when it equals the slider's current value.
            SetMusicVolume(MusicVolumeSlider.value);
        }
        if (SFXVolumeSlider != null && PlayerPrefs.HasKey("SFXVolume"))
        {
            SFXVolumeSlider.value = PlayerPrefs.GetFloat("SFXVolume");
            SetSFXVolume(SFXVolumeSlider.value);
        }
        if (VoiceVolumeSlider != null && PlayerPrefs.HasKey("VoiceVolume"))
        {
            VoiceVolumeSlider.value = PlayerPrefs.GetFloat("VoiceVolume");
            SetVoiceVolume(VoiceVolumeSlider.value);
        }
    }
    
    /// <summary>
    /// Restores each stored value into its control and then applies it explicitly. Applying covers
    /// the case where the stored value equals the current one and no listener fires.
    /// </summary>
    private void LoadResolutionSettings()
    {
        if (ResolutionDropdown != null && PlayerPrefs.HasKey("ResolutionIndex"))
        {
            int resIndex = PlayerPrefs.GetInt("ResolutionIndex");
            // The stored index is ignored if the current resolution list is too short for it, for
            // example on a different display.
            if (resIndex >= 0 && resIndex < _resolutions.Length)
            {
                ResolutionDropdown.value = resIndex;
                SetResolution(resIndex);
            }
        }
        if (FullscreenToggle != null && PlayerPrefs.HasKey("Fullscreen"))
        {
            FullscreenToggle.isOn = PlayerPrefs.GetInt("Fullscreen") == 1;
            SetFullscreen(FullscreenToggle.isOn);
        }
        if (VsyncToggle != null && PlayerPrefs.HasKey("Vsync"))
        {
            VsyncToggle.isOn = PlayerPrefs.GetInt("Vsync") == 1;
            SetVsync(VsyncToggle.isOn);
        }
        if (MouseSensitivitySlider != null && PlayerPrefs.HasKey("MouseSensitivity"))
        {
            _currentMouseSensitivity = PlayerPrefs.GetFloat("MouseSensitivity");
            MouseSensitivitySlider.value = _currentMouseSensitivity;
            UpdateMouseSensitivityText(_currentMouseSensitivity);
        }
    }

    /// <summary>
    /// For every binding index of every action, a saved path is applied as an override. Indexes
    /// without a saved key keep their current binding. The player controller is then reloaded and
    /// the labels refreshed.
    /// </summary>
    private void LoadInputSettings()
    {
        if (_inputActionMap == null) return;
        
        // Загружаем сохранённые биндинги для всех действий
        foreach (var action in _inputActionMap.actions)
        {
            // Сохраняем количество биндингов
            int bindingCount = action.bindings.Count;
            
            for (int i = 0; i < bindingCount; i++)
            {
                // These key formats match the ones SaveInputSettingsLegacy writes, so a binding is
                // found again by action name and position.
                string key = $"Input_{action.name}_{i}";
                string nameKey = $"Input_{action.name}_{i}_name";
                
                if (PlayerPrefs.HasKey(key))
                {
                    string path = PlayerPrefs.GetString(key);
                    
                    // Создаём биндинг с загруженным путём
                    var newBinding = new InputBinding { overridePath = path };
                    
                    // Устанавливаем имя биндинга если есть
                    if (PlayerPrefs.HasKey(nameKey))
                    {
                        newBinding.name = PlayerPrefs.GetString(nameKey);
                    }
                    
                    // Используем ApplyBindingOverride для применения нового биндинга
                    action.ApplyBindingOverride(i, newBinding);
                }
            }
        }
        
        // Применяем новые настройки к персонажу
        if (PlayerController != null)
        {
            // Called after all overrides are applied, so the controller reloads once with the
            // complete set.
            PlayerController.ReloadBindings();
        }
        
        // Обновляем тексты на кнопках
        if (_buttonTextCache.Count > 0)
        {
            // The cache is empty only if no rebind button was set up. In Awake it is already
            // filled, because InitializeInputSettings runs before LoadSettings.
            UpdateAllBindingTexts();
        }
    }

    /// <summary>
    /// Drives two things each frame: manual polling while a composite rebind is waiting, and the
    /// cross-fade started by SwitchToCanvas.
    /// </summary>
    private void Update()
    {
        // Обработка переназначения управления
        if (_isRebinding && _currentRebindingCompositeName != null)
        {
            UpdateManualRebinding();
        }
        
        // Обработка плавного перехода между окнами
        if (_isSwitching)
        {
            _fadeTimer += Time.deltaTime;
            // Example with FadeDuration 0.3: after 0.15 s progress is 0.5, so the outgoing window
            // is at alpha 0.5 and the incoming one at 0.5.
            float progress = Mathf.Clamp01(_fadeTimer / FadeDuration);

            // Плавно выключаем текущее окно
            if (_currentCanvas != null && !_isFadingIn)
            {
                _currentCanvas.alpha = Mathf.Lerp(1f, 0f, progress);
            }

            // Плавно включаем целевое окно
            if (_targetCanvas != null)
            {
                _targetCanvas.alpha = Mathf.Lerp(0f, 1f, progress);
                // The incoming window takes clicks only once progress reaches 1. Until then the
                // outgoing window keeps its input state.
                _targetCanvas.interactable = progress >= 1f;
                _targetCanvas.blocksRaycasts = progress >= 1f;
            }

            // At the end the outgoing window stops taking input, and the target becomes the
            // current window for the next switch.
            if (_fadeTimer >= FadeDuration)
            {
                // Завершаем переход
                if (_currentCanvas != null)
                {
                    _currentCanvas.interactable = false;
                    _currentCanvas.blocksRaycasts = false;
                }

                // Swaps the target into the current-window slot and clears the switching flag, so
                // the next request is accepted.
                _currentCanvas = _targetCanvas;
                _isSwitching = false;
            }
        }
    }

    /// <summary>
    /// Переключает окно с плавным затуханием
    /// </summary>
    private void SwitchToCanvas(CanvasGroup targetCanvas, UnityEvent onOpenEvent)
    {
        // Ignores requests during a fade, for the window already shown, and for an unassigned
        // window. The open event fires when the fade starts, not when it ends.
        if (_isSwitching || _currentCanvas == targetCanvas)
            return;

        if (targetCanvas == null)
            return;

        _targetCanvas = targetCanvas;
        _fadeTimer = 0f;
        _isSwitching = true;
        _isFadingIn = false;

        // Вызываем Unity Event
        onOpenEvent?.Invoke();
    }

    /// <summary>
    /// Открыть окно главного меню
    /// </summary>
    public void OpenMainMenu()
    {
        SwitchToCanvas(MainMenuCanvas, OnMainMenuOpen);
    }

    /// <summary>
    /// Открыть окно настроек
    /// </summary>
    public void OpenSettings()
    {
        SwitchToCanvas(SettingsCanvas, OnSettingsOpen);
    }

    /// <summary>
    /// Открыть окно новой игры
    /// </summary>
    public void OpenNewGame()
    {
        SwitchToCanvas(NewGameCanvas, OnNewGameOpen);
    }

    /// <summary>
    /// Открыть окно выхода из игры
    /// </summary>
    public void OpenExitGame()
    {
        SwitchToCanvas(ExitGameCanvas, OnExitGameOpen);
    }

    /// <summary>
    /// Закрыть игру
    /// </summary>
    public void QuitGame()
    {
        // Application.Quit has no effect in the Editor; it closes built players.
        Application.Quit();
    }

    /// <summary>
    /// Запустить новую игру
    /// </summary>
    public void StartNewGame()
    {
        // Only logs a message; it loads nothing.
        Debug.Log("[MenuManager] Запуск новой игры...");
    }

    /// <summary>
    /// Загрузить сцену по имени
    /// </summary>
    public void LoadScene(string sceneName)
    {
        // Loads the named scene in the default single mode, which replaces the loaded scenes,
        // including this menu.
        UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName);
    }

    /// <summary>
    /// Загрузить сцену по индексу
    /// </summary>
    public void LoadScene(int sceneIndex)
    {
        // Same as the name overload, using the scene's build index.
        UnityEngine.SceneManagement.SceneManager.LoadScene(sceneIndex);
    }
}
