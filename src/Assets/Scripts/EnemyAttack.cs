/*
 * Drives an enemy's melee attack cycle from Update. When not attacking, Update counts down the
 * cooldown and starts an attack if EnemyController and EnemyStats allow it. Starting spends the
 * attack through EnemyStats and sets a randomly chosen animator bool or, with no animator, shows
 * the test weapon object. UpdateAttack fires the hit once at 0.2 s and ends the attack at 0.5 s
 * with an animator, or at _testWeaponActiveTime without one. Ending clears the bool, hides the
 * weapon and restarts the cooldown; dead enemies skip all of this.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Система атаки врага
/// </summary>
public sealed class EnemyAttack : MonoBehaviour
{
    [Header("Attack Settings")]
    [SerializeField] private float _attackRange = 2f;
    [SerializeField] private float _attackCooldown = 1.5f;

    [Header("Animation")]
    [SerializeField] private string[] _attackAnimations = { "Attack" };

    [Header("References")]
    [SerializeField] private EnemyStats _enemyStats;
    [SerializeField] private EnemyController _enemyController;
    [SerializeField] private Animator _animator;
    /// <summary>
    /// Kept so that EndAttack clears the same bool that StartAttack set.
    /// </summary>
    private int _currentAnimationIndex;

    [Header("Test Weapon (if no animator)")]
    [Tooltip("Тестовый объект для удара (включается при атаке)")]
    [SerializeField] private GameObject _testWeapon;
    [SerializeField] private float _testWeaponActiveTime = 0.3f;

    [Header("Weapon Damage Component")]
    [Tooltip("Компонент для нанесения урона через коллайдер (опционально)")]
    [SerializeField] private EnemyWeaponDamage _weaponDamage;

    [Header("Events")]
    public UnityEvent OnAttackStarted;
    public UnityEvent OnAttackHit;
    public UnityEvent OnAttackEnded;

    /// <summary>
    /// The cooldown is only decremented while not attacking, so attacks start at least the attack
    /// length plus _attackCooldown apart, which is 0.5 + 1.5 = 2 s with an animator.
    /// </summary>
    private float _attackTimer;
    private bool _isAttacking;
    private float _currentAttackTime;

    private void Awake()
    {
        if (_enemyStats == null)
        {
            _enemyStats = GetComponent<EnemyStats>();
        }

        if (_enemyController == null)
        {
            _enemyController = GetComponent<EnemyController>();
        }

        // Скрываем оружие по умолчанию
        if (_testWeapon != null)
        {
            _testWeapon.SetActive(false);
        }
    }

    private void Update()
    {
        if (_enemyStats != null && _enemyStats.IsDead)
            return;

        // Проверка на активную атаку
        if (_isAttacking)
        {
            UpdateAttack();
            return;
        }

        // Проверка кулдауна
        if (_attackTimer > 0)
        {
            _attackTimer -= Time.deltaTime;
        }

        // Проверка на возможность атаки
        TryAttack();
    }

    private void TryAttack()
    {
        // Проверка контроллера
        if (_enemyController != null && !_enemyController.CanAttack)
            return;

        // Проверка статса
        if (_enemyStats != null && !_enemyStats.CanAttack())
        {
            return;
        }

        // Проверка кулдауна
        if (_attackTimer > 0)
        {
            return;
        }

        StartAttack();
    }

    private void StartAttack()
    {
        _isAttacking = true;
        _currentAttackTime = 0f;

        // Тратим стамину
        if (_enemyStats != null)
        {
            _enemyStats.UseAttack();
        }

        // Запуск анимации
        if (_animator != null)
        {
            if ( _attackAnimations != null && _attackAnimations.Length > 0)
            {
                // Random.Range with int arguments excludes the upper bound, which gives an index
                // from 0 to Length - 1.
                _currentAnimationIndex = Random.Range(0, _attackAnimations.Length);
                _animator.SetBool(_attackAnimations[_currentAnimationIndex], true);
            }
            else
            {
                _animator.SetBool("Attack", true);
            }
        }
        else if (_testWeapon != null)
        {
            // Тестовый режим - включаем оружие
            _testWeapon.SetActive(true);
            Debug.Log($"[{gameObject.name}] Тестовое оружие активировано");
        }

        OnAttackStarted?.Invoke();
        Debug.Log($"[{gameObject.name}] Начал атаку (дальность: {_attackRange}, кулдаун: {_attackCooldown})");
    }

    private void UpdateAttack()
    {
        _currentAttackTime += Time.deltaTime;

        // Момент хита - через фиксированное время после начала атаки
        float hitTime = 0.2f;

        // True only on the frame the timer crosses 0.2 s, because the time before this frame's
        // increment was below 0.2. With 0.06 s frames the timer reads 0.18 and then 0.24, and only
        // 0.24 fires. An attack that ends before 0.2 s never fires a hit.
        if (_currentAttackTime >= hitTime && _currentAttackTime < hitTime + Time.deltaTime)
        {
            // Момент хита
            OnAttackHit?.Invoke();
            ActivateWeaponDamage();
        }

        // Завершение атаки
        float attackEndTime = (_animator != null) ? 0.5f : _testWeaponActiveTime;

        if (_currentAttackTime >= attackEndTime)
        {
            EndAttack();
        }
    }

    private void EndAttack()
    {
        _isAttacking = false;

        // Выключаем тестовое оружие
        if (_testWeapon != null)
        {
            _testWeapon.SetActive(false);
        }

        // Кулдаун - полный от настроек
        _attackTimer = _attackCooldown;

        // Сбрасываем анимацию
        if (_animator != null && _attackAnimations != null && _attackAnimations.Length > 0 && _currentAnimationIndex < _attackAnimations.Length)
        {
            _animator.SetBool(_attackAnimations[_currentAnimationIndex], false);
        }
        else if (_animator != null)
        {
            _animator.SetBool("Attack", false);
        }

        OnAttackEnded?.Invoke();
        Debug.Log($"[{gameObject.name}] Атака завершена. Кулдаун: {_attackTimer}");
    }

    private void ActivateWeaponDamage()
    {
        // Если есть компонент для нанесения урона - используем его
        if (_weaponDamage != null)
        {
            // At the hit moment the damage component's cooldown is reset; without a damage
            // component this path only logs.
            _weaponDamage.ResetCooldown();
            Debug.Log($"[{gameObject.name}] Активирован EnemyWeaponDamage");
        }
        else
        {
            // Иначе урон наносится через триггер при включении оружия
            Debug.Log($"[{gameObject.name}] EnemyWeaponDamage не назначен - урон через триггер");
        }
    }

    /// <summary>
    /// Принудительно остановить атаку (при смерти)
    /// </summary>
    public void ForceStopAttack()
    {
        // Ending through EndAttack still starts the full cooldown and raises OnAttackEnded.
        if (_isAttacking)
        {
            EndAttack();
        }
    }
}
