/*
 * Tilts a menu camera slightly toward the mouse cursor. Each frame the cursor is mapped to -1..1
 * on both axes and scaled into target yaw, pitch and a half-size roll. The angles ease toward
 * those targets, are clamped, and are applied as an offset to the rotation captured in Start.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class MenuCameraMode : MonoBehaviour
{
    private InputAction _mousePositionAction;

    [Header("Настройки вращения")]
    [SerializeField] private float _cursorFollowStrength = 0.3f;
    [SerializeField] private float _maxCursorLookAngle = 15f;

    [Header("Ограничения углов")]
    [SerializeField] private float _minHorizontalAngle = -45f;
    [SerializeField] private float _maxHorizontalAngle = 45f;
    [SerializeField] private float _minVerticalAngle = -30f;
    [SerializeField] private float _maxVerticalAngle = 30f;
    [SerializeField] private float _minRollAngle = -15f;
    [SerializeField] private float _maxRollAngle = 15f;

    // Текущие углы (относительно начального поворота камеры)
    private float _verticalRotation;
    private float _horizontalRotation;
    private float _rollRotation;
    private Quaternion _startRotation;
    private Quaternion _targetRotation;

    void Awake()
    {
        _mousePositionAction = new InputAction(
            type: InputActionType.Value,
            binding: "<Mouse>/position"
        );
        _mousePositionAction.Enable();
    }

    void Start()
    {
        _targetRotation = transform.rotation;
        _startRotation = transform.rotation;
    }

    void Update()
    {
        if (Mouse.current == null) return;

        Vector2 mousePos = Mouse.current.position.ReadValue();

        float screenWidth = Screen.width;
        float screenHeight = Screen.height;

        float mouseX = (mousePos.x / screenWidth) * 2f - 1f;
        // Y is flipped so the top of the screen gives -1, and a negative pitch about Unity's X
        // axis tilts the view up, so the camera leans toward the cursor.
        float mouseY = ((screenHeight - mousePos.y) / screenHeight) * 2f - 1f;

        // Целевые углы
        float targetVerticalRot = mouseY * _maxCursorLookAngle * _cursorFollowStrength;
        // With defaults the targets reach at most 15 × 0.3 = 4.5 degrees, and roll reaches 2.25,
        // well inside the clamp ranges below.
        float targetHorizontalRot = mouseX * _maxCursorLookAngle * _cursorFollowStrength;
        float targetRollRot = mouseX * _maxCursorLookAngle * _cursorFollowStrength * 0.5f;

        // Плавная интерполяция
        _horizontalRotation = Mathf.Lerp(_horizontalRotation, targetHorizontalRot, 10f * Time.deltaTime);
        _verticalRotation = Mathf.Lerp(_verticalRotation, targetVerticalRot, 10f * Time.deltaTime);
        _rollRotation = Mathf.Lerp(_rollRotation, targetRollRot, 10f * Time.deltaTime);

        // Клампинг углов
        _horizontalRotation = Mathf.Clamp(_horizontalRotation, _minHorizontalAngle, _maxHorizontalAngle);
        _verticalRotation = Mathf.Clamp(_verticalRotation, _minVerticalAngle, _maxVerticalAngle);
        _rollRotation = Mathf.Clamp(_rollRotation, _minRollAngle, _maxRollAngle);

        // The offsets are applied in the camera's starting local frame, so the resting orientation
        // is whatever rotation the camera had at Start.
        _targetRotation = _startRotation * Quaternion.Euler(_verticalRotation, _horizontalRotation, _rollRotation);
        transform.rotation = _targetRotation;
    }

    void OnDestroy()
    {
        _mousePositionAction.Disable();
    }
}
