/*
 * Performs a short sideways or backward dash for the player through the CharacterController. Each
 * frame, Update either advances an active dodge or ticks the cooldown and checks input. A dodge
 * needs enough stick deflection, the stamina cost and, if required, a Sprint press on this frame.
 * Starting one pays the stamina, fixes a world-space direction and runs for _dodgeDuration;
 * forward input is refused in StartDodge. SetDodgeEnabled ends any dodge and toggles the
 * component.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Система рывка/уворота для игрока
/// </summary>
public sealed class DodgeSystem : MonoBehaviour
{
    [Header("Dodge Settings")]
    [SerializeField] private float _dodgeDistance = 5f;
    [SerializeField] private float _dodgeDuration = 0.2f;
    [SerializeField] private float _dodgeCooldown = 0.5f;
    [SerializeField] private float _staminaCostPerDodge = 20f;
    [SerializeField] private float _dodgeSpeedMultiplier = 3f;

    [Header("References")]
    [SerializeField] private InputActionAsset _inputActions;
    [SerializeField] private CharacterController _characterController;
    [SerializeField] private PlayerStats _playerStats;

    [Header("Input Requirements")]
    [Tooltip("Требовать зажатие Shift для рывка")]
    [SerializeField] private bool _requireSprintKey = true;

    private InputAction _moveAction;
    private InputAction _sprintAction;

    private float _dodgeTimer;
    private float _cooldownTimer;
    private bool _isDodging;
    private Vector3 _dodgeDirection;
    private Vector3 _originalVelocity;

    public bool IsDodging => _isDodging;

    private void Awake()
    {
        if (_characterController == null)
        {
            _characterController = GetComponent<CharacterController>();
        }

        if (_playerStats == null)
        {
            _playerStats = GetComponent<PlayerStats>();
        }
    }

    private void InitializeInput()
    {
        if (_inputActions == null)
            return;

        var playerMap = _inputActions.FindActionMap("Player", false);
        if (playerMap != null)
        {
            _moveAction = playerMap.FindAction("Move", false);
            _sprintAction = playerMap.FindAction("Sprint", false);
        }
    }

    private void OnEnable()
    {
        // The actions are looked up on every enable. With no asset or no Player map they stay
        // null, movement reads as zero and no dodge starts.
        InitializeInput();
        _inputActions?.Enable();
    }

    private void OnDisable()
    {
        _inputActions?.Disable();
    }

    private void Update()
    {
        // Обновляем таймер рывка
        if (_isDodging)
        {
            UpdateDodge();
            return;
        }

        // Обновляем кулдаун
        if (_cooldownTimer > 0)
        {
            _cooldownTimer -= Time.deltaTime;
        }

        // Проверяем ввод для рывка
        CheckForDodgeInput();
    }

    private void CheckForDodgeInput()
    {
        // Проверяем моментальное истощение стамины
        if (_playerStats != null && !_playerStats.HasEnoughStamina(_staminaCostPerDodge))
        {
            return;
        }

        // Проверяем кулдаун
        if (_cooldownTimer > 0)
        {
            return;
        }

        // Проверяем ввод движения
        Vector2 moveInput = _moveAction?.ReadValue<Vector2>() ?? Vector2.zero;
        // A sqrMagnitude of 0.1 is a stick deflection of about 0.32; any smaller input counts as
        // standing still.
        if (moveInput.sqrMagnitude < 0.1f)
        {
            return;
        }

        // Проверяем нажатие спринта (если требуется)
        bool canDodge = true;
        if (_requireSprintKey && _sprintAction != null)
        {
            // WasPressedThisFrame means Sprint has to go down on a frame when movement is already
            // held; holding Sprint first and then moving does not dodge.
            canDodge = _sprintAction.WasPressedThisFrame();
        }

        if (canDodge)
        {
            StartDodge(moveInput);
        }
    }

    private void StartDodge(Vector2 moveInput)
    {
        // Рывок происходит только влево, вправо или назад (y не больше 0.1)
        // Если пытаешься идти вперед - рывок не выполняется
        if (moveInput.y > 0.1f)
        {
            Debug.Log("[DodgeSystem] Рывок вперед запрещен!");
            return;
        }

        // Используем стамину
        if (_playerStats != null)
        {
            _playerStats.DrainStamina(_staminaCostPerDodge);
        }

        // Начинаем рывок
        _isDodging = true;
        _dodgeTimer = _dodgeDuration;
        // The cooldown is only decremented when no dodge is running, so with defaults the next
        // dodge can begin 0.2 + 0.5 = 0.7 s after the previous one started.
        _cooldownTimer = _dodgeCooldown;

        // Направление рывка - только влево/вправо/назад
        _dodgeDirection = transform.right * moveInput.x + transform.forward * moveInput.y;
        // The direction is flattened onto the ground plane and normalized, so an input of (1, -1)
        // gives the same speed as (1, 0). The result is zero only when the flattened vector is
        // zero, which triggers the backward fallback.
        _dodgeDirection = Vector3.ProjectOnPlane(_dodgeDirection, Vector3.up).normalized;

        // Если направление не определено - рывок назад
        if (_dodgeDirection.sqrMagnitude < 0.1f)
        {
            _dodgeDirection = -transform.forward; // Назад
        }

        Debug.Log($"[DodgeSystem] Рывок в направлении: {_dodgeDirection}");
    }

    private void UpdateDodge()
    {
        _dodgeTimer -= Time.deltaTime;

        if (_dodgeTimer <= 0)
        {
            EndDodge();
            return;
        }

        // Плавное замедление во время рывка
        float progress = 1f - (_dodgeTimer / _dodgeDuration);
        // Speed falls linearly to zero over the dodge. With defaults it starts at 5 / 0.2 × 3 = 75
        // units/s and covers about 75 × 0.2 / 2 = 7.5 units, so _dodgeDistance is scaled by the
        // multiplier and halved by the ramp.
        float currentSpeed = (_dodgeDistance / _dodgeDuration) * (1f - progress);
        currentSpeed *= _dodgeSpeedMultiplier;

        Vector3 moveVector = _dodgeDirection * currentSpeed;
        // A fixed downward component keeps the controller pressed toward the ground throughout the
        // dash.
        moveVector.y = -50f; // Силы тяжести

        // Применяем движение через CharacterController
        _characterController.Move(moveVector * Time.deltaTime);
    }

    private void EndDodge()
    {
        _isDodging = false;
        Debug.Log("[DodgeSystem] Рывок завершен");
    }

    /// <summary>
    /// Включить/выключить систему рывка
    /// </summary>
    public void SetDodgeEnabled(bool enabled)
    {
        if (!enabled && _isDodging)
        {
            EndDodge();
        }

        // Setting enabled runs OnEnable or OnDisable, which enable or disable every action in the
        // assigned input asset.
        this.enabled = enabled;
    }

    /// <summary>
    /// Проверить, может ли игрок сделать рывок
    /// </summary>
    public bool CanDodge()
    {
        if (_isDodging)
            return false;

        if (_cooldownTimer > 0)
            return false;

        if (_playerStats != null && !_playerStats.HasEnoughStamina(_staminaCostPerDodge))
            return false;

        Vector2 moveInput = _moveAction?.ReadValue<Vector2>() ?? Vector2.zero;
        // Does not check the Sprint press or forward input, so a true result can still be refused
        // by CheckForDodgeInput or StartDodge.
        return moveInput.sqrMagnitude > 0.1f;
    }
}
