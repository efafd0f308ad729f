/*
 * Runs the configured WaveData entries one at a time. A start call selects the index and arms the
 * wave. Update then spawns one enemy every SpawnDelay seconds at a random active SpawnPoint until
 * EnemyCount have appeared. Each enemy's EnemyStats.OnDeath adds a kill, and the wave completes
 * when kills reach EnemyCount. Start and completion fire both the static WaveEventManager events
 * and this component's UnityEvents. With _autoStartNextWave, the next wave is scheduled through
 * Invoke after _delayBetweenWaves.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using WaveSystem;

/// <summary>
/// Управляет волнами, спавном врагов и прогрессом
/// </summary>
public class WaveManager : MonoBehaviour
{
    [Header("Wave Configuration")]
    [SerializeField] private List<WaveData> _waves = new List<WaveData>();
    
    [Header("Spawn Points")]
    [SerializeField] private List<SpawnPoint> _spawnPoints = new List<SpawnPoint>();
    
    [Header("Settings")]
    [SerializeField] private bool _autoStartNextWave = false;
    [SerializeField] private float _delayBetweenWaves = 3f;
    
    [Header("Events")]
    public UnityEvent<WaveData> OnWaveStarted;
    public UnityEvent<WaveData> OnWaveCompleted;
    public UnityEvent OnAllWavesCompleted;
    
    // Состояние
    private int _currentWaveIndex = -1;
    private int _enemiesSpawnedThisWave = 0;
    private int _enemiesKilledThisWave = 0;
    private bool _isWaveActive = false;
    private float _spawnTimer = 0f;
    private bool _isPaused = false;
    
    // Активные враги
    private List<GameObject> _activeEnemies = new List<GameObject>();
    
    /// <summary>
    /// Assigned in Awake; a second WaveManager destroys its own GameObject and leaves the first
    /// instance in place.
    /// </summary>
    public static WaveManager Instance { get; private set; }
    
    // Публичные свойства
    public int CurrentWaveIndex => _currentWaveIndex;
    public int TotalWaves => _waves.Count;
    public bool IsWaveActive => _isWaveActive;
    public List<GameObject> ActiveEnemies => _activeEnemies;
    
    private void Awake()
    {
        // Singleton
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }
    
    private void Start()
    {
        // Автоматически найти все спавн-поинты в сцене, если не заданы
        AutoFindSpawnPoints();
    }
    
    private void Update()
    {
        // While paused, Update skips spawning, so the spawn timer freezes, but kills arriving
        // through OnDeath are still counted.
        if (!_isWaveActive || _isPaused) return;
        
        UpdateSpawning();
        UpdateActiveEnemies();
    }
    
    /// <summary>
    /// Автоматически находит все SpawnPoint в сцене
    /// </summary>
    private void AutoFindSpawnPoints()
    {
        // Scene search runs only when nothing was assigned in the inspector; a non-empty list is
        // used as it is.
        if (_spawnPoints.Count == 0)
        {
            SpawnPoint[] found = FindObjectsOfType<SpawnPoint>();
            _spawnPoints.AddRange(found);
        }
    }
    
    /// <summary>
    /// Запускает волны с первой
    /// </summary>
    public void StartWaves()
    {
        if (_waves.Count == 0)
        {
            Debug.LogWarning("[WaveManager] No waves configured!");
            return;
        }
        
        if (_isWaveActive)
        {
            Debug.LogWarning("[WaveManager] Cannot start waves while current wave is active!");
            return;
        }
        
        // Rewinds so that the increment in StartNextWave lands on wave 0.
        _currentWaveIndex = -1;
        StartNextWave();
    }
    
    /// <summary>
    /// Запускает волну по номеру (0 - первая волна)
    /// </summary>
    public void StartWave(int waveIndex)
    {
        if (waveIndex < 0 || waveIndex >= _waves.Count)
        {
            Debug.LogWarning($"[WaveManager] Invalid wave index: {waveIndex}");
            return;
        }
        
        if (_isWaveActive)
        {
            Debug.LogWarning("[WaveManager] Cannot start new wave while current wave is active!");
            return;
        }
        
        // Sets one below the target so the increment lands on it, e.g. StartWave(2) stores 1 and
        // StartNextWave moves it to 2.
        _currentWaveIndex = waveIndex - 1;
        StartNextWave();
    }
    
    /// <summary>
    /// Запускает следующую волну
    /// </summary>
    public void StartNextWave()
    {
        if (_isWaveActive)
        {
            Debug.LogWarning("[WaveManager] Cannot start next wave while current wave is active!");
            return;
        }
        
        _currentWaveIndex++;
        
        // Past the last wave the index stays at _waves.Count, so GetCurrentWaveData returns null
        // and GetRemainingEnemies returns 0 afterwards.
        if (_currentWaveIndex >= _waves.Count)
        {
            Debug.Log("[WaveManager] All waves completed!");
            WaveEventManager.InvokeAllWavesCompleted();
            OnAllWavesCompleted?.Invoke();
            return;
        }
        
        WaveData wave = _waves[_currentWaveIndex];
        
        _enemiesSpawnedThisWave = 0;
        _enemiesKilledThisWave = 0;
        // A zero timer makes the first enemy spawn on the very next Update rather than after one
        // SpawnDelay.
        _spawnTimer = 0f;
        _isWaveActive = true;
        
        Debug.Log($"[WaveManager] Starting Wave {wave.WaveNumber} ({wave.EnemyCount} enemies)");
        
        WaveEventManager.InvokeWaveStarted(wave);
        OnWaveStarted?.Invoke(wave);
    }
    
    /// <summary>
    /// Обновляет спавн врагов
    /// </summary>
    private void UpdateSpawning()
    {
        WaveData wave = _waves[_currentWaveIndex];
        
        // Проверяем нужно ли спавнить
        if (_enemiesSpawnedThisWave < wave.EnemyCount)
        {
            _spawnTimer -= Time.deltaTime;
            
            if (_spawnTimer <= 0f)
            {
                // Спавним врага
                SpawnEnemy(wave);
                // The timer is reloaded even when SpawnEnemy bailed out, and a failed spawn does
                // not raise the spawned count; with no spawn points it simply retries after each
                // delay. With EnemyCount 5 and SpawnDelay 1, spawns happen at about 0, 1, 2, 3 and
                // 4 seconds.
                _spawnTimer = wave.SpawnDelay;
            }
        }
    }
    
    /// <summary>
    /// Спавнит одного врага
    /// </summary>
    private void SpawnEnemy(WaveData wave)
    {
        if (_spawnPoints.Count == 0)
        {
            Debug.LogError("[WaveManager] No spawn points available!");
            return;
        }
        
        // Выбираем случайный спавн-поинт
        List<SpawnPoint> activePoints = _spawnPoints.FindAll(sp => sp.IsActive);
        if (activePoints.Count == 0)
        {
            Debug.LogError("[WaveManager] No active spawn points!");
            return;
        }
        
        SpawnPoint spawnPoint = activePoints[Random.Range(0, activePoints.Count)];
        
        // Спавним врага
        GameObject enemy = Instantiate(wave.EnemyPrefab, spawnPoint.GetSpawnPosition(), spawnPoint.GetSpawnRotation());
        
        // Регистрируем врага
        RegisterEnemy(enemy);
        
        _enemiesSpawnedThisWave++;
        
        Debug.Log($"[WaveManager] Spawned enemy {_enemiesSpawnedThisWave}/{wave.EnemyCount}");
    }
    
    /// <summary>
    /// Регистрирует врага для отслеживания
    /// </summary>
    public void RegisterEnemy(GameObject enemy)
    {
        if (!_activeEnemies.Contains(enemy))
        {
            _activeEnemies.Add(enemy);
            
            // Подписываемся на событие смерти
            EnemyStats stats = enemy.GetComponent<EnemyStats>();
            if (stats != null)
            {
                // The lambda captures the enemy so the handler knows which one died, but it cannot
                // be removed by reference later.
                stats.OnDeath.AddListener(() => OnEnemyDeath(enemy));
            }
        }
    }
    
    /// <summary>
    /// Обработка смерти врага
    /// </summary>
    private void OnEnemyDeath(GameObject enemy)
    {
        _enemiesKilledThisWave++;
        
        // Отписываемся от события смерти
        EnemyStats stats = enemy.GetComponent<EnemyStats>();
        if (stats != null)
        {
            // RemoveAllListeners clears every runtime listener on this enemy's OnDeath, not only
            // the one added here, because the lambda has no reference to remove by.
            stats.OnDeath.RemoveAllListeners();
        }
        
        // Удаляем из нашего списка
        _activeEnemies.Remove(enemy);
        
        WaveData wave = _waves[_currentWaveIndex];
        
        // Progress is reported as kills against the wave's total EnemyCount, including enemies not
        // yet spawned.
        WaveEventManager.InvokeWaveProgress(_enemiesKilledThisWave, wave.EnemyCount);
        
        Debug.Log($"[WaveManager] Enemy killed! Progress: {_enemiesKilledThisWave}/{wave.EnemyCount}");
        
        CheckWaveComplete();
    }
    
    /// <summary>
    /// Обновляет список активных врагов (удаляет уничтоженных)
    /// </summary>
    private void UpdateActiveEnemies()
    {
        // Unity's null comparison is true for destroyed objects, so enemies destroyed without
        // raising OnDeath leave the list but add no kill.
        _activeEnemies.RemoveAll(enemy => enemy == null);
    }
    
    /// <summary>
    /// Проверяет завершена ли волна
    /// </summary>
    private void CheckWaveComplete()
    {
        WaveData wave = _waves[_currentWaveIndex];
        
        // Волна завершена если все враги убиты
        if (_enemiesKilledThisWave >= wave.EnemyCount)
        {
            CompleteCurrentWave();
        }
    }
    
    /// <summary>
    /// Завершает текущую волну
    /// </summary>
    private void CompleteCurrentWave()
    {
        // Cleared before the events fire, so a listener can call StartNextWave directly without
        // hitting the active-wave guard.
        _isWaveActive = false;
        
        WaveData wave = _waves[_currentWaveIndex];
        
        Debug.Log($"[WaveManager] Wave {wave.WaveNumber} completed!");
        
        WaveEventManager.InvokeWaveCompleted(wave);
        OnWaveCompleted?.Invoke(wave);
        
        // Автоматически запускаем следующую волну
        if (_autoStartNextWave)
        {
            Invoke(nameof(StartNextWave), _delayBetweenWaves);
        }
    }
    
    /// <summary>
    /// Ставит на паузу
    /// </summary>
    public void PauseWave()
    {
        _isPaused = true;
    }
    
    /// <summary>
    /// Снимает с паузы
    /// </summary>
    public void ResumeWave()
    {
        _isPaused = false;
    }
    
    /// <summary>
    /// Полностью останавливает волны
    /// </summary>
    public void StopWave()
    {
        _isWaveActive = false;
        _spawnTimer = 0f;
        // Cancels a pending automatic next wave that CompleteCurrentWave may have scheduled.
        CancelInvoke(nameof(StartNextWave));
        
        // Убираем всех активных врагов
        foreach (GameObject enemy in _activeEnemies)
        {
            if (enemy != null)
            {
                EnemyStats stats = enemy.GetComponent<EnemyStats>();
                if (stats != null)
                {
                    // Only the listeners are cleared; the enemy objects stay in the scene,
                    // untracked. The wave index and the kill and spawn counters keep their values.
                    stats.OnDeath.RemoveAllListeners();
                }
            }
        }
        
        _activeEnemies.Clear();
    }
    
    /// <summary>
    /// Добавляет спавн поинт в список
    /// </summary>
    public void AddSpawnPoint(SpawnPoint spawnPoint)
    {
        // Duplicate entries would give that point extra weight in the random choice in SpawnEnemy.
        if (!_spawnPoints.Contains(spawnPoint))
        {
            _spawnPoints.Add(spawnPoint);
        }
    }
    
    /// <summary>
    /// Убирает спавн поинт из списка
    /// </summary>
    public void RemoveSpawnPoint(SpawnPoint spawnPoint)
    {
        _spawnPoints.Remove(spawnPoint);
    }
    
    /// <summary>
    /// Получает текущие данные волны
    /// </summary>
    public WaveData GetCurrentWaveData()
    {
        if (_currentWaveIndex >= 0 && _currentWaveIndex < _waves.Count)
        {
            return _waves[_currentWaveIndex];
        }
        return null;
    }
    
    /// <summary>
    /// Получает количество оставшихся врагов
    /// </summary>
    public int GetRemainingEnemies()
    {
        WaveData wave = GetCurrentWaveData();
        // Counts unspawned enemies as remaining, e.g. 10 enemies with 3 killed gives 7 however
        // many are on screen.
        return wave != null ? wave.EnemyCount - _enemiesKilledThisWave : 0;
    }
}
