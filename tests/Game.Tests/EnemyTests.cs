// Tests of the Game scene's enemies part (jobs G15–G22) through the example's scene, and of the rules they rest on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.AI;
using WaveSystem;
using Xunit;

/// <summary>
/// Each test begins with Restart("Game"), either directly or through EnterArena, then drives the
/// scene with scripted input and frame steps and asserts on the log, the host's screen text and
/// object state.
/// </summary>
public class EnemyTests : SceneTest
{
    /// <summary>
    /// Expression-bodied, so each access runs Find again instead of caching the manager across a
    /// Restart; the same holds for the other lookups below.
    /// </summary>
    private static WaveManager Waves => Find("WaveManager").GetComponent<WaveManager>();

    /// <summary>
    /// Reads the private _waves list by name; index 0 is wave 1, whose prefab spawns as
    /// Skeleton(Clone), and index 1 is wave 2, whose prefab spawns as SkeletonBrute(Clone). Kit.Set
    /// calls in the tests change these WaveData objects in place.
    /// </summary>
    private static List<WaveData> WaveList => (List<WaveData>)Field(Waves, "_waves");

    private static PlayerStats Stats => Find("Player").GetComponent<PlayerStats>();

    private static Vector3 PlayerAt => Find("Player").transform.position;

    /// <summary>
    /// Recomputed on every read, so a count taken after frames have run reflects spawns and also
    /// bodies whose EnemyStats has been stripped.
    /// </summary>
    private static EnemyStats[] Enemies => UnityEngine.Object.FindObjectsOfType<EnemyStats>();

    /// <summary>
    /// Escape makes the text match literally: in "[EnemyHealth] Игрок не блокирует" the brackets
    /// would otherwise form a character class. Matches counts non-overlapping occurrences across
    /// the whole log.
    /// </summary>
    private int Count(string part) => Regex.Matches(Log, Regex.Escape(part)).Count;

    /// <summary>Turns the player to the arena and walks in: wave 1 starts; the player stands at (0, 0, -15) facing -z.</summary>
    private void EnterArena()
    {
        Restart("Game");
        // The 0.1 s wait lets the mouse turn apply before w is held, so the three-second walk goes
        // in the turned direction.
        Run("set <Mouse>/delta 900 0\nwait 0.1\npress <Keyboard>/w\nwait 3\nrelease <Keyboard>/w");
    }

    /// <summary>Turns the player at the origin to face the empty south and puts a copy of a wave's enemy prefab there.</summary>
    private static EnemyStats Spawn(int wave, float z)
    {
        Run("set <Mouse>/delta 900 0\nwait 0.1");
        // Unity names the instance after the prefab with "(Clone)" appended, which is the name the
        // log and Host.Where assertions use.
        return UnityEngine.Object.Instantiate(WaveList[wave].EnemyPrefab, new Vector3(0f, 0f, z), Quaternion.identity).GetComponent<EnemyStats>();
    }

    /// <summary>Deals a killing blow, waiting out a block (Random has no seed: the skeletons never block, the brutes may).</summary>
    private static void Kill(EnemyStats enemy)
    {
        // Capped at 600 tries so a brute that keeps blocking cannot hang the test. While it
        // blocks, a frame is stepped instead of hitting, because a blocked hit leaves health
        // unchanged (see G18, where 25 damage during a block leaves 100).
        for (int i = 0; i < 600 && !enemy.IsDead; i++)
        {
            if (enemy.IsBlocking)
            {
                Host.Step();
            }
            else
            {
                enemy.TakeDamage(1000f);
            }
        }
        // Fails if all 600 tries pass without a death.
        Assert.True(enemy.IsDead);
    }

    /// <summary>Runs frames until the condition holds (at most that long).</summary>
    private static void WaitFor(Func<bool> condition, float seconds)
    {
        // Time advances by Host.FrameTime per step, so the limit is simulated seconds, not
        // wall-clock time. The condition is checked before each step, so a condition that already
        // holds costs no frames.
        for (float t = 0f; t < seconds && !condition(); t += Host.FrameTime)
        {
            Host.Step();
        }
        Assert.True(condition());
    }

    /// <summary>
    /// The clamp keeps Acos defined when rounding pushes the dot product just past ±1, for example
    /// 1.0000001 for two equal directions, which would otherwise give NaN. The result is in
    /// degrees, from 0 to 180.
    /// </summary>
    private static float Angle(Vector3 a, Vector3 b) => (float)(Math.Acos(Math.Clamp(Vector3.Dot(a.normalized, b.normalized), -1f, 1f)) * 180.0 / Math.PI);

    /// <summary>
    /// Passing true includes inactive children, which is needed for SkeletonWeapon because it stays
    /// inactive until an attack. First throws when no child has the name.
    /// </summary>
    private static GameObject Child(Component parent, string name) => parent.GetComponentsInChildren<Transform>(true).First(t => t.name == name).gameObject;

    /// <summary>
    /// Ignores height, so (0, 1, 3) and (0, 0, 0) are 3 apart; range checks then depend only on
    /// ground position.
    /// </summary>
    private static float Flat(Vector3 a, Vector3 b) => Vector3.Distance(new Vector3(a.x, 0f, a.z), new Vector3(b.x, 0f, b.z));

    [Fact]
    public void G15_TheArenaStartsTheWaves_EnemiesComeOneByOne_KillsCompleteEachWave_TheNextStartsAfterTheDelay()
    {
        EnterArena();
        Assert.Contains("[WaveManager] Starting Wave 1 (2 enemies)", Log);
        // Wave 1 has two enemies but only one is present on entry; the second appears within the
        // next 2.1 s.
        Assert.Single(Enemies);
        Assert.Contains("WaveStatus \"Волна идёт\"", Host.Screen());
        Run("wait 2.1");
        Assert.Equal(2, Enemies.Length);

        Stats.TakeDamage(50f);
        foreach (EnemyStats enemy in Enemies)
        {
            Kill(enemy);
        }
        Assert.Contains("[WaveManager] Wave 1 completed!", Log);
        Assert.Contains("WaveStatus \"Волна 1 отбита\"", Host.Screen());
        // The 50 damage leaves 50 health, so reading 80 after the wave is cleared shows that 30
        // was restored by then.
        Assert.Equal(80f, Stats.CurrentHealth);
        Run("wait 2.9");
        Assert.DoesNotContain("Starting Wave 2", Log);
        // Wave 2 has not started 2.9 s after completion but has started by 3.1 s. The further 1.6
        // s gives its second brute time to appear before the count below.
        Run("wait 0.2\nwait 1.6");
        Assert.Contains("[WaveManager] Starting Wave 2 (2 enemies)", Log);
        // Filtering by clone name keeps only wave 2's brutes and leaves out anything else still
        // found.
        EnemyStats[] brutes = Enemies.Where(e => e.name == "SkeletonBrute(Clone)").ToArray();
        Assert.Equal(2, brutes.Length);
        foreach (EnemyStats brute in brutes)
        {
            Kill(brute);
        }
        Assert.Contains("WaveStatus \"Волна 2 отбита\"", Host.Screen());
        // The same delay of about three seconds follows the last wave before the all-waves message
        // appears.
        Run("wait 3.1");
        Assert.Contains("[WaveManager] All waves completed!", Log);
        Assert.Contains("WaveStatus \"Арена пройдена\"", Host.Screen());
    }

    [Fact]
    public void LeavingTheArenaPausesTheSpawning_ComingBackResumes_ThePlayersDeathStopsTheWaves()
    {
        EnterArena();
        // Backing out for 2 s and then waiting 3 s is longer than the 2.1 s spawn gap seen in G15,
        // yet the count stays at one, so spawning pauses while the player is outside.
        Run("press <Keyboard>/s\nwait 2\nrelease <Keyboard>/s\nwait 3");
        Assert.Single(Enemies);
        Run("press <Keyboard>/w\nwait 2\nrelease <Keyboard>/w\nwait 0.1");
        // The second enemy appears within 0.1 s of walking back in.
        Assert.Equal(2, Enemies.Length);

        Stats.TakeDamage(1000f);
        // Lethal damage ends the wave at once. Kills made afterwards produce no "Enemy killed"
        // line, so they are not counted.
        Assert.False(Waves.IsWaveActive);
        foreach (EnemyStats enemy in Enemies)
        {
            Kill(enemy);
        }
        Assert.DoesNotContain("Enemy killed", Log);
    }

    [Fact]
    public void EnemiesSpawnOnlyAtActiveSpawnPoints_NoneActiveSpawnsNothing()
    {
        Restart("Game");
        // With 24 enemies and no delay, all of them exist after 0.5 s.
        Kit.Set(WaveList[0], "_enemyCount", 24);
        Kit.Set(WaveList[0], "_spawnDelay", 0f);
        Waves.StartWaves();
        Run("wait 0.5");
        // Distinct uses Vector3 equality, and ordering by x puts West before East, so the
        // assertion shows that every enemy stood on one of the two points and that both points
        // were used.
        Vector3[] places = Enemies.Select(e => e.transform.position).Distinct().OrderBy(p => p.x).ToArray();
        Assert.Equal(24, Enemies.Length);
        Assert.Equal(new[] { Find("SpawnPointWest").transform.position, Find("SpawnPointEast").transform.position }, places);

        Restart("Game");
        Kit.Set(Find("SpawnPointWest").GetComponent<SpawnPoint>(), "_isActive", false);
        Kit.Set(Find("SpawnPointEast").GetComponent<SpawnPoint>(), "_isActive", false);
        Waves.StartWaves();
        Run("wait 0.1");
        Assert.Empty(Enemies);
        Assert.Contains("[WaveManager] No active spawn points!", Log);
    }

    [Fact]
    public void EachEnemyIsCountedOnceByItsOwnDeath()
    {
        EnterArena();
        Run("wait 2.1");
        EnemyStats first = Enemies[0], second = Enemies[1];
        Kill(second);
        // Hitting a dead enemy again must add neither a second kill line nor progress.
        second.TakeDamage(1000f);
        Assert.Contains("Progress: 1/2", Log);
        Assert.Equal(1, Count("Enemy killed"));
        Assert.Equal(1, Waves.GetRemainingEnemies());
        Assert.True(Waves.IsWaveActive);
        // The prefab carries two persistent OnDeath listeners, yet a single kill produced exactly
        // one "Enemy killed" line.
        Assert.Equal(2, WaveList[0].EnemyPrefab.GetComponent<EnemyStats>().OnDeath.GetPersistentEventCount());

        Kill(first);
        Assert.Contains("Progress: 2/2", Log);
        Assert.False(Waves.IsWaveActive);
        Assert.Empty(Waves.ActiveEnemies);
    }

    [Fact]
    public void StartWavesDuringAWaveIsRefused_ThePlayersDeathBetweenWavesCancelsTheNext()
    {
        EnterArena();
        // StartWaves is called while wave 1 is running. Exactly two enemies after 2.1 s shows that
        // no second wave 1 was begun.
        Waves.StartWaves();
        Run("wait 2.1");
        Assert.Equal(2, Enemies.Length);

        foreach (EnemyStats enemy in Enemies)
        {
            Kill(enemy);
        }
        Stats.TakeDamage(1000f);
        // 3.5 s is longer than the gap before wave 2 in G15, so wave 2's absence comes from the
        // player's death and not from timing.
        Run("wait 3.5");
        Assert.DoesNotContain("Starting Wave 2", Log);
    }

    [Fact]
    public void G16_TheEnemyChasesThePlayer_DodgesAfterTwoQuickHits_PlaysItsSounds_StopsWhenDead()
    {
        Restart("Game");
        EnemyStats enemy = Spawn(0, -12f);
        Run("wait 1");
        Assert.Contains("[Skeleton(Clone)] Начал преследование", Log);
        // Spawned 12 m away from a player standing still at the origin, the enemy has closed about
        // 3 m after one second.
        Assert.InRange(Flat(enemy.transform.position, PlayerAt), 8.5f, 9.5f);
        Assert.Contains("animator: Walk=True", Host.Where("Skeleton(Clone)"));
        // This is a regex: [12] accepts either SkeletonStep1 or SkeletonStep2 as the last clip
        // played.
        Assert.Matches("audio: last clip SkeletonStep[12]", Host.Where("Skeleton(Clone)"));
        Run("wait 3");
        // The chase stops at about 2 m (1.9 to 2.05), and the walk animation turns off.
        Assert.InRange(Flat(enemy.transform.position, PlayerAt), 1.9f, 2.05f);
        Assert.Contains("animator: Walk=False", Host.Where("Skeleton(Clone)"));

        WaitFor(() => Count("Начал атаку") == 1, 3f);
        Assert.Contains("audio: last clip SkeletonSwing", Host.Where("Skeleton(Clone)"));
        EnemyHealth health = enemy.GetComponent<EnemyHealth>();
        health.TakeDamage(10f);
        Assert.Contains("audio: last clip SkeletonHurt", Host.Where("Skeleton(Clone)"));
        // The first two hits are 0.6 s apart and cause no dodge. The third comes 0.1 s after the
        // second and does, so only hits close together in time count as quick.
        Run("wait 0.6");
        health.TakeDamage(10f);
        Assert.DoesNotContain("Уклонение!", Log);
        Run("wait 0.1");
        health.TakeDamage(10f);
        Assert.Contains("[Skeleton(Clone)] Уклонение! Дистанция: 3", Log);
        float before = Flat(enemy.transform.position, PlayerAt);
        Assert.False(enemy.GetComponent<EnemyController>().CanAttack);
        Run("wait 0.4");
        // Within 0.4 s of the dodge the enemy is more than 1 m farther away, and it cannot attack
        // until about a second later.
        Assert.True(Flat(enemy.transform.position, PlayerAt) > before + 1f);
        Run("wait 1");
        Assert.True(enemy.GetComponent<EnemyController>().CanAttack);

        Kill(enemy);
        Assert.Contains("audio: last clip SkeletonDeath", Host.Where("Skeleton(Clone)"));
        Assert.Contains("state Death", Host.Where("Skeleton(Clone)"));
        Vector3 place = enemy.transform.position;
        // Walking the player away moves the dead enemy's position by zero, so it no longer follows
        // the player.
        Run("press <Keyboard>/s\nwait 1\nrelease <Keyboard>/s");
        Assert.Equal(place, enemy.transform.position);
    }

    [Fact]
    public void SurroundingEnemiesTakeFreeSlots_TheFreedFrontSlotIsTakenAgain()
    {
        EnterArena();
        // Eight seconds is long enough for both wave 1 enemies to spawn and reach their slots.
        Run("wait 8");
        EnemyController first = Enemies[0].GetComponent<EnemyController>(), second = Enemies[1].GetComponent<EnemyController>();
        Assert.Equal(0, Field(first, "_currentSlotIndex"));
        Assert.Equal(1, Field(second, "_currentSlotIndex"));
        // Slot 0 lies within 10° of the direction the player faces, and slot 1 lies 20° to 100°
        // off that direction.
        Assert.InRange(Angle(Find("Player").transform.forward, first.transform.position - PlayerAt), 0f, 10f);
        Assert.InRange(Angle(Find("Player").transform.forward, second.transform.position - PlayerAt), 20f, 100f);

        Kill(first.GetComponent<EnemyStats>());
        Run("press <Keyboard>/s\nwait 0.6\nrelease <Keyboard>/s\nwait 2");
        // Once the first enemy is dead and the player has moved back and waited, the survivor
        // moves from slot 1 to slot 0, in front of the player at the usual 2 m.
        Assert.Equal(0, Field(second, "_currentSlotIndex"));
        Assert.InRange(Angle(Find("Player").transform.forward, second.transform.position - PlayerAt), 0f, 20f);
        Assert.InRange(Flat(second.transform.position, PlayerAt), 1.9f, 2.05f);
    }

    [Fact]
    public void AnEnemyTooCloseBacksAwayToItsDistance_WithoutAttacking()
    {
        Restart("Game");
        EnemyController enemy = Spawn(0, -6f).GetComponent<EnemyController>();
        Run("wait 3");
        // After 3 s the enemy rests about 2 m away. A quarter second of walking toward it brings
        // the player closer than that, which starts the backing away.
        Run("press <Keyboard>/w\nwait 0.25\nrelease <Keyboard>/w");
        Assert.Contains("[Skeleton(Clone)] Отбегание от игрока!", Log);
        Assert.False(enemy.CanAttack);
        int attacks = Count("Начал атаку");
        float farthest = 0f;
        // Steps at most 120 frames while _isBackingAway holds and records the largest distance
        // reached. It peaks at about 3 m, and the attack count must not change during the retreat.
        for (int i = 0; i < 120 && (bool)Field(enemy, "_isBackingAway"); i++)
        {
            Host.Step();
            farthest = Mathf.Max(farthest, Flat(enemy.transform.position, PlayerAt));
        }
        Assert.InRange(farthest, 2.95f, 3.1f);
        Assert.Equal(attacks, Count("Начал атаку"));
        Run("wait 1");
        // After backing away, the enemy returns to its 2 m distance within a second.
        Assert.InRange(Flat(enemy.transform.position, PlayerAt), 1.9f, 2.05f);
    }

    [Fact]
    public void ThreeSecondsAfterDeathTheEnemyIsStrippedToItsAnimator()
    {
        EnterArena();
        GameObject body = Enemies[0].gameObject;
        Kill(body.GetComponent<EnemyStats>());
        Run("wait 2.9");
        // Ten components remain at 2.9 s. By 3.1 s only Transform and Animator are left, and the
        // animator stays in its Death state.
        Assert.Equal(10, body.GetComponents<Component>().Length);
        Run("wait 0.2");
        Assert.Equal(new[] { typeof(Transform), typeof(Animator) }, body.GetComponents<Component>().Select(c => c.GetType()));
        Assert.EndsWith("state Death", Host.Where("Skeleton(Clone)"));
    }

    [Fact]
    public void G17_InRangeTheEnemyAttacksWithACooldown_ItsWeaponComesOutAndHurts_ABlockTakesTheBlow_DeathPutsItAway()
    {
        Restart("Game");
        EnemyStats enemy = Spawn(0, -8f);
        GameObject weapon = Child(enemy, "SkeletonWeapon");
        // The weapon child starts inactive, so Child must search inactive objects.
        Assert.False(weapon.activeSelf);
        WaitFor(() => Count("Начал атаку") == 1, 5f);
        Assert.True(weapon.activeSelf);
        Run("wait 0.1");
        // 0.1 s into the first attack, health has dropped from 100 to 92, matching the logged 8
        // damage. The weapon is inactive again by 0.4 s.
        Assert.Equal(92f, Stats.CurrentHealth);
        Assert.Contains("[EnemyWeapon] Нанесен урон игроку: 8", Log);
        Run("wait 0.3");
        Assert.False(weapon.activeSelf);
        Assert.Equal(1, Count("Активирован EnemyWeaponDamage"));
        Run("wait 1.6");
        // Two seconds after the first attack there is still only one, which shows the cooldown
        // between attacks.
        Assert.Equal(1, Count("Начал атаку"));

        // The blow lands on the player's block: health stays at 92 and stamina ends between 0 and
        // 20.
        Run("tap <Keyboard>/1\npress <Keyboard>/q");
        WaitFor(() => Count("Начал атаку") == 2, 1f);
        Run("wait 0.1\nrelease <Keyboard>/q");
        Assert.Equal(92f, Stats.CurrentHealth);
        Assert.InRange(Stats.CurrentStamina, 0f, 20f);

        WaitFor(() => Count("Начал атаку") == 3, 3f);
        Kill(enemy);
        Assert.False(weapon.activeSelf);
    }

    [Fact]
    public void AWeaponWithoutCooldownHurtsAgainOnTheNextSwing()
    {
        Restart("Game");
        EnemyStats enemy = Spawn(0, -8f);
        // With the attack's weapon reference cleared and the weapon's own cooldown at 0, each
        // swing lands in full: two swings take 100 to 84, that is 2 × 8.
        Kit.Set(enemy.GetComponent<EnemyAttack>(), "_weaponDamage", null);
        Kit.Set(Child(enemy, "SkeletonWeapon").GetComponent<EnemyWeaponDamage>(), "_cooldown", 0f);
        WaitFor(() => Count("Начал атаку") == 2, 8f);
        Run("wait 0.1");
        Assert.Equal(84f, Stats.CurrentHealth);
    }

    [Fact]
    public void TheBrutesWeaponHurtsThroughPlayerDamageReceiver_TouchingAnEnemyHurtsWithACooldown()
    {
        Restart("Game");
        Spawn(1, -6f);
        WaitFor(() => Count("Начал атаку") == 1, 5f);
        Run("wait 0.4");
        Assert.Contains("[PlayerDamageReceiver] Наносим урон через EnemyStats: 0.2", Log);
        float hurt = 100f - Stats.CurrentHealth;
        Assert.Equal(0.2f, hurt, 3);
        // The total damage taken equals the number of receiver log lines times 0.2, so each logged
        // hit accounts for all the damage dealt.
        Assert.Equal(hurt, Count("Наносим урон через EnemyStats") * 0.2f, 3);

        Run("press <Keyboard>/w\nwait 0.25\nrelease <Keyboard>/w");
        Assert.Equal(1, Count("[EnemyHealth] Игрок не блокирует - наносим урон: 0.2"));
        // Stepping back for 0.1 s and touching again within 0.5 s logs the cooldown, and the
        // touch-damage line still appears only once.
        Run("press <Keyboard>/s\nwait 0.1\nrelease <Keyboard>/s\npress <Keyboard>/w\nwait 0.5\nrelease <Keyboard>/w");
        Assert.Contains("[EnemyHealth] Атака в кулдауне", Log);
        Assert.Equal(1, Count("[EnemyHealth] Игрок не блокирует"));
    }

    [Fact]
    public void G18_TheBruteBlocksNearThePlayer_ABlockedHitIsIgnoredAndShortensTheBlock_ThenACooldown()
    {
        Restart("Game");
        EnemyStats brute = Spawn(1, -4f);
        // Blocking is decided by chance, so the test waits up to 60 s for a block to begin.
        WaitFor(() => brute.IsBlocking, 60f);
        Assert.Contains("IsBlocking=True state Block", Host.Where("SkeletonBrute(Clone)"));
        brute.GetComponent<EnemyHealth>().TakeDamage(25f);
        Assert.Equal(100f, brute.CurrentHealth);
        Assert.Contains("[SkeletonBrute(Clone)] Блок! Урон заблокирован", Log);
        Assert.Contains("audio: last clip SkeletonBruteParry", Host.Where("SkeletonBrute(Clone)"));
        // The block is still up 1.1 s after the parried hit and down by 1.25 s, so the hit cut the
        // block short.
        Run("wait 1.1");
        Assert.True(brute.IsBlocking);
        Run("wait 0.15");
        Assert.False(brute.IsBlocking);
        Assert.Contains("IsBlocking=False", Host.Where("SkeletonBrute(Clone)"));
        // For 280 frames after the block ends it does not come back. After that, a 25 hit lands
        // and takes health from 100 to 75.
        for (int i = 0; i < 280; i++)
        {
            Host.Step();
            Assert.False(brute.IsBlocking);
        }
        brute.GetComponent<EnemyHealth>().TakeDamage(25f);
        Assert.Equal(75f, brute.CurrentHealth);
    }

    [Fact]
    public void NearThePlayerABrutesBlockChanceIsRolledOnceAndNotEveryFrame()
    {
        Restart("Game");
        EnemyStats[] brutes = Enumerable.Range(0, 20).Select(_ => UnityEngine.Object.Instantiate(WaveList[1].EnemyPrefab, new Vector3(0f, 0f, -4f), Quaternion.identity).GetComponent<EnemyStats>()).ToArray();
        Run("wait 0.5");
        // Out of 20 brutes placed at the same spot, some block and some do not, so each brute's
        // outcome is decided separately by chance.
        Assert.InRange(brutes.Count(b => b.IsBlocking), 1, 19);
    }

    [Fact]
    public void G19_TheSwordEnteringTheEnemyDealsTheCombatDamage_AtZeroItDies()
    {
        Restart("Game");
        var deaths = new List<string>();
        EnemyStats enemy = Spawn(0, -6f);
        enemy.OnDeath.AddListener(() => deaths.Add(enemy.name));
        Run("tap <Keyboard>/1\nwait 3");
        // After one swing, health equals 100 minus SimpleCombat.Damage, read from the player's
        // component rather than written here as a fixed number.
        Assert.Equal(100f - Find("Player").GetComponent<SimpleCombat>().Damage, enemy.CurrentHealth);
        Assert.Contains("[EnemyHealth] Триггер: Sword, тег: PlayerSword", Log);
        Run("tap <Keyboard>/1\ntap <Keyboard>/1\nwait 0.6\ntap <Keyboard>/1\ntap <Keyboard>/1\nwait 0.6");
        Assert.Equal(25f, enemy.CurrentHealth);
        Assert.Empty(deaths);
        Run("tap <Keyboard>/1\ntap <Keyboard>/1");
        Assert.True(enemy.IsDead);
        // OnDeath fired exactly once, for this enemy, at the moment its health reached zero.
        Assert.Equal(new[] { "Skeleton(Clone)" }, deaths);
    }

    [Fact]
    public void G20_TheGuardWalksToItsPointsAndWaits_TheMarchGuardStopsAndGoes()
    {
        Restart("Game");
        Transform guard = Find("PatrolGuard").transform, marcher = Find("MarchGuard").transform;
        Run("wait 1.1");
        Vector3 stopped = marcher.position;
        Assert.Contains("Idle=True Walk=False", Host.Where("MarchGuard"));
        Run("wait 0.3");
        // The march guard stands still from 1.1 s to at least 1.4 s, then moves toward +z by 1.7
        // s.
        Assert.Equal(stopped, marcher.position);
        Run("wait 0.3");
        Assert.True(marcher.position.z > stopped.z);
        Assert.Contains("Idle=False Walk=True", Host.Where("MarchGuard"));

        Assert.InRange(guard.position.z, 9f, 10f);
        Assert.Contains("Idle=False Walk=True", Host.Where("PatrolGuard"));
        Run("wait 0.3");
        Assert.Contains("[PatrolNPC] PatrolGuard достиг точки 0", Log);
        Vector3 waiting = guard.position;
        Assert.Contains("Idle=True Walk=False", Host.Where("PatrolGuard"));
        Run("wait 1.5");
        // The patrol guard reaches point 0 by 1.4 s, stays there at least 1.5 s, and heads to
        // point 1, toward −x, about 2 s later.
        Assert.Equal(waiting, guard.position);
        Run("wait 0.6");
        Assert.Contains("[PatrolNPC] PatrolGuard переключается на точку 1", Log);
        Assert.True(guard.position.x < waiting.x);
    }

    [Fact]
    public void ThePatrolWrapsFromItsLastPointToTheFirst()
    {
        Restart("Game");
        Run("wait 12");
        Assert.Contains("[PatrolNPC] PatrolGuard достиг точки 2", Log);
        Assert.DoesNotContain("PatrolGuard переключается на точку 0", Log);
        Run("wait 2");
        Assert.Contains("[PatrolNPC] PatrolGuard переключается на точку 0", Log);
        Run("wait 2");
        Assert.Equal(2, Count("PatrolGuard достиг точки 0"));
        // Point index 0 is the object named PatrolGuardPoint1. After reaching index 2, the guard
        // goes back to it, so that point is reached twice in 16 s.
        Assert.InRange(Flat(Find("PatrolGuard").transform.position, Find("PatrolGuardPoint1").transform.position), 0f, 0.5f);
    }

    [Fact]
    public void StopPatrolHaltsTheGuard_ResumePatrolGoesOn()
    {
        Restart("Game");
        PatrolNPC patrol = Find("PatrolGuard").GetComponent<PatrolNPC>();
        Run("wait 0.5");
        patrol.StopPatrol();
        Vector3 stopped = patrol.transform.position;
        Run("wait 1");
        Assert.Equal(stopped, patrol.transform.position);
        Assert.Contains("Idle=True Walk=False", Host.Where("PatrolGuard"));
        patrol.ResumePatrol();
        Run("wait 0.5");
        Assert.True(patrol.transform.position.z > stopped.z);
    }

    [Fact]
    public void G21_TheZoneStartsTheEscort_ItWaitsAndWavesWhenThePlayerLags_WalksOnWhenHeCatchesUp()
    {
        Restart("Game");
        Transform guide = Find("EscortNpc").transform;
        Run("wait 1");
        // At 1 s the escort is still at its start (x = −19.5), so it waits until the player enters
        // its zone before it walks.
        Assert.Equal(-19.5f, guide.position.x);
        Run("press <Keyboard>/a\nwait 3.3\nrelease <Keyboard>/a\nwait 0.2");
        Assert.True(guide.position.x < -19.6f);
        Assert.Contains("Idle=False Walk=True Wave=False", Host.Where("EscortNpc"));
        Run("wait 1");
        Vector3 waiting = guide.position;
        Assert.Contains("Idle=True Walk=False Wave=False", Host.Where("EscortNpc"));
        // After about 1 s of the player lagging behind, the escort stops and idles. By 3.9 s it is
        // waving and still has not moved.
        Run("wait 2.9");
        Assert.Equal(waiting, guide.position);
        Assert.Contains("Idle=False Walk=False Wave=True", Host.Where("EscortNpc"));
        Run("press <Keyboard>/a\nwait 0.6\nrelease <Keyboard>/a\nwait 0.5");
        Assert.Contains("Idle=False Walk=True Wave=False", Host.Where("EscortNpc"));
        Assert.True(guide.position.x < waiting.x);
    }

    [Fact]
    public void TheEscortIdlesAtItsTarget_StopEscortHaltsIt_StartEscortGoesOn()
    {
        Restart("Game");
        NpcEscort escort = Find("EscortNpc").GetComponent<NpcEscort>();
        NavMeshAgent agent = escort.GetComponent<NavMeshAgent>();
        Transform guide = escort.transform, player = Find("Player").transform;
        Run("wait 0.1");
        escort.StartEscort();
        // Keeps the player just beside the escort every frame, so the escort never waits, until it
        // passes x = −31.4 or 600 frames have run.
        for (int i = 0; i < 600 && guide.position.x > -31.4f; i++)
        {
            player.position = guide.position + new Vector3(1f, 0f, 1.5f);
            Host.Step();
        }
        Run("wait 1");
        // The escort stops 1.3 to 1.5 m short of EscortTarget and idles there.
        Assert.InRange(Flat(guide.position, Find("EscortTarget").transform.position), 1.3f, 1.5f);
        Assert.Contains("Idle=True Walk=False Wave=False", Host.Where("EscortNpc"));

        guide.position = new Vector3(-25f, 0f, -1.5f);
        player.position = new Vector3(-24f, 0f, 0f);
        escort.StopEscort();
        Run("wait 1");
        // StopEscort leaves the NavMeshAgent disabled and the escort where it was placed.
        // StartEscort enables the agent again and the escort walks on toward −x.
        Assert.False(agent.enabled);
        Assert.Equal(-25f, guide.position.x);
        escort.StartEscort();
        Run("wait 0.5");
        Assert.True(agent.enabled);
        Assert.True(guide.position.x < -25.5f);
    }

    [Fact]
    public void G22_TheSignTurnsToTheCamera_GustsPushTheCrates_TheSpawnerPlacesMovesAndClearsItsCampfire()
    {
        Restart("Game");
        Run("wait 2");
        Transform sign = Find("Signpost").transform;
        Vector3 toCamera = Find("Main Camera").transform.position - sign.position;
        toCamera.y = 0f;
        // The sign's −forward axis, not forward, points at the camera in the horizontal plane, to
        // within 2°. This still holds after the player has moved.
        Assert.InRange(Angle(-sign.forward, toCamera), 0f, 2f);
        Run("press <Keyboard>/a\nwait 3\nrelease <Keyboard>/a\nwait 1");
        toCamera = Find("Main Camera").transform.position - sign.position;
        toCamera.y = 0f;
        Assert.InRange(Angle(-sign.forward, toCamera), 0f, 2f);

        Run("wait 4");
        float[] pushed = new[] { "Crate1", "Crate2", "Crate3" }.Select(n => Find(n).transform.position.z).ToArray();
        Assert.True(pushed[0] < -8.05f);
        // The gusts push all three crates to the same z, below −8.05, and leave x unchanged.
        Assert.Equal(new[] { pushed[0], pushed[0] }, new[] { pushed[1], pushed[2] });
        Assert.Equal(-22f, Find("Crate1").transform.position.x);

        GameObject campfire = Find("Campfire");
        Assert.Equal(new Vector3(-34f, 0f, -4f), campfire.transform.position);
        Assert.Equal(45f, campfire.transform.eulerAngles.y, 3);
        Assert.NotNull(Child(campfire.transform, "CampfireLogs"));
        LocationSpawner spawner = Find("LocationSpawner").GetComponent<LocationSpawner>();
        spawner.UpdatePrefabPosition(0, new Vector3(-36f, 0f, -6f));
        // This uses UnityEngine.Object's == operator, which reports a destroyed object as null.
        // Moving the prefab therefore destroys the old campfire and puts a new one at the new
        // position.
        Assert.True(campfire == null);
        Assert.Equal(new Vector3(-36f, 0f, -6f), Find("Campfire").transform.position);
        spawner.ClearAllSpawned();
        Assert.Null(Find("Campfire"));
    }

    [Fact]
    public void GustsGoOnAfterAManualGust_AndWhenTheWindIsTurnedBackOn()
    {
        Restart("Game");
        WindController wind = Find("WindController").GetComponent<WindController>();
        Transform crate = Find("Crate1").transform;
        Run("wait 0.1");
        wind.TriggerManualGust();
        Run("wait 2");
        float z = crate.position.z;
        Run("wait 7");
        // More than 0.05 of drift toward −z within 7 s after a manual gust shows that the timed
        // gusts still continue.
        Assert.True(crate.position.z < z - 0.05f);

        wind.SetWindActive(false);
        Run("wait 5");
        z = crate.position.z;
        wind.SetWindActive(true);
        // After the wind is turned off and back on, gusts push the crate again within 7 s.
        Run("wait 7");
        Assert.True(crate.position.z < z - 0.05f);
    }
}
