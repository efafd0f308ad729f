/*
 * Holds the player's health and stamina, exposed through a static Instance, and raises UnityEvents
 * on each change, on death, and on stamina exhaustion or recovery. Callers spend stamina through
 * the public Drain methods and deal damage through TakeDamage; while IsBlocking is set, damage
 * becomes a stamina cost instead of health loss. Update regenerates stamina after a delay that
 * every drain and every blocking frame restarts. Reaching zero stamina sets an exhausted flag that
 * refuses blocking and further drains until regeneration climbs back past 20 percent of the
 * maximum.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Статистика игрока: здоровье и выносливость.
/// </summary>
public sealed class PlayerStats : MonoBehaviour
{
    [Header("Health Settings")]
    [SerializeField] private float _maxHealth = 100f;
    /// <summary>
    /// Serialized for inspection only; Start overwrites it with _maxHealth.
    /// </summary>
    [SerializeField] private float _currentHealth;

    [Header("Stamina Settings")]
    [SerializeField] private float _maxStamina = 100f;
    [SerializeField] private float _currentStamina;

    [Header("Stamina Drain Settings")]
    [SerializeField] private float _staminaDrainPerSecond = 80f;
    [SerializeField] private float _staminaDrainOnBlockHit = 80f;
    [SerializeField] private float _staminaDrainOnAttack = 15f;
    [SerializeField] private float _staminaRegenPerSecond = 15f;
    [SerializeField] private float _staminaRegenDelay = 0.5f;

    [Header("Blocking Settings")]
    [SerializeField] private float _blockDuration = 3f;

    [Header("Damage Settings")]
    [SerializeField] private float _enemyWeaponDamageMultiplier = 1f; // 100% урона от оружия

    public UnityEvent OnHealthChanged;
    public UnityEvent OnStaminaChanged;
    public UnityEvent OnDeath;
    public UnityEvent OnBlocked;
    public UnityEvent OnStaminaExhausted;
    public UnityEvent OnStaminaRecovered;

    public static PlayerStats Instance { get; private set; }

    public float MaxHealth => _maxHealth;
    public float CurrentHealth => _currentHealth;
    public float MaxStamina => _maxStamina;
    public float CurrentStamina => _currentStamina;
    public float StaminaNormalized => _maxStamina > 0 ? _currentStamina / _maxStamina : 0f;
    public float HealthNormalized => _maxHealth > 0 ? _currentHealth / _maxHealth : 0f;
    
    public bool IsBlocking { get; private set; }
    public bool CanBlock => _currentStamina > 0 && !_isStaminaExhausted;
    public bool IsStaminaExhausted => _isStaminaExhausted;

    private float _staminaRegenTimer;
    private bool _isDead;
    private bool _isStaminaExhausted;

    /// <summary>
    /// The fraction of _maxStamina that regeneration must cross to clear exhaustion; with a maximum
    /// of 100 that is 20.
    /// </summary>
    private const float STAMINA_EXHAUST_THRESHOLD = 0.2f;

    private void Awake()
    {
        // A second PlayerStats destroys its whole GameObject, and the first one stays as Instance.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    private void Start()
    {
        _currentHealth = _maxHealth;
        _currentStamina = _maxStamina;
    }

    private void Update()
    {
        // After death nothing regenerates until ResetStats clears _isDead.
        if (_isDead) return;

        HandleStaminaRegeneration();
    }

    private void HandleStaminaRegeneration()
    {
        // Blocking keeps refilling the delay, so regeneration starts _staminaRegenDelay seconds
        // after the block ends.
        if (IsBlocking)
        {
            _staminaRegenTimer = _staminaRegenDelay;
            return;
        }

        if (_staminaRegenTimer > 0)
        {
            _staminaRegenTimer -= Time.deltaTime;
            return;
        }

        if (_currentStamina < _maxStamina)
        {
            float oldStamina = _currentStamina;
            _currentStamina = Mathf.Min(_currentStamina + _staminaRegenPerSecond * Time.deltaTime, _maxStamina);
            
            OnStaminaChanged?.Invoke();
            
            // Проверяем, восстановилась ли выносливость
            if (_isStaminaExhausted && _currentStamina >= _maxStamina * STAMINA_EXHAUST_THRESHOLD && oldStamina < _maxStamina * STAMINA_EXHAUST_THRESHOLD)
            {
                _isStaminaExhausted = false;
                OnStaminaRecovered?.Invoke();
            }
        }
    }

    public void StartBlocking()
    {
        // Refused while dead, out of stamina or exhausted; an ignored call leaves IsBlocking
        // unchanged.
        if (_isDead || !CanBlock || _isStaminaExhausted) return;
        
        IsBlocking = true;
    }

    public void StopBlocking()
    {
        IsBlocking = false;
    }
    
    /// <summary>
    /// The cost is a per-second rate scaled by Time.deltaTime, so this is called each frame while
    /// the block is held. Example: 80 per second at 60 frames is about 1.33 per frame, which
    /// empties 100 stamina in 1.25 seconds.
    /// </summary>
    public void DrainStaminaWhileBlocking()
    {
        if (!IsBlocking || _isDead || _isStaminaExhausted) return;
        
        _currentStamina -= _staminaDrainPerSecond * Time.deltaTime;
        _currentStamina = Mathf.Max(_currentStamina, 0f);
        
        OnStaminaChanged?.Invoke();
        
        // Если выносливость закончилась, блокируем восстановление и отключаем блокирование
        if (_currentStamina <= 0f)
        {
            // Running out ends the block and refuses further drains until regeneration clears the
            // flag.
            _isStaminaExhausted = true;
            OnStaminaExhausted?.Invoke();
            StopBlocking();
        }
    }
    
    /// <summary>
    /// A flat cost per blocked hit. With the default 80 and full stamina, the second blocked hit
    /// empties stamina and ends the block.
    /// </summary>
    public void DrainStaminaOnBlockHit()
    {
        if (_isDead || _isStaminaExhausted) return;
        
        _currentStamina -= _staminaDrainOnBlockHit;
        _currentStamina = Mathf.Max(_currentStamina, 0f);
        _staminaRegenTimer = _staminaRegenDelay;
        
        OnStaminaChanged?.Invoke();
        OnBlocked?.Invoke();
        
        // Если выносливость закончилась, блокируем восстановление и отключаем блокирование
        if (_currentStamina <= 0f)
        {
            _isStaminaExhausted = true;
            OnStaminaExhausted?.Invoke();
            StopBlocking();
        }
    }
    
    /// <summary>
    /// Unlike the two block drains, this one does not call StopBlocking when stamina runs out.
    /// </summary>
    public void DrainStaminaOnAttack()
    {
        if (_isDead || _isStaminaExhausted) return;
        
        _currentStamina -= _staminaDrainOnAttack;
        _currentStamina = Mathf.Max(_currentStamina, 0f);
        _staminaRegenTimer = _staminaRegenDelay;
        
        OnStaminaChanged?.Invoke();
        
        // Если выносливость закончилась, блокируем восстановление
        if (_currentStamina <= 0f)
        {
            _isStaminaExhausted = true;
            OnStaminaExhausted?.Invoke();
        }
    }
    
    /// <summary>
    /// Returns false while exhausted, even for an amount of 0; CanUseStamina below applies the same
    /// test.
    /// </summary>
    public bool HasEnoughStamina(float amount)
    {
        if (_isStaminaExhausted) return false;
        return _currentStamina >= amount;
    }
    
    public bool CanUseStamina(float amount)
    {
        if (_isStaminaExhausted) return false;
        return _currentStamina >= amount;
    }
    
    /// <summary>
    /// Works like DrainStaminaOnAttack with a caller-given cost, and it also restarts the
    /// regeneration delay.
    /// </summary>
    public void DrainStamina(float amount)
    {
        if (_isDead || _isStaminaExhausted) return;
        
        _currentStamina -= amount;
        _currentStamina = Mathf.Max(_currentStamina, 0f);
        _staminaRegenTimer = _staminaRegenDelay;
        
        OnStaminaChanged?.Invoke();
        
        // Если выносливость закончилась, блокируем восстановление
        if (_currentStamina <= 0f)
        {
            _isStaminaExhausted = true;
            OnStaminaExhausted?.Invoke();
        }
    }

    public void TakeDamage(float damage, GameObject source)
    {
        if (_isDead) return;

        // Если урон от оружия врага - применяем множитель
        if (source != null && source.CompareTag("EnemyWeapon"))
        {
            damage *= _enemyWeaponDamageMultiplier;
        }
        
        // A blocked hit costs stamina only, whatever the damage, so the multiplier above has no
        // effect on it.
        if (IsBlocking)
        {
            DrainStaminaOnBlockHit();
            // При блоке урон полностью блокируется
            return;
        }

        _currentHealth -= damage;
        // Health is clamped at 0 so HealthNormalized never goes negative.
        _currentHealth = Mathf.Max(_currentHealth, 0f);

        Debug.Log($"[PlayerStats] Урон получен: {damage}. HP: {_currentHealth}");
        // GetPersistentEventCount counts only listeners assigned in the inspector, not ones added
        // with AddListener.
        Debug.Log($"[PlayerStats] Вызываю OnHealthChanged, подписчиков: {OnHealthChanged?.GetPersistentEventCount() ?? 0}");

        OnHealthChanged?.Invoke();

        // Die runs once, because the _isDead check at the top rejects any later damage.
        if (_currentHealth <= 0f)
        {
            Die();
        }
    }

    public void TakeDamage(float damage)
    {
        TakeDamage(damage, null);
    }

    public void Heal(float amount)
    {
        if (_isDead) return;

        _currentHealth += amount;
        _currentHealth = Mathf.Min(_currentHealth, _maxHealth);

        OnHealthChanged?.Invoke();
    }

    private void Die()
    {
        _isDead = true;
        // Clears the block so a dead player no longer reports one.
        IsBlocking = false;

        OnDeath?.Invoke();
        Debug.Log($"{gameObject.name} погиб!");
    }

    /// <summary>
    /// Restores full health and stamina and clears death, exhaustion, blocking and the regeneration
    /// delay. It is the only place that clears _isDead.
    /// </summary>
    public void ResetStats()
    {
        _currentHealth = _maxHealth;
        _currentStamina = _maxStamina;
        _isDead = false;
        _isStaminaExhausted = false;
        IsBlocking = false;
        _staminaRegenTimer = 0f;

        OnHealthChanged?.Invoke();
        OnStaminaChanged?.Invoke();
    }
}
