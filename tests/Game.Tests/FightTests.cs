// Tests of the Game scene's fight part (jobs G2–G9, G14) through the example's scene, and of the rules they rest on.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class FightTests : SceneTest
{
    /// <summary>
    /// Looked up again on every use, so after each Restart it reads the new scene's player rather
    /// than a destroyed one.
    /// </summary>
    private static PlayerStats Stats => Find("Player").GetComponent<PlayerStats>();

    /// <summary>
    /// Escapes the fragment first, so parentheses and dots in log messages are matched literally.
    /// Counts non-overlapping occurrences.
    /// </summary>
    private static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;

    [Fact]
    public void G2_HealthBarFollowsDamageAndDeathShowsTheDeathScreen_StaminaBarHidesWhenFull()
    {
        Restart("Game");
        Run("wait 0.1");
        // 80 damage from a full 100 leaves 20, so the fill reads 0.2. The red differs from the one
        // expected at 0.5, so the bar colour is expected to change with the health level.
        Stats.TakeDamage(80f);
        Assert.Contains("HealthFill [Image] fill 0.2 color 0.9,0.1,0.1,1", Host.Screen());
        Assert.Contains("HealthText \"20/100\"", Host.Screen());
        // 20 + 30 = 50, giving a fill of 0.5.
        Stats.Heal(30f);
        Assert.Contains("HealthFill [Image] fill 0.5 color 0.8,0.2,0.2,1", Host.Screen());
        // 60 damage on 50 health takes it below zero, which must bring up the death screen and the
        // death log line.
        Stats.TakeDamage(60f);
        Assert.Contains("DeathText \"Вы погибли\"", Host.Screen());
        Assert.Contains("Player погиб!", Log);
        Stats.ResetStats();
        Assert.Contains("HealthText \"100/100\"", Host.Screen());

        // After 2.5 seconds at full stamina the stamina text is expected to be gone. Draining 30
        // of 100 then shows it again at 70, with a fill of 0.7.
        Run("wait 2.5");
        Assert.DoesNotContain("StaminaText", Host.Screen());
        Stats.DrainStamina(30f);
        Run("wait 0.1");
        Assert.Contains("StaminaFill [Image] fill 0.7", Host.Screen());
        Assert.Contains("StaminaText \"70\"", Host.Screen());
    }

    [Fact]
    public void G3_SwitchWeaponTogglesSwordAndHand_ArmFramesAdvanceAndEnd()
    {
        Restart("Game");
        Run("wait 0.3");
        Image arm = Find("Arm").GetComponent<Image>();
        // Two reads 0.25 seconds apart must show different idle frames, so the idle loop advances
        // within that time.
        string frame = arm.sprite.name;
        Run("wait 0.25");
        Assert.StartsWith("Arm_idle_", arm.sprite.name);
        Assert.NotEqual(frame, arm.sprite.name);

        // The key toggles. The first tap shows the sword and hides the arm image; the second hides
        // the sword and resets the arm to its first idle frame.
        Run("tap <Keyboard>/1");
        Assert.True(Find("Sword").activeSelf);
        Assert.Contains("Arm [Image] off", Host.Screen());
        Run("tap <Keyboard>/1");
        Assert.False(Find("Sword").activeSelf);
        Assert.Contains("Arm [Image] fill 1 color 1,1,1,1 sprite Arm_idle_0", Host.Screen());

        var ended = new List<string>();
        ArmAnimator animator = Find("Arm").GetComponent<ArmAnimator>();
        animator.onAnimationEnded.AddListener(ended.Add);
        // The end event must not fire by 0.3 seconds, but must fire exactly once, with the clip
        // name, by 0.6 seconds.
        animator.Play("pickup");
        Run("wait 0.3");
        Assert.Empty(ended);
        Run("wait 0.3");
        Assert.Equal(new[] { "pickup" }, ended);
    }

    [Fact]
    public void G4_AttackNeedsTheSword_CostsStaminaAndTriggersTheSword_HasACooldown()
    {
        Restart("Game");
        // Attacking without the sword only logs a refusal.
        Run("wait 0.6\ntap <Mouse>/leftButton");
        Assert.Contains("Меч не экипирован!", Log);
        // The second click comes during the cooldown. The sword therefore triggers once, and
        // stamina drops by one attack cost: 100 − 15 = 85.
        Run("tap <Keyboard>/1\ntap <Mouse>/leftButton\ntap <Mouse>/leftButton");
        Assert.Contains("animator: Attack(trigger x1)", Host.Where("Sword"));
        Assert.Contains("Кулдаун атаки!", Log);
        Assert.Contains("StaminaText \"85\"", Host.Screen());
        // Half a second is enough for the cooldown to pass, so the trigger count reaches 2.
        Run("wait 0.5\ntap <Mouse>/leftButton");
        Assert.Contains("Attack(trigger x2)", Host.Where("Sword"));
        // While block is held an attack is refused, and the count stays at 2.
        Run("press <Keyboard>/q\nwait 0.1\ntap <Mouse>/leftButton");
        Assert.Contains("Игрок блокирует - атака невозможна!", Log);
        Assert.Contains("Attack(trigger x2)", Host.Where("Sword"));
    }

    [Fact]
    public void AttackAndSwitchStillWorkAfterTheirScriptsAreDisabledAndEnabledAgain()
    {
        Restart("Game");
        Run("wait 0.6");
        // Each script is disabled and re-enabled. Its input handling must come back with it, or
        // the key and click below would do nothing.
        foreach (Behaviour script in new Behaviour[] { Find("Player").GetComponent<WeaponSwitcher>(), Find("Player").GetComponent<SimpleCombat>() })
        {
            script.enabled = false;
            script.enabled = true;
        }
        Run("tap <Keyboard>/1\ntap <Mouse>/leftButton");
        Assert.True(Find("Sword").activeSelf);
        Assert.Contains("animator: Attack(trigger x1)", Host.Where("Sword"));
    }

    [Fact]
    public void G5_HoldingBlockWithTheSwordBlocksAndDrainsStamina()
    {
        Restart("Game");
        // Without the sword, holding block neither blocks nor costs stamina.
        Run("wait 0.3\npress <Keyboard>/q\nwait 0.2\nrelease <Keyboard>/q");
        Assert.False(Stats.IsBlocking);
        Assert.Equal(100f, Stats.CurrentStamina);

        // With the sword, about half a second of holding must drain 35 to 45 stamina and set the
        // sword animator's IsBlocking flag.
        Run("tap <Keyboard>/1\npress <Keyboard>/q\nwait 0.5");
        Assert.True(Stats.IsBlocking);
        Assert.Contains("animator: IsBlocking=True", Host.Where("Sword"));
        Assert.InRange(Stats.CurrentStamina, 55f, 65f);
        Run("release <Keyboard>/q\nwait 0.1");
        Assert.False(Stats.IsBlocking);
        Assert.Contains("IsBlocking=False", Host.Where("Sword"));
    }

    [Fact]
    public void BlockingKeepsTheWeaponSwitcherItIsGivenOnAnotherObject()
    {
        Restart("Game");
        Run("wait 0.3");
        GameObject player = Find("Player");
        WeaponSwitcher hands = new GameObject("Hands").AddComponent<WeaponSwitcher>();
        // Components added to an inactive object are not woken until it is activated. Both fields
        // are therefore in place before the new BlockingSystem first runs.
        player.SetActive(false);
        BlockingSystem blocking = player.AddComponent<BlockingSystem>();
        Kit.Set(blocking, "_inputActions", Kit.Input);
        Kit.Set(blocking, "_weaponSwitcher", hands);
        player.SetActive(true);
        Run("wait 0.1");
        // The sword is equipped on the separate switcher, not on the player's own one, and
        // blocking must still follow it.
        hands.EquipSword();
        Run("press <Keyboard>/q\nwait 0.1");
        Assert.True(Stats.IsBlocking);
    }

    [Fact]
    public void G6_SprintWhileMovingSidewaysDashes_ForwardDoesNot()
    {
        Restart("Game");
        // A sideways sprint is a dash. It carries the player past x = −6 and costs 20 stamina (100
        // → 80).
        Run("wait 0.3\npress <Keyboard>/a\ntap <Keyboard>/leftShift\nwait 0.3\nrelease <Keyboard>/a");
        Assert.True(Find("Player").transform.position.x < -6f);
        Assert.Contains("StaminaText \"80\"", Host.Screen());

        // The one-second wait lets the dash become available again. A forward sprint is refused,
        // so only normal walking moves the player, leaving z between 1 and 2.
        Run("wait 1\npress <Keyboard>/w\ntap <Keyboard>/leftShift\nwait 0.3\nrelease <Keyboard>/w");
        Assert.Contains("Рывок вперед запрещен!", Log);
        Assert.InRange(Find("Player").transform.position.z, 1f, 2f);
    }

    [Fact]
    public void G7_SwordSwaysWithTheMouseTiltsWithMovementAndReturns()
    {
        Restart("Game");
        Run("wait 0.3\ntap <Keyboard>/1\nwait 0.1");
        Transform sword = Find("Sword").transform;
        Vector3 rest = sword.localPosition;
        // Mouse movement to the right must push the sword left by more than 0.005. Three seconds
        // later it must be back within 0.001 of rest.
        Run("set <Mouse>/delta 100 0\nwait 0.1");
        Assert.True(sword.localPosition.x < rest.x - 0.005f);
        Run("wait 3");
        Assert.True((sword.localPosition - rest).magnitude < 0.001f);

        Run("press <Keyboard>/d\nwait 1");
        // Euler angles wrap into 0–360, so 357 to 359.5 means a roll of −0.5 to −3 degrees while
        // strafing right.
        float tilt = sword.localRotation.eulerAngles.z;
        Assert.InRange(tilt, 357f, 359.5f);
        Run("release <Keyboard>/d\nwait 3");
        Assert.True(Quaternion.Angle(sword.localRotation, Quaternion.identity) < 0.05f);
    }

    [Fact]
    public void TheSwordTiltsAndReturnsToItsOwnRestRotation()
    {
        Restart("Game");
        Transform sword = Find("Sword").transform;
        // The rest rotation is set before the scene starts running, so the sway has to return to
        // this pose, not to identity.
        Quaternion rest = Quaternion.Euler(20f, 0f, 0f);
        sword.localRotation = rest;
        Run("wait 0.3\ntap <Keyboard>/1\npress <Keyboard>/d\nwait 1\nrelease <Keyboard>/d\nwait 3");
        Assert.True(Quaternion.Angle(sword.localRotation, rest) < 0.05f);
    }

    [Fact]
    public void G8_PauseStopsTimeAndThePlayer_ItsSettingsAreSaved_EscapeResumes()
    {
        Restart("Game");
        // Mouse movement during the pause must not turn the player, whose yaw stays 0.
        Run("wait 0.5\ntap <Keyboard>/escape\nset <Mouse>/delta 50 0\nwait 0.1");
        Assert.Contains("PauseTitle \"Пауза\"", Host.Screen());
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.Equal(0f, Find("Player").transform.eulerAngles.y);

        // A music value of 0.5 maps to 20·log10(0.5) ≈ −6.02 dB in the mixer. Each value is also
        // written to PlayerPrefs at once.
        Run("click PauseSettingsButton\nslider PauseMusicSlider 0.5\nslider PauseSensitivitySlider 3\ntoggle PauseVsyncToggle off");
        Assert.Contains("PauseMusicText \"50%\"", Host.Screen());
        Assert.Equal(0.5f, PlayerPrefs.GetFloat("MusicVolume"));
        Assert.True(Kit.Mixer.GetFloat("MusicVolume", out float db) && Mathf.Abs(db + 6.02f) < 0.01f);
        Assert.Equal(3f, PlayerPrefs.GetFloat("MouseSensitivity"));
        Assert.Equal(0, QualitySettings.vSyncCount);
        Run("click PauseSettingsBackButton");
        Assert.Contains("ResumeButton", Host.Screen());
        Assert.DoesNotContain("PauseMusicSlider", Host.Screen());

        // After resuming, the sensitivity of 3 turns a 10-unit mouse delta into 30 degrees of yaw.
        Run("tap <Keyboard>/escape\nset <Mouse>/delta 10 0\nwait 0.1");
        Assert.DoesNotContain("PauseMenu", Host.Screen());
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.Equal(30f, Find("Player").transform.eulerAngles.y, 1);

        // A fresh scene reads the saved values back, with sensitivity shown to one decimal.
        Restart("Game");
        Run("wait 0.5\ntap <Keyboard>/escape\nwait 0.1\nclick PauseSettingsButton");
        Assert.Contains("PauseMusicText \"50%\"", Host.Screen());
        Assert.Contains("PauseSensitivityText \"3.0\"", Host.Screen());
    }

    [Fact]
    public void ClosePauseOnItsOwnKeyResumesOnceTheMinimumPauseHasPassed()
    {
        Restart("Game");
        var pause = Find("PauseManager").GetComponent<InGameSettingsManager>();
        // Moves the close binding off Escape, so only the new key is tested. The half-second wait
        // lets the minimum pause time pass before the key is pressed.
        pause.ClosePauseAction.action.ApplyBindingOverride(0, new InputBinding { overridePath = "<Keyboard>/backspace" });
        Run("wait 0.5\ntap <Keyboard>/escape\nwait 0.5\ntap <Keyboard>/backspace");
        Assert.False(pause.IsPaused);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void G9_ReturnToMenuRestoresTimeAndCursor_TheLoaderReloadsLoadsAdditivelyAndUnloads()
    {
        Restart("Game");
        // F10 from the pause menu returns to the menu, which must undo the paused time scale and
        // show the cursor.
        Run("wait 0.5\ntap <Keyboard>/escape\ntap <Keyboard>/f10");
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(Cursor.visible);
        Assert.Null(Find("Player"));

        Restart("Game");
        Run("wait 0.1");
        Stats.TakeDamage(100f);
        // The loading screen is still up at 0.5 seconds, and the reloaded Game scene is active by
        // 1.1 seconds, with full health and no death text.
        Run("click RestartButton\nwait 0.5");
        Assert.Contains("GameLoadingText", Host.Screen());
        Run("wait 0.6");
        Assert.Equal("Game", SceneManager.GetActiveScene().name);
        Assert.Contains("HealthText \"100/100\"", Host.Screen());
        Assert.DoesNotContain("DeathText", Host.Screen());

        SceneLoader loader = Find("GameSceneLoader").GetComponent<SceneLoader>();
        loader.ShowLoadingScreen = false;
        loader.LoadAdditive = true;
        // Loads scene index 0 additively, which adds the menu's objects while the player stays.
        // Unloading then removes the game and leaves Menu as the active scene.
        loader.LoadScene(0);
        Run("wait 0.1");
        Assert.NotNull(Find("MenuManager"));
        Assert.NotNull(Find("Player"));
        loader.UnloadCurrentScene();
        Run("wait 0.1");
        Assert.Null(Find("Player"));
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void G14_WalkingIntoTheZoneShowsItsNameOnce()
    {
        Restart("Game");
        Run("wait 0.1\npress <Keyboard>/d\nwait 2.3");
        // The regex demands that the line end right after the alpha of 1, so the text must be
        // fully opaque with nothing after it.
        Assert.Matches("ZoneText \"Старый лес\" color 1,1,1,1(\n|$)", Host.Screen());
        Run("wait 1.5\nrelease <Keyboard>/d\nwait 1");
        Assert.DoesNotContain("ZoneText", Host.Screen());
        // Walking back out and in again must not show the name a second time, and the entry log
        // line appears only once.
        Run("press <Keyboard>/a\nwait 1.5\nrelease <Keyboard>/a\nwait 0.6");
        Assert.DoesNotContain("ZoneText", Host.Screen());
        Assert.Equal(1, Count(Log, "Триггер активирован объектом: Player"));
    }

    [Fact]
    public void ExhaustedStaminaRefusesAttackAndDodgeUntilItRecoversAFifth()
    {
        Restart("Game");
        Run("wait 0.3\ntap <Keyboard>/1");
        // Draining all 100 points marks stamina as exhausted and turns the empty bar another
        // colour.
        Stats.DrainStamina(100f);
        Assert.True(Stats.IsStaminaExhausted);
        Assert.Contains("StaminaFill [Image] fill 0 color 0.9,0.3,0.2,1", Host.Screen());
        // Stamina is still 0 after 0.4 seconds, so regeneration is delayed at least that long
        // after the drain.
        Run("wait 0.4");
        Assert.Equal(0f, Stats.CurrentStamina);
        Run("wait 1\ntap <Mouse>/leftButton\npress <Keyboard>/a\ntap <Keyboard>/leftShift\nrelease <Keyboard>/a");
        Assert.Contains("Недостаточно стамины!", Log);
        Assert.DoesNotContain("Рывок в направлении", Log);
        Assert.True(Stats.IsStaminaExhausted);
        // 10–19 sits just under a fifth of the 100-point bar. Exhaustion therefore still holds,
        // and both the attack and the dodge are refused.
        Assert.InRange(Stats.CurrentStamina, 10f, 19f);

        // Within another half second, stamina passes the threshold, exhaustion clears and
        // attacking works again.
        Run("wait 0.5");
        Assert.False(Stats.IsStaminaExhausted);
        Assert.Contains("[StaminaUI] Стамина восстановлена до 50%", Log);
        Run("tap <Mouse>/leftButton");
        Assert.Contains("animator: Attack(trigger x1)", Host.Where("Sword"));
    }

    [Fact]
    public void AHitWhileBlockingCostsStaminaNotHealth_ExhaustionEndsTheBlock()
    {
        Restart("Game");
        Run("wait 0.3\ntap <Keyboard>/1\npress <Keyboard>/q\nwait 0.1");
        float before = Stats.CurrentStamina;
        // A hit while blocking leaves health at 100 and instead costs 80 stamina, although the hit
        // itself is only 30 damage.
        Stats.TakeDamage(30f, Find("Sword"));
        Assert.Equal(100f, Stats.CurrentHealth);
        Assert.Equal(before - 80f, Stats.CurrentStamina, 2);

        // Blocking uses up the remaining stamina within 0.3 seconds. Exhaustion then ends the
        // block, and the next hit costs 30 health.
        Run("wait 0.3");
        Assert.True(Stats.IsStaminaExhausted);
        Assert.False(Stats.IsBlocking);
        Assert.Contains("IsBlocking=False", Host.Where("Sword"));
        Stats.TakeDamage(30f);
        Assert.Equal(70f, Stats.CurrentHealth);
    }

    [Fact]
    public void DodgeGoesSidewaysOrBackRelativeToThePlayer_ThenCoolsDown()
    {
        Restart("Game");
        // The second tap falls within the dodge cooldown, so only one dodge is logged, backward
        // along −z.
        Run("wait 0.3\npress <Keyboard>/s\ntap <Keyboard>/leftShift\ntap <Keyboard>/leftShift\nwait 0.3\nrelease <Keyboard>/s");
        Assert.Contains("Рывок в направлении: (0.00, 0.00, -1.00)", Log);
        Assert.Equal(1, Count(Log, "Рывок в направлении"));
        Assert.True(Find("Player").transform.position.z < -6f);

        // With the player turned 90 degrees about y, its left (−1, 0, 0) maps to world (0, 0, 1).
        // A rounded −0.00 is normalised so that the text compares.
        Find("Player").transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        Run("wait 1\npress <Keyboard>/a\ntap <Keyboard>/leftShift\nrelease <Keyboard>/a");
        Assert.Contains("Рывок в направлении: (0.00, 0.00, 1.00)", Log.Replace("-0.00", "0.00"));
    }

    [Fact]
    public void TriggerEnterAndExitComeOnceEachForThePlayerOnly()
    {
        Restart("Game");
        Run("wait 0.1");
        // An object other than the player, at x = 10 where the player is later placed, must not
        // produce a trigger message.
        var crate = new GameObject("Crate");
        crate.AddComponent<BoxCollider>();
        crate.transform.position = new Vector3(10f, 1f, 0f);
        Run("wait 0.1");
        Assert.DoesNotContain("Триггер активирован", Log);

        Transform player = Find("Player").transform;
        // Two visits give one entry message but two exit messages.
        foreach (float x in new[] { 10f, 20f, 10f, 20f })
        {
            player.position = new Vector3(x, 0f, 0f);
            Run("wait 0.1");
        }
        Assert.Equal(1, Count(Log, "Триггер активирован объектом: Player"));
        Assert.Equal(2, Count(Log, "Объект вышел из триггера: Player"));
    }
}
