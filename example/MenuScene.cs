// The Menu scene as its scene file would hold it: the intro (logo video, disclaimer), the main menu with its windows,
// the settings with key rebinding, the menu camera, and the settings manager that lives on into the Game scene.
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using UnityEngine.Video;

public static class MenuScene
{
    /// <summary>
    /// Builds the whole menu hierarchy in one pass. Objects that others point at are made first, so
    /// the MenuManager and SceneLoader exist before the buttons that take their methods as click
    /// handlers.
    /// </summary>
    public static void Build()
    {
        // GameScene.Build makes its own GameSettingsManager with the same mixer and input asset,
        // so the Game scene has one even when it is the scene loaded first.
        GameSettingsManager settings = Kit.Object("GameSettingsManager").AddComponent<GameSettingsManager>();
        settings.AudioMixer = Kit.Mixer;
        settings.InputActionAsset = Kit.Input;

        GameObject camera = Kit.Object("Main Camera", null, new Vector3(0f, 1.6f, -5f));
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        MenuCameraMode cameraMode = camera.AddComponent<MenuCameraMode>();
        Kit.Set(cameraMode, "_minHorizontalAngle", -3f);
        Kit.Set(cameraMode, "_maxHorizontalAngle", 3f);

        Transform canvas = Kit.Ui("Canvas", null).transform;

        // Интро: видео с логотипом, затем дисклеймер
        GameObject logo = Kit.Ui("Logo", canvas);
        CanvasGroup logoGroup = logo.AddComponent<CanvasGroup>();
        VideoPlayer video = logo.AddComponent<VideoPlayer>();
        video.clip = new VideoClip("LogoVideo", 1.5);
        video.playOnAwake = true;
        // The logo controller gets the video player and the logo's CanvasGroup now. Its link to
        // the DisclaimerManager is filled in further down, once that manager exists.
        VideoLogoController logoController = logo.AddComponent<VideoLogoController>();
        logoController.VideoPlayer = video;
        logoController.LogoCanvasGroup = logoGroup;

        CanvasGroup disclaimer = Kit.Window("Disclaimer", canvas);
        Kit.Text("DisclaimerText", disclaimer.transform, "Все персонажи и события вымышлены.");

        CanvasGroup menuRoot = Kit.Window("Menu", canvas);
        // The DisclaimerManager sits on the canvas object itself and receives the logo, disclaimer
        // and menu groups. The two timings, 0.5 and 2, are passed on unchanged.
        DisclaimerManager intro = canvas.gameObject.AddComponent<DisclaimerManager>();
        intro.LogoCanvasGroup = logoGroup;
        intro.Disclaimer = disclaimer;
        intro.Menu = menuRoot;
        intro.FadeDuration = 0.5f;
        intro.DisclaimerDelay = 2f;
        // Closes the loop between the two intro components; this can only happen after the manager
        // has been created and set up.
        logoController.DisclaimerManager = intro;

        // Both are created before the windows because the buttons below take their methods, such
        // as menu.OpenSettings and loader.LoadScene, as handlers.
        MenuManager menu = Kit.Object("MenuManager").AddComponent<MenuManager>();
        SceneLoader loader = Kit.Object("SceneLoader").AddComponent<SceneLoader>();

        // Главное меню
        menu.MainMenuCanvas = Kit.Window("MainMenu", menuRoot.transform);
        // Each window field must be assigned before its buttons are made, since the buttons are
        // parented to that window's transform.
        Kit.Button("SettingsButton", menu.MainMenuCanvas.transform, "Настройки", menu.OpenSettings);
        Kit.Button("NewGameButton", menu.MainMenuCanvas.transform, "Новая игра", menu.OpenNewGame);
        Kit.Button("ExitButton", menu.MainMenuCanvas.transform, "Выход", menu.OpenExitGame);

        // Новая игра
        menu.NewGameCanvas = Kit.Window("NewGame", menuRoot.transform);
        // LoadScene is bound here, while the loader's SceneName, MinLoadingTime and loading screen
        // are assigned only at the end of Build.
        Kit.Button("StartButton", menu.NewGameCanvas.transform, "Начать", loader.LoadScene);
        Kit.Button("NewGameBackButton", menu.NewGameCanvas.transform, "Назад", menu.OpenMainMenu);

        // Выход
        menu.ExitGameCanvas = Kit.Window("Exit", menuRoot.transform);
        Kit.Text("ExitQuestion", menu.ExitGameCanvas.transform, "Выйти из игры?");
        Kit.Button("QuitButton", menu.ExitGameCanvas.transform, "Выйти", menu.QuitGame);
        Kit.Button("ExitBackButton", menu.ExitGameCanvas.transform, "Назад", menu.OpenMainMenu);

        // Настройки
        menu.SettingsCanvas = Kit.Window("Settings", menuRoot.transform);
        // The settings controls go into the Settings window under menuRoot. The settings manager
        // is passed along only for its reset button.
        BuildSettings(menu, settings, menu.SettingsCanvas.transform);

        // Панель переназначения
        menu.RebindPanelCanvasGroup = Kit.Window("RebindPanel", canvas);
        menu.RebindPanelText = Kit.Text("RebindText", menu.RebindPanelCanvasGroup.transform);
        // The AudioSource is added to the MenuManager's own object and handed to it together with
        // the two clips below.
        menu.RebindAudioSource = menu.gameObject.AddComponent<AudioSource>();
        // Each clip is 4410 samples on 1 channel at 44100 Hz, not streamed: 4410 / 44100 gives 0.1
        // s of mono audio.
        menu.RebindSuccessSound = AudioClip.Create("RebindSuccess", 4410, 1, 44100, false);
        menu.RebindCancelSound = AudioClip.Create("RebindCancel", 4410, 1, 44100, false);

        // Экран загрузки
        GameObject loading = Kit.Ui("LoadingScreen", canvas);
        Kit.Text("LoadingText", loading.transform, "Загрузка...");
        // This must equal a name given to Host.RegisterScene; Scenes.Register registers "Game"
        // after "Menu".
        loader.SceneName = "Game";
        loader.ShowLoadingScreen = true;
        loader.MinLoadingTime = 1f;
        loader.LoadingScreen = loading;
    }

    /// <summary>
    /// Fills the Settings window with the audio and sensitivity sliders, the display controls, the
    /// key rebinding buttons and the apply and reset buttons.
    /// </summary>
    private static void BuildSettings(MenuManager menu, GameSettingsManager settings, Transform window)
    {
        menu.AudioMixer = Kit.Mixer;
        menu.HandleNormalSprite = new Sprite("HandleNormal");
        menu.HandlePressedSprite = new Sprite("HandlePressed");

        // Kit.Slider returns the slider and passes back the handle Image and value text through
        // out, straight into the menu's matching fields. Every slider starts with
        // HandleNormalSprite.
        menu.MusicVolumeSlider = Kit.Slider("Music", window, menu.HandleNormalSprite, out menu.MusicVolumeHandleImage, out menu.MusicVolumeText);
        menu.SFXVolumeSlider = Kit.Slider("SFX", window, menu.HandleNormalSprite, out menu.SFXVolumeHandleImage, out menu.SFXVolumeText);
        menu.VoiceVolumeSlider = Kit.Slider("Voice", window, menu.HandleNormalSprite, out menu.VoiceVolumeHandleImage, out menu.VoiceVolumeText);

        menu.MouseSensitivitySlider = Kit.Slider("Sensitivity", window, menu.HandleNormalSprite, out menu.MouseSensitivityHandleImage, out menu.MouseSensitivityText);

        menu.ResolutionDropdown = Kit.Dropdown("ResolutionDropdown", window);
        menu.FullscreenToggle = Kit.Toggle("FullscreenToggle", window);
        menu.VsyncToggle = Kit.Toggle("VsyncToggle", window);

        // Клавиши: части Move переназначаются вручную по имени части композита
        menu.InputActionAsset = Kit.Input;
        // One string per move button below, in the same order: forward, backward, left, right.
        menu.MoveForwardAction = "Move/up";
        menu.MoveBackwardAction = "Move/down";
        menu.MoveLeftAction = "Move/left";
        menu.MoveRightAction = "Move/right";
        menu.RebindButtonsContainer = Kit.Ui("Keys", window).transform;
        menu.MoveForwardButton = Kit.Button("ForwardKey", menu.RebindButtonsContainer, "W");
        menu.MoveBackwardButton = Kit.Button("BackwardKey", menu.RebindButtonsContainer, "S");
        menu.MoveLeftButton = Kit.Button("LeftKey", menu.RebindButtonsContainer, "A");
        menu.MoveRightButton = Kit.Button("RightKey", menu.RebindButtonsContainer, "D");
        // Only the four move keys get a label here; the other six buttons start with empty text.
        menu.InteractButton = Kit.Button("InteractKey", menu.RebindButtonsContainer, "");
        menu.ToggleHintsButton = Kit.Button("HintsKey", menu.RebindButtonsContainer, "");
        menu.BlockButton = Kit.Button("BlockKey", menu.RebindButtonsContainer, "");
        menu.MainAttackButton = Kit.Button("AttackKey", menu.RebindButtonsContainer, "");
        menu.SecondaryAttackButton = Kit.Button("SecondaryAttackKey", menu.RebindButtonsContainer, "");
        menu.JumpButton = Kit.Button("JumpKey", menu.RebindButtonsContainer, "");

        Kit.Button("ApplyButton", window, "Применить", menu.ApplySettings);
        // These are two separate resets: the key bindings through MenuManager, and the other
        // settings through the GameSettingsManager made at the top of Build.
        Kit.Button("ResetKeysButton", window, "Сбросить клавиши", menu.ResetToDefaults);
        Kit.Button("ResetSettingsButton", window, "Сбросить настройки", settings.ResetToDefaults);
        Kit.Button("SettingsBackButton", window, "Назад", menu.OpenMainMenu);
    }
}
