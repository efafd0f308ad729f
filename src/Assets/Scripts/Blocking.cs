/*
 * Lets the player hold a block input while a sword is equipped. The Player/Block action's
 * performed and canceled callbacks start and stop blocking on PlayerStats, which holds the actual
 * blocking state. Update then drains stamina while that state is set. It also copies changes of
 * that state into the sword animator's bool, using _wasBlocking so SetBool runs only when the
 * state flips. Disabling the component or calling SetBlockEnabled(false) ends any block in
 * progress.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Система блокирования - игрок может блокировать атаки врага
/// </summary>
public sealed class BlockingSystem : MonoBehaviour
{
    [Header("Block Animation")]
    [SerializeField] private string _blockAnimatorBool = "IsBlocking";
    [SerializeField] private string _blockAnimationState = "Block";

    [Header("References")]
    [SerializeField] private InputActionAsset _inputActions;
    [SerializeField] private Animator _swordAnimator;
    [SerializeField] private WeaponSwitcher _weaponSwitcher;

    [Header("Settings")]
    [SerializeField] private bool _blockEnabled = true;

    private InputAction _blockAction;
    private PlayerStats _playerStats;
    /// <summary>
    /// Last blocking state sent to the animator. Update compares it with PlayerStats each frame so
    /// the bool is set only on a change.
    /// </summary>
    private bool _wasBlocking;

    public bool IsBlocking => _playerStats != null && _playerStats.IsBlocking;

    private void Awake()
    {
        _playerStats = GetComponent<PlayerStats>();
        if (_weaponSwitcher == null)
        {
            _weaponSwitcher = GetComponent<WeaponSwitcher>();
        }

        if (_inputActions != null)
        {
            // Passing false makes a missing action come back as null instead of throwing; OnEnable
            // then subscribes nothing, so blocking never starts.
            _blockAction = _inputActions.FindAction("Player/Block", false);
        }
    }

    private void OnEnable()
    {
        _inputActions?.Enable();
        if (_blockAction != null)
        {
            _blockAction.performed += OnBlockStarted;
            _blockAction.canceled += OnBlockCanceled;
        }
    }

    private void OnDisable()
    {
        _blockAction?.Disable();
        if (_blockAction != null)
        {
            _blockAction.performed -= OnBlockStarted;
            _blockAction.canceled -= OnBlockCanceled;
        }

        // Ends a held block when the component turns off, because the canceled callback is
        // unsubscribed above and could no longer end it.
        if (_playerStats != null && _playerStats.IsBlocking)
        {
            _playerStats.StopBlocking();
            UpdateAnimator(false);
        }
    }

    private void Start()
    {
        if (_playerStats == null)
        {
            _playerStats = GetComponent<PlayerStats>();
        }
    }

    private void Update()
    {
        // At zero or negative health, or with blocking turned off, neither the stamina drain nor
        // the animator sync runs.
        if (!_blockEnabled || _playerStats == null || _playerStats.CurrentHealth <= 0)
            return;

        // Проверяем, что меч экипирован
        if (!IsSwordEquipped)
            return;

        // Контроль состояния блокирования
        if (_playerStats.IsBlocking)
        {
            // Потребление стамина пока зажата кнопка
            _playerStats.DrainStaminaWhileBlocking();
        }

        // Обновление аниматора
        if (_wasBlocking != _playerStats.IsBlocking)
        {
            _wasBlocking = _playerStats.IsBlocking;
            UpdateAnimator(_wasBlocking);
        }
    }

    private void OnBlockStarted(InputAction.CallbackContext context)
    {
        if (!_blockEnabled || _playerStats == null)
            return;

        // Проверяем, что меч экипирован
        if (!IsSwordEquipped)
            return;

        // Проверяем минимальный стамина для начала блокирования
        if (_playerStats.HasEnoughStamina(1f))
        {
            // Only starting a block goes through the 1-stamina check; while the block is held,
            // Update drains stamina through PlayerStats each frame.
            _playerStats.StartBlocking();
        }
    }

    private void OnBlockCanceled(InputAction.CallbackContext context)
    {
        // Releasing the input ends the block even if the sword was switched away in the meantime,
        // although starting a block needs the sword.
        if (_playerStats != null && _playerStats.IsBlocking)
        {
            _playerStats.StopBlocking();
        }
    }

    private void UpdateAnimator(bool blocking)
    {
        if (_swordAnimator != null)
        {
            _swordAnimator.SetBool(_blockAnimatorBool, blocking);
        }
    }

    public void SetBlockEnabled(bool enabled)
    {
        _blockEnabled = enabled;
        // The animator is not touched here; the next Update sees the changed state and clears the
        // bool, as long as the sword is still equipped and health is above zero.
        if (!enabled && _playerStats != null && _playerStats.IsBlocking)
        {
            _playerStats.StopBlocking();
        }
    }

    /// <summary>
    /// Проверяет, можно ли блокировать (меч экипирован и ссылки валидны)
    /// </summary>
    public bool IsSwordEquipped
    {
        get
        {
            return _weaponSwitcher != null && _weaponSwitcher.IsSwordEquipped;
        }
    }

    private bool CanBlock()
    {
        if (_weaponSwitcher == null)
        {
            Debug.LogWarning("[BlockingSystem] WeaponSwitcher не назначен! Блокирование недоступно.");
            return false;
        }
        
        return _weaponSwitcher.IsSwordEquipped;
    }
}
