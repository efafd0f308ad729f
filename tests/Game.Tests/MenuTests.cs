/*
 * Drives the menu scene through timed waits and clicks. It checks the intro sequence, the window
 * cross-fades and the start and exit paths by reading canvas-group alpha and interactability,
 * active objects, the active scene and the host's quit flag. Each test restarts the Menu scene
 * first, so none depends on another's state.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>M1 Intro, M2 Menu windows.</summary>
public class MenuTests : SceneTest
{
    [Fact]
    public void IntroPlaysTheLogoThenTheDisclaimerThenShowsTheMenu()
    {
        Restart("Menu");
        int finished = 0;
        Find("Canvas").GetComponent<DisclaimerManager>().OnDisclaimerFinished.AddListener(() => finished++);

        // At 1.4 seconds the logo is fully shown and the disclaimer not yet active. By 2.6 seconds
        // the logo is gone and the disclaimer shown. By 5.6 seconds the menu is visible and
        // interactable, and the finished event has fired once.
        Run("wait 1.4");
        Assert.Equal(1f, Group("Logo").alpha);
        Assert.False(Find("Disclaimer").activeSelf);

        Run("wait 1.2");
        Assert.False(Find("Logo").activeSelf);
        Assert.Equal(1f, Group("Disclaimer").alpha);
        Assert.False(Find("Menu").activeSelf);

        Run("wait 3");
        Assert.False(Find("Disclaimer").activeSelf);
        Assert.Equal(1f, Group("Menu").alpha);
        Assert.True(Group("Menu").interactable);
        Assert.Equal(1, finished);
    }

    [Fact]
    public void ButtonsCrossFadeTheWindowsAndStartLoadsTheGameBehindTheLoadingScreen()
    {
        Restart("Menu");
        Run("wait 6");
        Assert.True(Host.Click("SettingsButton"));
        Run("wait 0.1");
        Assert.InRange(Group("Settings").alpha, 0.1f, 0.9f);
        // A click during the fade is expected to be refused. After 0.4 seconds the fade is
        // complete, and the main menu's buttons are refused instead.
        Assert.False(Host.Click("SettingsBackButton"));
        Run("wait 0.3");
        Assert.Equal(1f, Group("Settings").alpha);
        Assert.Equal(0f, Group("MainMenu").alpha);
        Assert.False(Host.Click("NewGameButton"));

        // Half a second after Start the loading screen is up and Menu is still the active scene.
        // By 1.2 seconds Game is active.
        Run("click SettingsBackButton\nwait 0.4\nclick NewGameButton\nwait 0.4\nclick StartButton\nwait 0.5");
        Assert.True(Find("LoadingScreen").activeInHierarchy);
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        Run("wait 0.7");
        Assert.Equal("Game", SceneManager.GetActiveScene().name);
        Assert.NotNull(Find("Player"));
    }

    [Fact]
    public void ExitWindowsQuitButtonEndsTheProgram()
    {
        Restart("Menu");
        // Once Quit is requested, the exit window stays at full alpha even though its back button
        // is clicked afterwards.
        Run("wait 6\nclick ExitButton\nwait 0.4\nclick QuitButton\nwait 1\nclick ExitBackButton");
        Assert.True(Host.QuitRequested);
        Assert.Equal(1f, Group("Exit").alpha);
    }
}
