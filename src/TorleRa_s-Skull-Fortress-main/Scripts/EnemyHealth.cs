/*
 * Bridges collisions and the health data for an enemy. Player weapon triggers are turned into
 * damage on the sibling EnemyStats, using the player's SimpleCombat damage. Touching the player's
 * own collider hits the player's PlayerStats, gated by a cooldown that Update counts down.
 */
using UnityEngine;

public class EnemyHealth : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private EnemyStats _enemyStats;
    [SerializeField] private SimpleCombat _simpleCombat;

    [Header("Settings")]
    [SerializeField] private float _maxHealth = 100f;
    [SerializeField] private float _attackDamage = 25f;
    [SerializeField] private float _attackCooldown = 1f;

    private float _attackTimer;
    private bool _canAttackPlayer = true;

    /// <summary>
    /// Without EnemyStats these fall back to the local max health, so current health then always
    /// reads as full.
    /// </summary>
    public float MaxHealth => _enemyStats != null ? _enemyStats.MaxHealth : _maxHealth;
    public float CurrentHealth => _enemyStats != null ? _enemyStats.CurrentHealth : _maxHealth;
    public float AttackDamage => _attackDamage;

    private void Awake()
    {
        if (_enemyStats == null)
        {
            _enemyStats = GetComponent<EnemyStats>();
        }
    }

    private void Update()
    {
        // Re-arms the contact attack once the cooldown has run down.
        if (!_canAttackPlayer)
        {
            _attackTimer -= Time.deltaTime;
            if (_attackTimer <= 0)
            {
                _canAttackPlayer = true;
            }
        }
    }

    private void Start()
    {
        if (_simpleCombat == null)
        {
            GameObject player = GameObject.FindGameObjectWithTag("Player");
            if (player == null)
            {
                Debug.LogWarning("[EnemyHealth] Игрок не найден по тегу 'Player'!");
                return;
            }

            _simpleCombat = player.GetComponent<SimpleCombat>();
            if (_simpleCombat == null)
            {
                Debug.LogWarning("[EnemyHealth] У игрока не найден компонент SimpleCombat!");
                return;
            }
            Debug.Log($"[EnemyHealth] Найден игрок: {player.name}, урон оружия: {_simpleCombat.Damage}");
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        Debug.Log($"[EnemyHealth] Триггер: {other.gameObject.name}, тег: {other.tag}");

        if (other.CompareTag("Weapon") || other.CompareTag("PlayerSword"))
        {
            // Falls back to 25 when no SimpleCombat was found in Start.
            float damageToApply = _simpleCombat?.Damage ?? 25f;
            Debug.Log($"[EnemyHealth] Получен урон от оружия: {damageToApply}");
            TakeDamage(damageToApply, other.gameObject);
        }
        else if (other.CompareTag("Player"))
        {
            if (!_canAttackPlayer)
            {
                Debug.Log($"[EnemyHealth] Атака в кулдауне (остаток: {_attackTimer:F2}с)");
                return;
            }

            Debug.Log($"[EnemyHealth] Коллизия с игроком - наносим урон");
            // Looked up in parents, so a collider on a child of the player still finds the stats.
            PlayerStats playerStats = other.GetComponentInParent<PlayerStats>();

            if (playerStats != null)
            {
                // The cooldown starts before the block check, so a blocked contact still uses up
                // the attack.
                _canAttackPlayer = false;
                _attackTimer = _attackCooldown;
                
                Debug.Log($"[EnemyHealth] Атака ушла в кулдаун на {_attackCooldown}с");

                if (playerStats.IsBlocking)
                {
                    Debug.Log($"{gameObject.name}: Атака заблокирована!");
                }
                else
                {
                    Debug.Log($"[EnemyHealth] Игрок не блокирует - наносим урон: {_attackDamage}");
                    playerStats.TakeDamage(_attackDamage);
                }
            }
            else
            {
                Debug.LogWarning($"[EnemyHealth] У игрока не найден компонент PlayerStats!");
            }
        }
    }

    /// <summary>
    /// Damage is forwarded to EnemyStats, which handles blocking and death; without it the hit is
    /// only logged.
    /// </summary>
    public void TakeDamage(float damage, GameObject damageSource = null)
    {
        if (_enemyStats != null)
        {
            _enemyStats.TakeDamage(damage, damageSource);
        }
        else
        {
            Debug.Log($"{gameObject.name} получил урон: {damage}");
        }
    }
}
