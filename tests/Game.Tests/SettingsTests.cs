/*
 * Checks the menu's settings window and the in-game controls. Values set through sliders, toggles,
 * dropdowns and key buttons must reach the audio mixer, the screen, the quality settings and the
 * input actions. They must also persist across a restart and return to their defaults on reset.
 * OpenSettings restarts Menu and waits out the six-second intro before opening the window. Other
 * tests restart Game to check walking, turning and camera pitch against the saved sensitivity and
 * rebinds.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

/// <summary>M3 Settings, M4 Key rebinding, M5 Menu camera, G1 Move and look.</summary>
public class SettingsTests : SceneTest
{
    private void OpenSettings()
    {
        Restart("Menu");
        // Six seconds covers the intro, and 0.4 seconds lets the settings fade finish before
        // anything is clicked.
        Run("wait 6\nclick SettingsButton\nwait 0.4");
    }

    private static float MixerDb(string parameter)
    {
        Kit.Mixer.GetFloat(parameter, out float db);
        return db;
    }

    /// <summary>
    /// effectivePath includes any binding override, so it shows the key actually in use rather than
    /// the default.
    /// </summary>
    private static string Effective(string action, int binding) => Kit.Input.FindAction(action).bindings[binding].effectivePath;

    [Fact]
    public void SettingsApplyAndComeBackOnTheNextStart()
    {
        OpenSettings();
        // A music value of 0.5 gives 20·log10(0.5) ≈ −6.02 dB. Resolution option 0 is expected to
        // be 1280 pixels wide.
        Run("slider MusicSlider 0.5\nslider SensitivitySlider 3.4\ndropdown ResolutionDropdown 0\ntoggle FullscreenToggle off\ntoggle VsyncToggle off\nclick ApplyButton");
        Assert.Equal(-6.02f, MixerDb("MusicVolume"), 2);
        Assert.Equal("50%", Text("MusicText"));
        Assert.Equal("3.4", Text("SensitivityText"));
        Assert.Equal(1280, Screen.width);
        Assert.False(Screen.fullScreen);
        Assert.Equal(0, QualitySettings.vSyncCount);

        // A fresh Menu scene must load every saved value back into the mixer and into the
        // controls.
        Restart("Menu");
        Assert.Equal(-6.02f, MixerDb("MusicVolume"), 2);
        Assert.Equal(0.5f, Find("MusicSlider").GetComponent<Slider>().value, 3);
        Assert.Equal("3.4", Text("SensitivityText"));
        Assert.Equal(0, Find("ResolutionDropdown").GetComponent<TMP_Dropdown>().value);
        Assert.False(Find("FullscreenToggle").GetComponent<Toggle>().isOn);
        Assert.Equal(1280, Screen.width);
    }

    [Fact]
    public void SilenceAtZeroSensitivityClampedAndResetRestoresTheDefaults()
    {
        OpenSettings();
        // Sensitivity 50 is clamped to 10. A slider at 0 is expected to give −80 dB, a finite
        // floor, since the log of zero has no value.
        Run("slider SFXSlider 0\nslider SensitivitySlider 50\ntoggle FullscreenToggle off\nclick JumpKey\nwait 0.1\ntap <Keyboard>/k\nwait 0.2");
        Assert.Equal(-80f, MixerDb("SFXVolume"));
        Assert.Equal("0%", Text("SFXText"));
        Assert.Equal("10.0", Text("SensitivityText"));
        Assert.Equal(10f, PlayerPrefs.GetFloat("MouseSensitivity"));

        // The reset SFX level of about −3.1 dB matches a volume near 0.7 (20·log10 0.7 ≈ −3.1).
        // Reset also restores fullscreen, sensitivity 0.2 and the Jump key.
        Run("click ResetSettingsButton");
        Assert.Equal(-3.1f, MixerDb("SFXVolume"), 1);
        Assert.True(Screen.fullScreen);
        Assert.Equal(0.2f, GameSettingsManager.Instance.GetMouseSensitivity());
        Assert.Equal("<Keyboard>/space", Effective("Player/Jump", 0));
    }

    [Fact]
    public void KeyButtonRebindsItsMovePartClearsTheOldHolderAndTheGameUsesItAfterARestart()
    {
        OpenSettings();
        Run("click BackwardKey\nwait 0.1");
        Assert.True(Find("RebindPanel").activeSelf);
        Assert.Contains("Назад", Text("RebindText"));

        Run("tap <Keyboard>/e\nwait 0.1");
        Assert.False(Find("RebindPanel").activeSelf);
        Assert.Equal("E", Text("BackwardKeyText"));
        // Move's parts sit at binding indices 1 (forward), 2 (backward) and 3 (left). E was held
        // by Interact, which is cleared to <NoPath>.
        Assert.Equal("<Keyboard>/w", Effective("Player/Move", 1));
        Assert.Equal("<Keyboard>/e", Effective("Player/Move", 2));
        Assert.Equal("<NoPath>", Effective("Player/Interact", 0));

        // Each new key is taken from its previous holder. K moves from Jump to Left, and D from
        // Right to Forward, so Jump and Right end with no path, shown in capitals.
        Run("click JumpKey\nwait 0.1\ntap <Keyboard>/k\nwait 0.2\nclick LeftKey\nwait 0.1\ntap <Keyboard>/k\nwait 0.1\nclick ForwardKey\nwait 0.1\ntap <Keyboard>/d\nwait 0.1");
        Assert.Equal("<NoPath>", Effective("Player/Jump", 0));
        Assert.Equal("<NOPATH>", Text("RightKeyText"));
        Run("click ApplyButton");

        // After Apply, the rebind survives into the Game scene, and holding E walks the player
        // backward past z = −1.
        Restart("Game");
        Assert.Equal("<Keyboard>/e", Effective("Player/Move", 2));
        Run("press <Keyboard>/e\nwait 0.5\nrelease <Keyboard>/e");
        Assert.True(Find("Player").transform.position.z < -1f);

        OpenSettings();
        // Reopened settings show the persisted rebinds; Reset Keys restores W, S, A and D.
        Assert.Equal(new[] { "D", "E", "K", "<NOPATH>" }, new[] { "Forward", "Backward", "Left", "Right" }.Select(k => Text(k + "KeyText")));
        Run("click ResetKeysButton");
        Assert.Equal(new[] { "W", "S", "A", "D" }, new[] { "Forward", "Backward", "Left", "Right" }.Select(k => Text(k + "KeyText")));
    }

    [Fact]
    public void SingleActionRebindsInteractivelyAndResetKeysRestoresTheDefaults()
    {
        OpenSettings();
        Run("click JumpKey\nwait 0.1\ntap <Keyboard>/k\nwait 0.2");
        Assert.Equal("<Keyboard>/k", Effective("Player/Jump", 0));
        Assert.Equal("K", Text("JumpKeyText"));
        Assert.False(Find("RebindPanel").activeSelf);

        Run("click ResetKeysButton");
        Assert.Equal("<Keyboard>/space", Effective("Player/Jump", 0));
        Assert.Equal("SPACE", Text("JumpKeyText"));
    }

    [Fact]
    public void EscapeOrFiveSecondsWithoutAKeyCancelTheRebinding()
    {
        OpenSettings();
        Run("click JumpKey\nwait 0.1\ntap <Keyboard>/escape\nwait 0.2");
        Assert.False(Find("RebindPanel").activeSelf);
        Assert.Equal("<Keyboard>/space", Effective("Player/Jump", 0));

        Run("click BackwardKey\nwait 0.1\ntap <Keyboard>/escape\nwait 0.1");
        Assert.False(Find("RebindPanel").activeSelf);
        Assert.Equal("<Keyboard>/s", Effective("Player/Move", 2));

        // After 4.8 seconds without a key the panel is still open, and by 5.2 seconds it has
        // closed. The K tapped after the second timeout binds nothing, and the cancel is recorded
        // on the MenuManager.
        Run("click LeftKey\nwait 4.8");
        Assert.True(Find("RebindPanel").activeSelf);
        Run("wait 0.4\nclick JumpKey\nwait 5.2\ntap <Keyboard>/k");
        Assert.False(Find("RebindPanel").activeSelf);
        Assert.Equal("<Keyboard>/a", Effective("Player/Move", 3));
        Assert.Equal("<Keyboard>/space", Effective("Player/Jump", 0));
        Assert.Contains("RebindCancel", Host.Where("MenuManager"));
    }

    [Fact]
    public void AKeyButtonNamedForNoMovePartDoesNotBlockFurtherRebinding()
    {
        Restart(null);
        // The forward button is given a name that matches no Move part. Rebinding it must still
        // end the rebind, so that Jump can be rebound afterwards.
        Host.RegisterScene("MenuWithDefaultNames", () => { MenuScene.Build(); Find("MenuManager").GetComponent<MenuManager>().MoveForwardAction = "Move/Forward"; });
        Host.LoadScene("MenuWithDefaultNames");
        Run("wait 6\nclick SettingsButton\nwait 0.4\nclick ForwardKey\nwait 0.1\ntap <Keyboard>/k\nwait 0.1\nclick JumpKey\nwait 0.1\ntap <Keyboard>/k\nwait 0.2");
        Assert.False(Find("RebindPanel").activeSelf);
        Assert.Equal("<Keyboard>/k", Effective("Player/Jump", 0));
    }

    [Fact]
    public void MenuCameraTurnsTowardTheCursorWithinItsLimits()
    {
        Restart("Menu");
        Transform camera = Find("Main Camera").transform;
        // With the mouse at (1920, 1080) the camera turns to its limits: 3 degrees of yaw and 4.5
        // degrees of upward pitch, which reads as 355.5 after wrapping. At the bottom centre, yaw
        // returns to 0 and pitch goes 4.5 degrees down.
        Run("set <Mouse>/position 1920 1080\nwait 1");
        Assert.Equal(3f, camera.eulerAngles.y, 1);
        Assert.Equal(360f - 4.5f, camera.eulerAngles.x, 1);

        Run("set <Mouse>/position 960 0\nwait 1");
        Assert.True(camera.eulerAngles.y < 0.05f || camera.eulerAngles.y > 359.95f);
        Assert.Equal(4.5f, camera.eulerAngles.x, 1);

        Restart("Menu");
        camera = Find("Main Camera").transform;
        // The limits are relative to the starting rotation, so a centred cursor keeps the camera
        // at (350, 90).
        camera.rotation = Quaternion.Euler(350f, 90f, 0f);
        Run("set <Mouse>/position 960 540\nwait 1");
        Assert.Equal(90f, camera.eulerAngles.y, 1);
        Assert.Equal(350f, camera.eulerAngles.x, 1);
    }

    [Fact]
    public void PlayerWalksAndLooksAtTheSavedSensitivity()
    {
        PlayerPrefs.SetFloat("MouseSensitivity", 0.5f);
        PlayerPrefs.Save();
        Restart("Game");
        Transform player = Find("Player").transform;
        // A saved sensitivity of 0.5 times a multiplier of 2 gives 1, so a 10-unit delta turns the
        // player 10 degrees. One second of walking reaches z between 4.5 and 5.2.
        player.GetComponent<PlayerSettings>().SensitivityMultiplier = 2f;
        Run("set <Mouse>/delta 10 0\nwait 0.05\npress <Keyboard>/w\nwait 1\nrelease <Keyboard>/w");
        Assert.InRange(player.position.z, 4.5f, 5.2f);
        Assert.Equal(10f, player.eulerAngles.y, 1);

        var fps = player.GetComponent<FPSController>();
        // With movement and look both switched off, neither the strafe nor the mouse changes
        // position or yaw.
        fps.SetEnabled(false);
        fps.SetLookEnabled(false);
        float x = player.position.x;
        Run("press <Keyboard>/d\nset <Mouse>/delta 20 0\nwait 0.5\nrelease <Keyboard>/d");
        Assert.Equal(x, player.position.x, 2);
        Assert.Equal(10f, player.eulerAngles.y, 1);

        fps.SetEnabled(true);
        fps.SetLookEnabled(true);
        // After SetSensitivity(2), a 10-unit delta adds 20 degrees, taking yaw from 10 to 30.
        // ReloadBindings must restore walking after Move was disabled, carrying the player more
        // than 1 unit away from z = 5.
        fps.SetSensitivity(2f);
        Kit.Input.FindAction("Player/Move").Disable();
        fps.ReloadBindings();
        Run("set <Mouse>/delta 10 0\nwait 0.1\npress <Keyboard>/s\nwait 0.5\nrelease <Keyboard>/s");
        Assert.Equal(30f, player.eulerAngles.y, 1);
        Assert.True(Vector3.Distance(player.position, new Vector3(player.position.x, 0f, 5f)) > 1f);
    }

    [Fact]
    public void CameraPitchStaysWithinItsLimits()
    {
        Restart("Game");
        // Pitch is clamped at 80 degrees each way. Looking fully up reads 280 (−80 wrapped), and
        // fully down reads 80.
        Run("set <Mouse>/delta 0 1000\nwait 0.1");
        Assert.Equal(280f, Find("Main Camera").transform.localRotation.eulerAngles.x, 1);
        Run("set <Mouse>/delta 0 -5000\nwait 0.1");
        Assert.Equal(80f, Find("Main Camera").transform.localRotation.eulerAngles.x, 1);
    }
}
