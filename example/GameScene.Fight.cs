// The Game scene's fight part as its scene file would hold it: the player's stats, sword, block and dodge, the arm,
// the HUD bars, the pause menu, the return to the menu, the scene loader with the death screen, and the forest zone.
using UnityEngine;
using UnityEngine.UI;

public static partial class GameScene
{
    /// <summary>The arm image's animator (the interaction part joins it to ArmInteractionController).</summary>
    public static ArmAnimator Arm;

    /// <summary>
    /// Must run before BuildEnemies and BuildStory, which read the PlayerStats, WeaponSwitcher and
    /// Arm created here.
    /// </summary>
    static partial void BuildFight()
    {
        // Both components are read, not added, so Player must already carry them.
        FPSController fps = Player.GetComponent<FPSController>();
        CharacterController controller = Player.GetComponent<CharacterController>();

        // Меч под камерой: триггер для попаданий по врагам, аниматор атаки и блока, покачивание
        GameObject sword = Kit.Object("Sword", PlayerCamera, new Vector3(0.35f, -0.35f, 0.6f));
        sword.tag = "PlayerSword";
        BoxCollider blade = sword.AddComponent<BoxCollider>();
        blade.isTrigger = true;
        blade.size = new Vector3(0.1f, 0.1f, 1f);
        // A 1-long box centred at z 0.5 spans local z 0 to 1, from the sword's origin forward.
        blade.center = new Vector3(0f, 0f, 0.5f);
        Rigidbody swordBody = sword.AddComponent<Rigidbody>();
        // Kinematic and gravity-free, the body moves only with its camera parent, while giving the
        // trigger collider the Rigidbody that trigger contacts need.
        swordBody.isKinematic = true;
        swordBody.useGravity = false;
        Animator swordAnimator = sword.AddComponent<Animator>();
        sword.AddComponent<SwordSway>();

        // Рука: кадры-заглушки для покоя, подбора и удержания
        Image armImage = Kit.Image("Arm", Canvas, new Sprite("Arm_idle_0"));
        // Arm is published here for BuildStory, which hands it to ArmInteractionController.
        Arm = armImage.gameObject.AddComponent<ArmAnimator>();
        Kit.Set(Arm, "_armImage", armImage);
        // Idle is 4 frames at 4 fps looping (1 s per cycle), pickup 6 frames at 12 fps played once
        // (0.5 s), holding 2 frames at 4 fps looping (0.5 s).
        Kit.Set(Arm, "_animations", new[]
        {
            ArmFrames("idle", 4f, true, 4),
            ArmFrames("pickup", 12f, false, 6),
            ArmFrames("holding", 4f, true, 2),
        });

        // Игрок: здоровье и выносливость, урон, оружие, атака, блок, рывок
        PlayerStats stats = Player.AddComponent<PlayerStats>();
        Player.AddComponent<PlayerDamageReceiver>();
        WeaponSwitcher switcher = Player.AddComponent<WeaponSwitcher>();
        Kit.Set(switcher, "_inputActions", Kit.Input);
        Kit.Set(switcher, "_armAnimator", Arm);
        Kit.Set(switcher, "_swordObject", sword);
        Kit.Set(switcher, "_swordAnimator", swordAnimator);
        SimpleCombat combat = Player.AddComponent<SimpleCombat>();
        Kit.Set(combat, "_inputActions", Kit.Input);
        Kit.Set(combat, "_weaponAnimator", swordAnimator);
        Kit.Set(combat, "_playerStats", stats);
        Kit.Set(combat, "_weaponSwitcher", switcher);
        // Each attack costs 15 stamina from the same PlayerStats that DodgeSystem gets.
        Kit.Set(combat, "_staminaCostPerAttack", 15f);
        BlockingSystem blocking = Player.AddComponent<BlockingSystem>();
        Kit.Set(blocking, "_inputActions", Kit.Input);
        Kit.Set(blocking, "_swordAnimator", swordAnimator);
        Kit.Set(blocking, "_weaponSwitcher", switcher);
        DodgeSystem dodge = Player.AddComponent<DodgeSystem>();
        Kit.Set(dodge, "_inputActions", Kit.Input);
        Kit.Set(dodge, "_characterController", controller);
        Kit.Set(dodge, "_playerStats", stats);

        // Полоски здоровья и выносливости (контейнер прячется, скрипт остаётся активным)
        HealthUI health = Kit.Ui("HealthUI", Canvas).AddComponent<HealthUI>();
        GameObject healthBar = Kit.Ui("HealthBar", health.transform);
        Kit.Set(health, "_healthFillImage", Kit.Image("HealthFill", healthBar.transform));
        Kit.Set(health, "_healthText", Kit.Text("HealthText", healthBar.transform));
        Kit.Set(health, "_healthContainer", healthBar);
        StaminaUI stamina = Kit.Ui("StaminaUI", Canvas).AddComponent<StaminaUI>();
        GameObject staminaBar = Kit.Ui("StaminaBar", stamina.transform);
        Kit.Set(stamina, "_staminaFillImage", Kit.Image("StaminaFill", staminaBar.transform));
        Kit.Set(stamina, "_staminaText", Kit.Text("StaminaText", staminaBar.transform));
        Kit.Set(stamina, "_staminaContainer", staminaBar);

        // Зона: надпись с названием места при входе, гаснет при выходе
        CanvasGroup zonePanel = Kit.Window("ZonePanel", Canvas, false);
        Kit.Text("ZoneText", zonePanel.transform, "Старый лес");
        FadePanel zoneFade = zonePanel.gameObject.AddComponent<FadePanel>();
        Kit.Set(zoneFade, "canvasGroup", zonePanel);
        zonePanel.gameObject.SetActive(false);
        // The box at (10, 1, 0) spans x 8..12 and z -3..3; oneTimeOnly is not set, so it keeps
        // TriggerEvent's own setting.
        GameObject zone = Kit.Object("ZoneTrigger", null, new Vector3(10f, 1f, 0f));
        BoxCollider zoneBox = zone.AddComponent<BoxCollider>();
        zoneBox.isTrigger = true;
        zoneBox.size = new Vector3(4f, 2f, 6f);
        TriggerEvent zoneEvent = zone.AddComponent<TriggerEvent>();
        Kit.Set(zoneEvent, "onTriggerEnterEvent", Kit.Event(() => zoneFade.Open()));
        Kit.Set(zoneEvent, "onTriggerExitEvent", Kit.Event(() => zoneFade.Close()));

        // Возврат в меню по клавише и загрузчик сцен для экрана гибели
        QuickMenuReturn menuReturn = Kit.Object("QuickMenuReturn").AddComponent<QuickMenuReturn>();
        // The keyed return uses UI/ReturnToMenu; the same component's LoadMenu also backs the
        // pause menu's menu button.
        menuReturn.ReturnToMenuAction = Kit.Action("UI/ReturnToMenu");
        SceneLoader loader = Kit.Object("GameSceneLoader").AddComponent<SceneLoader>();
        loader.SceneName = "Menu";
        loader.SceneIndex = 0;
        loader.ShowLoadingScreen = true;
        loader.MinLoadingTime = 1f;
        GameObject loading = Kit.Ui("GameLoadingScreen", Canvas);
        Kit.Text("GameLoadingText", loading.transform, "Загрузка...");
        loader.LoadingScreen = loading;

        GameObject death = Kit.Ui("DeathScreen", Canvas);
        Kit.Text("DeathText", death.transform, "Вы погибли");
        Kit.Button("RestartButton", death.transform, "Заново", loader.ReloadScene);
        // Restart calls ReloadScene and the menu button calls LoadScene, both on the loader set up
        // above with "Menu" and index 0.
        Kit.Button("DeathMenuButton", death.transform, "В главное меню", loader.LoadScene);
        // The death screen stays hidden until PlayerStats raises OnDeath.
        death.SetActive(false);
        stats.OnDeath.AddListener(() => death.SetActive(true));
        stats.OnDeath.AddListener(() => fps.SetEnabled(false));
        // On death the screen appears and both movement and mouse look are switched off.
        stats.OnDeath.AddListener(() => fps.SetLookEnabled(false));

        // The pause menu reuses this FPSController and the menu return built above.
        BuildFightPause(fps, menuReturn);
    }

    private static void BuildFightPause(FPSController fps, QuickMenuReturn menuReturn)
    {
        // Pause opens on UI/Pause and closes on UI/ClosePause; the handle sprites are set before
        // the sliders so each slider starts with the normal one.
        InGameSettingsManager pause = Kit.Object("PauseManager").AddComponent<InGameSettingsManager>();
        pause.AudioMixer = Kit.Mixer;
        pause.PlayerController = fps;
        pause.PauseAction = Kit.Action("UI/Pause");
        pause.ClosePauseAction = Kit.Action("UI/ClosePause");
        pause.HandleNormalSprite = new Sprite("PauseHandleNormal");
        pause.HandlePressedSprite = new Sprite("PauseHandlePressed");

        pause.PauseCanvasGroup = Kit.Window("PauseMenu", Canvas);
        Kit.Text("PauseTitle", pause.PauseCanvasGroup.transform, "Пауза");
        pause.ClosePauseButton = Kit.Button("ResumeButton", pause.PauseCanvasGroup.transform, "Продолжить");
        pause.OpenSettingsButton = Kit.Button("PauseSettingsButton", pause.PauseCanvasGroup.transform, "Настройки");
        // Only this button gets a listener here; the resume and settings buttons are handed to the
        // manager without one.
        Kit.Button("PauseMenuButton", pause.PauseCanvasGroup.transform, "В главное меню", menuReturn.LoadMenu);

        pause.SettingsCanvasGroup = Kit.Window("PauseSettings", Canvas);
        Transform window = pause.SettingsCanvasGroup.transform;
        // Each Kit.Slider call returns the slider and writes its handle image and value text
        // straight into the manager's fields through out parameters.
        pause.MusicVolumeSlider = Kit.Slider("PauseMusic", window, pause.HandleNormalSprite, out pause.MusicVolumeHandleImage, out pause.MusicVolumeText);
        pause.SFXVolumeSlider = Kit.Slider("PauseSFX", window, pause.HandleNormalSprite, out pause.SFXVolumeHandleImage, out pause.SFXVolumeText);
        pause.VoiceVolumeSlider = Kit.Slider("PauseVoice", window, pause.HandleNormalSprite, out pause.VoiceVolumeHandleImage, out pause.VoiceVolumeText);
        pause.MouseSensitivitySlider = Kit.Slider("PauseSensitivity", window, pause.HandleNormalSprite, out pause.MouseSensitivityHandleImage, out pause.MouseSensitivityText);
        pause.ResolutionDropdown = Kit.Dropdown("PauseResolutionDropdown", window);
        pause.FullscreenToggle = Kit.Toggle("PauseFullscreenToggle", window);
        pause.VsyncToggle = Kit.Toggle("PauseVsyncToggle", window);
        // The back button, too, is handed over with no listener attached here.
        pause.CloseSettingsButton = Kit.Button("PauseSettingsBackButton", window, "Назад");
    }

    /// <summary>
    /// Sprites are named Arm_&lt;name&gt;_&lt;index&gt;, e.g. "Arm_pickup_0" to "Arm_pickup_5" for
    /// 6 frames; zero frames gives an empty array.
    /// </summary>
    private static ArmAnimation ArmFrames(string name, float frameRate, bool loop, int frames)
    {
        var sprites = new Sprite[frames];
        for (int i = 0; i < frames; i++)
        {
            sprites[i] = new Sprite($"Arm_{name}_{i}");
        }
        return new ArmAnimation { name = name, frameRate = frameRate, loop = loop, sprites = sprites };
    }
}
