/*
 * Holds one enemy's health, combat and block numbers and turns hits into events. Update counts
 * down the block, attack, quick-hit and knockback timers, and TakeDamage drives the events:
 * OnBlocked when blocking, otherwise OnHealthChanged, OnPlayerAttack after two quick hits, and
 * OnDeath at zero health. Callers pair CanAttack with UseAttack, and StartBlocking with
 * StopBlocking, to start the cooldowns.
 */
using UnityEngine;
using UnityEngine.Events;

public sealed class EnemyStats : MonoBehaviour
{
    [Header("Health")]
    [SerializeField] private float _maxHealth = 50f;
    [SerializeField] private float _currentHealth;

    [Header("Combat")]
    [SerializeField] private float _damage = 20f;
    [SerializeField] private float _attackRange = 2f;
    [SerializeField] private float _attackCooldown = 1.5f;

    [Header("Block")]
    [SerializeField] private bool _canBlock = true;
    [SerializeField] private float _blockChance = 0.3f;
    [SerializeField] private float _blockCooldown = 5f;

    public UnityEvent OnHealthChanged;
    public UnityEvent OnDeath;
    public UnityEvent OnBlocked;
    public UnityEvent OnBlockBroken;
    public UnityEvent OnPlayerAttack;

    private float _blockTimer;
    private float _attackTimer;
    private int _consecutiveHits;
    private float _consecutiveHitsTimer;
    private float _knockbackCooldownTimer;
    private bool _isDodging;

    public float MaxHealth => _maxHealth;
    public float CurrentHealth => _currentHealth;
    /// <summary>
    /// Guards against a max of zero; 25 of 50 gives 0.5.
    /// </summary>
    public float HealthNormalized => _maxHealth > 0 ? _currentHealth / _maxHealth : 0f;
    public float Damage => _damage;
    public float AttackRange => _attackRange;
    public float AttackCooldown => _attackCooldown;
    public float BlockChance => _blockChance;
    public float BlockCooldown => _blockCooldown;
    public bool CanBlock => _canBlock;
    public bool IsBlocking { get; private set; }
    public bool IsDead { get; private set; }

    private void Awake()
    {
        _currentHealth = _maxHealth;
    }

    private void Update()
    {
        if (_blockTimer > 0)
        {
            _blockTimer -= Time.deltaTime;
        }

        if (_attackTimer > 0)
        {
            _attackTimer -= Time.deltaTime;
        }

        // The hit count resets once the half-second window since the last counted hit has passed.
        if (_consecutiveHitsTimer > 0)
        {
            _consecutiveHitsTimer -= Time.deltaTime;
        }
        else if (_consecutiveHits > 0)
        {
            _consecutiveHits = 0;
        }

        if (_knockbackCooldownTimer > 0)
        {
            _knockbackCooldownTimer -= Time.deltaTime;
        }
    }

    public void TakeDamage(float damage, GameObject damageSource = null)
    {
        if (IsDead)
            return;

        // A blocked hit changes no health and is not counted toward the quick-hit trigger.
        if (IsBlocking)
        {
            Debug.Log($"[{gameObject.name}] Блок! Урон заблокирован");
            OnBlocked?.Invoke();
            return;
        }

        _currentHealth -= damage;
        // Health is clamped at zero, and OnHealthChanged fires before the death check, so
        // listeners see the final value before OnDeath.
        _currentHealth = Mathf.Max(_currentHealth, 0f);
        OnHealthChanged?.Invoke();

        Debug.Log($"[{gameObject.name}] Получил урон: {damage}. Осталось HP: {_currentHealth}");

        // During the 2-second knockback cooldown, hits still deal damage but are not counted.
        if (!_isDodging && _knockbackCooldownTimer <= 0)
        {
            CheckForConsecutiveHits();
        }

        if (_currentHealth <= 0)
        {
            Die();
        }
    }

    private void CheckForConsecutiveHits()
    {
        // Two hits within 0.5 s fire OnPlayerAttack. A hit at t=0 counts 1, a hit at t=0.3 counts
        // 2 and fires; a second hit at t=0.7 instead finds the window over and starts again at 1.
        if (_consecutiveHitsTimer <= 0)
        {
            _consecutiveHits = 0;
        }

        _consecutiveHits++;
        _consecutiveHitsTimer = 0.5f;

        if (_consecutiveHits >= 2)
        {
            OnPlayerAttack?.Invoke();
            _consecutiveHits = 0;
            _knockbackCooldownTimer = 2f;
        }
    }

    public void StartBlocking()
    {
        if (!CanBlock || IsBlocking || _blockTimer > 0 || IsDead)
            return;

        IsBlocking = true;
        Debug.Log($"[{gameObject.name}] Начал блок");
    }

    public void StopBlocking()
    {
        if (!IsBlocking)
            return;

        IsBlocking = false;
        // The block cooldown starts only when the block ends, so a held block has no time limit.
        _blockTimer = _blockCooldown;
        Debug.Log($"[{gameObject.name}] Закончил блок. Кулдаун: {_blockTimer}");
    }

    public bool CanAttack()
    {
        return _attackTimer <= 0 && !IsBlocking && !IsDead;
    }

    public void UseAttack()
    {
        _attackTimer = _attackCooldown;
    }

    /// <summary>
    /// Uses the same gates as StartBlocking plus a random roll; it only decides, and the caller
    /// must still call StartBlocking.
    /// </summary>
    public bool ShouldBlock()
    {
        if (!CanBlock || IsBlocking || _blockTimer > 0 || IsDead)
            return false;

        return Random.Range(0f, 1f) < _blockChance;
    }

    private void Die()
    {
        IsDead = true;
        // Cleared before OnDeath so listeners never see a dead enemy that is still blocking.
        IsBlocking = false;
        OnDeath?.Invoke();
        Debug.Log($"{gameObject.name} погиб!");
    }

    /// <summary>
    /// Restores health, flags and the block and attack timers, but leaves the quick-hit counter and
    /// knockback timer unchanged.
    /// </summary>
    public void ResetStats()
    {
        _currentHealth = _maxHealth;
        IsDead = false;
        IsBlocking = false;
        _blockTimer = 0f;
        _attackTimer = 0f;

        OnHealthChanged?.Invoke();
    }
}
