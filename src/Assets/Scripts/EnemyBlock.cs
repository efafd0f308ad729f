using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Система блока врага
/// </summary>
public sealed class EnemyBlock : MonoBehaviour
{
    [Header("Block Settings")]
    [SerializeField] private bool _canBlock = true;
    [SerializeField] private float _blockChance = 0.3f;
    [SerializeField] private float _blockDuration = 1.5f;
    [SerializeField] private float _blockCooldown = 5f;

    [Header("Animation")]
    [SerializeField] private string _blockAnimation = "Block";
    [SerializeField] private string _blockBool = "IsBlocking";

    [Header("References")]
    [SerializeField] private EnemyStats _enemyStats;
    [SerializeField] private EnemyController _enemyController;
    [SerializeField] private Animator _animator;

    [Header("Events")]
    public UnityEvent OnBlockStarted;
    public UnityEvent OnBlockEnded;
    public UnityEvent OnBlockHit; // При успешном блоке

    private float _blockTimer;
    private float _cooldownTimer;
    private bool _isBlocking;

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

        // Синхронизируем настройки с EnemyStats
        if (_enemyStats != null)
        {
            // These inspector values are overwritten by EnemyStats. _blockDuration is not synced
            // and keeps its inspector value.
            _canBlock = _enemyStats.CanBlock;
            _blockChance = _enemyStats.BlockChance;
            _blockCooldown = _enemyStats.BlockCooldown;
        }
    }

    private void Start()
    {
        // Подписываемся на событие блока
        if (_enemyStats != null)
        {
            // The listener is added in Start and removed in OnDestroy, so it stays attached while
            // the component is disabled.
            _enemyStats.OnBlocked.AddListener(OnBlocked);
        }
    }

    private void OnDestroy()
    {
        if (_enemyStats != null)
        {
            _enemyStats.OnBlocked.RemoveListener(OnBlocked);
        }
    }

    private void Update()
    {
        if (_enemyStats != null && _enemyStats.IsDead)
            return;

        // Обновление кулдауна
        if (_cooldownTimer > 0)
        {
            // Unlike the attack cooldown, this one ticks during a block too. EndBlock then resets
            // it to the full value anyway.
            _cooldownTimer -= Time.deltaTime;
        }

        // Блок
        if (_isBlocking)
        {
            _blockTimer -= Time.deltaTime;

            // Таймер блока
            UpdateBlock();

            if (_blockTimer <= 0)
            {
                EndBlock();
            }
            return;
        }

        // Проверка на возможность блока
        TryStartBlock();
    }

    private void TryStartBlock()
    {
        // Проверка возможности блока
        if (!_canBlock || _isBlocking)
            return;

        // Проверка кулдауна
        if (_cooldownTimer > 0)
            return;

        // Проверяем статус блока из EnemyStats
        if (_enemyStats != null && _enemyStats.IsBlocking)
            return;

        // Проверяем, что игрок рядом (чтобы блок был осмысленным)
        if (_enemyController != null && _enemyController.DistanceToPlayer > 5f)
            return;

        // Шанс блока
        if (Random.Range(0f, 1f) < _blockChance)
        {
            StartBlock();
        }
        else
        {
            // Шанс не выпал - следующая попытка после кулдауна
            _cooldownTimer = _blockCooldown;
        }
    }

    private void StartBlock()
    {
        // Вызываем метод блока в EnemyStats
        if (_enemyStats != null)
        {
            _enemyStats.StartBlocking();
        }

        _isBlocking = true;
        _blockTimer = _blockDuration;

        // Запуск анимации
        if (_animator != null)
        {
            _animator.SetBool(_blockBool, true);
            _animator.Play(_blockAnimation);
        }

        OnBlockStarted?.Invoke();
        Debug.Log($"[{gameObject.name}] Начал блок");
    }

    private void UpdateBlock()
    {
    }

    private void EndBlock()
    {
        // Вызываем метод остановки блока в EnemyStats
        if (_enemyStats != null)
        {
            _enemyStats.StopBlocking();
        }

        _isBlocking = false;
        _cooldownTimer = _blockCooldown;

        // Сброс анимации
        if (_animator != null)
        {
            _animator.SetBool(_blockBool, false);
        }

        OnBlockEnded?.Invoke();
        Debug.Log($"[{gameObject.name}] Закончил блок. Кулдаун: {_blockCooldown}");
    }

    private void OnBlocked()
    {
        // При успешном блоке продолжает блокировать
        OnBlockHit?.Invoke();
        Debug.Log($"[{gameObject.name}] Блок сработал!");

        // Уменьшаем оставшееся время блока
        _blockTimer -= 0.3f;

        // Если блок почти закончен - завершаем
        if (_blockTimer <= 0)
        {
            EndBlock();
        }
    }

    /// <summary>
    /// Принудительно прервать блок (однозначное попадание)
    /// </summary>
    public void ForceStopBlock()
    {
        if (_isBlocking)
        {
            EndBlock();
        }
    }
}
