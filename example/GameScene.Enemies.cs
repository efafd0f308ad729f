// The Game scene's enemies part as its scene file would hold it: the arena to the south (zones, waves, spawn points, enemy prefabs) and the world to the west (guards, escort, sign, wind, spawner).
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using WaveSystem;

public static partial class GameScene
{
    /// <summary>
    /// Builds the arena, then the west world; BuildArena reads the PlayerStats that BuildFight adds
    /// to Player, so BuildFight must have run first.
    /// </summary>
    static partial void BuildEnemies()
    {
        BuildArena();
        BuildWorld();
    }

    private static void BuildArena()
    {
        PlayerStats playerStats = Player.GetComponent<PlayerStats>();
        // One status line is shared by every wave callback below, so it shows whichever of wave
        // started, wave cleared or arena cleared fired last.
        TextMeshProUGUI status = Kit.Text("WaveStatus", Canvas);

        // Враги: скелет с оружием-триггером (EnemyWeaponDamage) окружает игрока и уклоняется, но не блокирует;
        // громила идёт напрямую и блокирует, его оружие без EnemyWeaponDamage бьёт через PlayerDamageReceiver
        GameObject skeleton = EnemyPrefab("Skeleton", 100f, 8f, true, 0f, 1f, true);
        // Arguments are health, damage, weaponDamage, blockChance, dodgeChance, surround: the
        // skeleton gets 8 damage, block 0 and dodge 1, the brute 0.2 damage, block 0.5 and dodge
        // 0.3, both 100 health.
        GameObject brute = EnemyPrefab("SkeletonBrute", 100f, 0.2f, false, 0.5f, 0.3f, false);

        // Точки спавна: две рабочие, одна выключена
        SpawnPoint west = SpawnPointAt("SpawnPointWest", new Vector3(-1f, 0f, -32f), true);
        SpawnPoint east = SpawnPointAt("SpawnPointEast", new Vector3(1f, 0f, -32f), true);
        // The gate point is built inactive but still joins the spawn list below alongside the two
        // active points.
        SpawnPoint gate = SpawnPointAt("SpawnPointGate", new Vector3(0f, 0f, -38f), false);

        // The params array takes both actions, so clearing wave 1 sets the text and heals 30; wave
        // 1 uses count 2 and spawn delay 2, wave 2 count 2 and delay 1.5 with only the text
        // action.
        WaveData wave1 = WaveAsset("Wave1", 1, 2, 2f, skeleton, () => status.text = "Волна 1 отбита", () => playerStats.Heal(30f));
        WaveData wave2 = WaveAsset("Wave2", 2, 2, 1.5f, brute, () => status.text = "Волна 2 отбита");

        // Placed at z -24, the centre of the ArenaBounds box.
        WaveManager waves = Kit.Object("WaveManager", null, new Vector3(0f, 0f, -24f)).AddComponent<WaveManager>();
        Kit.Set(waves, "_waves", new List<WaveData> { wave1, wave2 });
        Kit.Set(waves, "_spawnPoints", new List<SpawnPoint> { west, east, gate });
        Kit.Set(waves, "_autoStartNextWave", true);
        Kit.Set(waves, "_delayBetweenWaves", 3f);
        waves.OnWaveStarted.AddListener(_ => status.text = "Волна идёт");
        waves.OnAllWavesCompleted.AddListener(() => status.text = "Арена пройдена");
        // Player death stops the current wave; BuildFight hooks the death screen and the
        // controller shutdown to the same event.
        playerStats.OnDeath.AddListener(waves.StopWave);

        // Вход на арену запускает волны; выход за её пределы ставит их на паузу, возвращение снимает
        TriggerZone("ArenaZone", new Vector3(0f, 1f, -15f), new Vector3(12f, 2f, 2f), true, Kit.Event(waves.StartWaves), null);
        // ArenaBounds spans x -12..12 and z -40..-8, enclosing both spawn rows (z -32 and -38) and
        // ArenaZone (x -6..6, z -16..-14). ArenaZone fires once; ArenaBounds repeats, pausing on
        // each exit and resuming on each entry. Coming from the north the player crosses z -8
        // before reaching ArenaZone, so ResumeWave fires ahead of StartWaves.
        TriggerZone("ArenaBounds", new Vector3(0f, 1f, -24f), new Vector3(24f, 2f, 32f), false, Kit.Event(waves.ResumeWave), Kit.Event(waves.PauseWave));
    }

    /// <summary>An enemy prefab: agent, stats, AI, sounds, animator, attack with its weapon, block, health, a trigger body.</summary>
    private static GameObject EnemyPrefab(string name, float health, float damage, bool weaponDamage, float blockChance, float dodgeChance, bool surround)
    {
        GameObject enemy = Host.Prefab(name);
        enemy.tag = "Enemy";
        CapsuleCollider body = enemy.AddComponent<CapsuleCollider>();
        // As a trigger the capsule never pushes physically against other colliders; its centre at
        // y 1 lifts it off the pivot.
        body.isTrigger = true;
        body.center = new Vector3(0f, 1f, 0f);
        NavMeshAgent agent = enemy.AddComponent<NavMeshAgent>();
        agent.speed = 3f;
        agent.stoppingDistance = 0.1f;
        Animator animator = enemy.AddComponent<Animator>();
        enemy.AddComponent<AudioSource>();

        EnemyStats stats = enemy.AddComponent<EnemyStats>();
        Kit.Set(stats, "_maxHealth", health);
        Kit.Set(stats, "_damage", damage);
        Kit.Set(stats, "_attackCooldown", 2f);
        // _canBlock follows from the chance: 0 for the skeleton turns blocking off, 0.5 for the
        // brute turns it on.
        Kit.Set(stats, "_canBlock", blockChance > 0f);
        Kit.Set(stats, "_blockChance", blockChance);
        Kit.Set(stats, "_blockCooldown", 5f);

        EnemyController controller = enemy.AddComponent<EnemyController>();
        Kit.Set(controller, "_animator", animator);
        Kit.Set(controller, "_enemyStats", stats);
        // Chase within 25, stop at 2, attack at 2.5, so attacks reach 0.5 past the stop point; the
        // 2.2 surround radius lies between the two.
        Kit.Set(controller, "_chaseRange", 25f);
        Kit.Set(controller, "_stopDistance", 2f);
        Kit.Set(controller, "_attackDistance", 2.5f);
        Kit.Set(controller, "_canSurround", surround);
        Kit.Set(controller, "_surroundRadius", 2.2f);
        Kit.Set(controller, "_dodgeChance", dodgeChance);
        // Clip names derive from the prefab name, e.g. "SkeletonStep1" and "SkeletonStep2"; every
        // clip comes from PlaceholderClip.
        Kit.Set(controller, "_footstepSounds", new[] { PlaceholderClip(name + "Step1"), PlaceholderClip(name + "Step2") });
        Kit.Set(controller, "_attackSounds", new[] { PlaceholderClip(name + "Swing") });
        Kit.Set(controller, "_blockSounds", new[] { PlaceholderClip(name + "Parry") });
        Kit.Set(controller, "_damageSounds", new[] { PlaceholderClip(name + "Hurt") });
        Kit.Set(controller, "_deathSounds", new[] { PlaceholderClip(name + "Death") });

        // Оружие перед врагом: выдвигается на время удара
        GameObject weapon = Kit.Object(name + "Weapon", enemy.transform, new Vector3(0.3f, 1.2f, 1.3f));
        weapon.tag = "EnemyWeapon";
        BoxCollider blade = weapon.AddComponent<BoxCollider>();
        blade.size = new Vector3(0.2f, 0.2f, 1.8f);
        // hitter stays null unless weaponDamage is set, so for the brute the blade is a solid
        // collider and EnemyAttack receives null as _weaponDamage.
        EnemyWeaponDamage hitter = null;
        if (weaponDamage)
        {
            blade.isTrigger = true;
            hitter = weapon.AddComponent<EnemyWeaponDamage>();
            // Weapon damage equals the stats damage; its 1 s cooldown is half the 2 s attack
            // cooldown.
            Kit.Set(hitter, "_damage", damage);
            Kit.Set(hitter, "_cooldown", 1f);
        }

        EnemyAttack attack = enemy.AddComponent<EnemyAttack>();
        Kit.Set(attack, "_attackCooldown", 2f);
        Kit.Set(attack, "_enemyStats", stats);
        Kit.Set(attack, "_enemyController", controller);
        Kit.Set(attack, "_testWeapon", weapon);
        Kit.Set(attack, "_weaponDamage", hitter);
        attack.OnAttackStarted.AddListener(controller.PlayAttackAudio);

        EnemyBlock block = enemy.AddComponent<EnemyBlock>();
        Kit.Set(block, "_blockDuration", 1.5f);
        Kit.Set(block, "_enemyStats", stats);
        Kit.Set(block, "_enemyController", controller);
        Kit.Set(block, "_animator", animator);

        // При смерти удар и блок прерываются
        stats.OnDeath.AddListener(attack.ForceStopAttack);
        stats.OnDeath.AddListener(block.ForceStopBlock);

        EnemyHealth enemyHealth = enemy.AddComponent<EnemyHealth>();
        Kit.Set(enemyHealth, "_enemyStats", stats);
        // EnemyHealth gets the same health and damage parameters as EnemyStats, so the two stay
        // equal unless changed separately.
        Kit.Set(enemyHealth, "_maxHealth", health);
        Kit.Set(enemyHealth, "_attackDamage", damage);
        return enemy;
    }

    /// <summary>
    /// Everything here sits at x -16 or further west, apart from the arena's x -12..12 band.
    /// </summary>
    private static void BuildWorld()
    {
        // Указатель у тропы поворачивается к камере
        GameObject sign = Kit.Object("Signpost", null, new Vector3(-16f, 0f, 2f));
        sign.AddComponent<LookAtPlayer>();

        // Стражник обходит три точки и ждёт на каждой; второй марширует между двумя
        PatrolRoute("PatrolGuard", new Vector3(-22f, 0f, 6f), false, new Vector3(-22f, 0f, 10f), new Vector3(-28f, 0f, 10f), new Vector3(-28f, 0f, 6f));
        // Together with its start, PatrolGuard's three points form the corners of a 6 by 4
        // rectangle; MarchGuard's second point equals its start, with march mode on.
        PatrolRoute("MarchGuard", new Vector3(-32f, 0f, 8f), true, new Vector3(-32f, 0f, 14f), new Vector3(-32f, 0f, 8f));

        // Проводник ведёт игрока к лагерю, когда тот подходит к нему
        GameObject target = Kit.Object("EscortTarget", null, new Vector3(-33f, 0f, -1.5f));
        GameObject guide = Kit.Object("EscortNpc", null, new Vector3(-19.5f, 0f, -1.5f));
        guide.AddComponent<NavMeshAgent>();
        Animator guideAnimator = guide.AddComponent<Animator>();
        NpcEscort escort = guide.AddComponent<NpcEscort>();
        Kit.Set(escort, "walkSpeed", 2f);
        Kit.Set(escort, "followDistance", 5f);
        Kit.Set(escort, "targetPoint", target.transform);
        Kit.Set(escort, "animator", guideAnimator);
        // EscortZone covers x -18.5..-16.5 and z -2..2, between the signpost and the guide, and
        // calls StartEscort once; the target lies 13.5 west of the guide.
        TriggerZone("EscortZone", new Vector3(-17.5f, 1f, 0f), new Vector3(2f, 2f, 4f), true, Kit.Event(escort.StartEscort), null);

        // Ветер толкает ящики, найденные по тегу
        WindController wind = Kit.Object("WindController", null, new Vector3(-24f, 0f, -8f)).AddComponent<WindController>();
        wind.UseTagToFindObjects = true;
        wind.ObjectsTag = "WindAffected";
        wind.WindDirection = Vector3.back;
        wind.MinIntervalRandom = 1f;
        wind.MaxIntervalRandom = 3f;
        wind.MinWindForce = 8f;
        wind.MaxWindForce = 15f;
        for (int i = 0; i < 3; i++)
        {
            // Crates sit at x -22, -24 and -26 (2 apart per index), y 0.5, z -8; their tag must
            // equal ObjectsTag for the tag search to find them.
            GameObject crate = Kit.Object("Crate" + (i + 1), null, new Vector3(-22f - 2f * i, 0.5f, -8f));
            crate.tag = "WindAffected";
            crate.AddComponent<BoxCollider>();
            crate.AddComponent<Rigidbody>();
        }

        // Лагерь: костёр ставит LocationSpawner
        GameObject campfire = Host.Prefab("CampfirePrefab");
        Kit.Object("CampfireLogs", campfire.transform, Vector3.zero);
        LocationSpawner spawner = Kit.Object("LocationSpawner", null, new Vector3(-34f, 0f, -4f)).AddComponent<LocationSpawner>();
        Kit.Set(spawner, "prefabsToSpawn", new List<LocationSpawner.PrefabSpawnData>
        {
            new LocationSpawner.PrefabSpawnData { prefab = campfire, position = new Vector3(-34f, 0f, -4f), rotation = new Vector3(0f, 45f, 0f), scale = Vector3.one, spawnName = "Campfire" },
        });
    }

    /// <summary>
    /// One marker object per point, named like "PatrolGuardPoint1", goes to PatrolNPC in argument
    /// order; no points gives an empty array.
    /// </summary>
    private static void PatrolRoute(string name, Vector3 position, bool march, params Vector3[] points)
    {
        GameObject guard = Kit.Object(name, null, position);
        guard.AddComponent<NavMeshAgent>();
        Animator animator = guard.AddComponent<Animator>();
        PatrolNPC patrol = guard.AddComponent<PatrolNPC>();
        var marks = new Transform[points.Length];
        for (int i = 0; i < points.Length; i++)
        {
            marks[i] = Kit.Object($"{name}Point{i + 1}", null, points[i]).transform;
        }
        Kit.Set(patrol, "patrolPoints", marks);
        Kit.Set(patrol, "animator", animator);
        Kit.Set(patrol, "marchMode", march);
    }

    private static SpawnPoint SpawnPointAt(string name, Vector3 position, bool active)
    {
        SpawnPoint point = Kit.Object(name, null, position).AddComponent<SpawnPoint>();
        Kit.Set(point, "_isActive", active);
        return point;
    }

    /// <summary>
    /// Builds the WaveData in memory through CreateInstance; every action after the prefab goes
    /// into the one completion event.
    /// </summary>
    private static WaveData WaveAsset(string name, int number, int count, float delay, GameObject prefab, params UnityAction[] onComplete)
    {
        WaveData wave = ScriptableObject.CreateInstance<WaveData>();
        wave.name = name;
        Kit.Set(wave, "_waveNumber", number);
        Kit.Set(wave, "_enemyCount", count);
        Kit.Set(wave, "_spawnDelay", delay);
        Kit.Set(wave, "_enemyPrefab", prefab);
        Kit.Set(wave, "_onWaveComplete", Kit.Event(onComplete));
        return wave;
    }

    /// <summary>
    /// When onExit is null the exit field is left untouched, as for ArenaZone and EscortZone.
    /// </summary>
    private static void TriggerZone(string name, Vector3 position, Vector3 size, bool once, UnityEvent onEnter, UnityEvent onExit)
    {
        GameObject zone = Kit.Object(name, null, position);
        BoxCollider box = zone.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = size;
        TriggerEvent trigger = zone.AddComponent<TriggerEvent>();
        Kit.Set(trigger, "oneTimeOnly", once);
        Kit.Set(trigger, "onTriggerEnterEvent", onEnter);
        if (onExit != null)
        {
            Kit.Set(trigger, "onTriggerExitEvent", onExit);
        }
    }

    /// <summary>
    /// 4410 samples at 44100 Hz in one channel make a 0.1 s mono clip, not streamed.
    /// </summary>
    private static AudioClip PlaceholderClip(string name) => AudioClip.Create(name, 4410, 1, 44100, false);
}
