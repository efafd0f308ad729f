/*
 * Moves a CharacterController-driven player from the Player/Move action and turns it from
 * Player/Look. Yaw turns the whole body, while pitch turns only the camera transform. The actions
 * are looked up and enabled in OnEnable and again in ReloadBindings. Sensitivity is read once in
 * Start, unless SetSensitivity already supplied it. SetEnabled and SetLookEnabled switch the two
 * halves of Update independently.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Контроллер игрока от первого лица: ходьба (Player/Move) и обзор мышью (Player/Look)
/// </summary>
[RequireComponent(typeof(CharacterController))]
public class FPSController : MonoBehaviour
{
    [Header("Ссылки")]
    [Tooltip("Input Action Asset")]
    [SerializeField] private InputActionAsset _inputActions;

    [Tooltip("Transform камеры игрока")]
    [SerializeField] private Transform _cameraTransform;

    [Header("Движение")]
    [Tooltip("Скорость ходьбы")]
    [SerializeField] private float _moveSpeed = 5f;

    [Tooltip("Гравитация")]
    [SerializeField] private float _gravity = -9.81f;

    [Header("Обзор")]
    [Tooltip("Минимальный угол наклона камеры (вверх)")]
    [SerializeField] private float _minPitch = -80f;

    [Tooltip("Максимальный угол наклона камеры (вниз)")]
    [SerializeField] private float _maxPitch = 80f;

    private CharacterController _characterController;
    private InputAction _moveAction;
    private InputAction _lookAction;
    private float _sensitivity;
    /// <summary>
    /// Set only by SetSensitivity, so a value pushed before Start is not overwritten by the lookup
    /// that Start does.
    /// </summary>
    private bool _hasSensitivity;
    private float _pitch;
    private float _verticalVelocity;
    private bool _isMoveEnabled = true;
    private bool _isLookEnabled = true;

    private void Awake()
    {
        _characterController = GetComponent<CharacterController>();
    }

    private void OnEnable()
    {
        InitializeInput();
    }

    private void Start()
    {
        // Начальная чувствительность из PlayerSettings игрока (или из настроек), если её ещё не задали через SetSensitivity
        if (!_hasSensitivity)
        {
            PlayerSettings playerSettings = GetComponent<PlayerSettings>();
            if (playerSettings != null)
            {
                playerSettings.UpdateSensitivity();
                _sensitivity = playerSettings.GetSensitivity();
            }
            else
            {
                _sensitivity = Settings.MouseSensitivity;
            }
        }
    }

    private void InitializeInput()
    {
        if (_inputActions == null)
        {
            Debug.LogError("[FPSController] Input Actions не назначены!");
            return;
        }

        // With throwIfNotFound false, a missing action leaves the field null. The ?. reads in
        // HandleMovement and HandleLook then give zero input instead of failing.
        _moveAction = _inputActions.FindAction("Player/Move", throwIfNotFound: false);
        _lookAction = _inputActions.FindAction("Player/Look", throwIfNotFound: false);
        _moveAction?.Enable();
        _lookAction?.Enable();
    }

    private void Update()
    {
        if (_isMoveEnabled)
        {
            HandleMovement();
        }

        if (_isLookEnabled)
        {
            HandleLook();
        }
    }

    private void HandleMovement()
    {
        Vector2 input = _moveAction?.ReadValue<Vector2>() ?? Vector2.zero;
        Vector3 move = (transform.right * input.x + transform.forward * input.y) * _moveSpeed;

        // On the ground the velocity is held at -1 rather than 0, so each Move still pushes into
        // the floor and isGrounded stays true. In the air it grows by gravity every frame: after
        // 0.5 s of falling from rest it is about -4.9.
        _verticalVelocity = _characterController.isGrounded ? -1f : _verticalVelocity + _gravity * Time.deltaTime;
        move.y = _verticalVelocity;

        // Speeds are per second, so the whole vector is scaled by the frame time. At 5 units per
        // second and 0.02 s a frame, the player steps 0.1 units.
        _characterController.Move(move * Time.deltaTime);
    }

    private void HandleLook()
    {
        Vector2 delta = _lookAction?.ReadValue<Vector2>() ?? Vector2.zero;

        // Look input is used per frame without deltaTime. For example, delta.x 4 at sensitivity
        // 0.5 turns the body 2 degrees.
        transform.Rotate(0f, delta.x * _sensitivity, 0f);

        // A positive delta.y lowers the pitch, which tilts the camera upward. The stored pitch is
        // clamped: 75 with delta.y -10 at sensitivity 1 gives 85, which is held at 80.
        _pitch = Mathf.Clamp(_pitch - delta.y * _sensitivity, _minPitch, _maxPitch);
        if (_cameraTransform != null)
        {
            _cameraTransform.localRotation = Quaternion.Euler(_pitch, 0f, 0f);
        }
    }

    /// <summary>
    /// Switches off only movement, and gravity with it, since both happen in HandleMovement.
    /// Looking is left as SetLookEnabled set it.
    /// </summary>
    public void SetEnabled(bool enabled)
    {
        _isMoveEnabled = enabled;
    }

    public void SetLookEnabled(bool enabled)
    {
        _isLookEnabled = enabled;
    }

    public void SetSensitivity(float sensitivity)
    {
        _sensitivity = sensitivity;
        _hasSensitivity = true;
    }

    /// <summary>
    /// Re-reads Player/Move and Player/Look from the same asset and enables them again.
    /// </summary>
    public void ReloadBindings()
    {
        InitializeInput();
        Debug.Log("[FPSController] Привязки клавиш перезагружены");
    }
}
