/*
 * Tracks whether the sword or the bare hand is shown and keeps the scene in step. A SwitchWeapon
 * press or a public call changes the flag, and UpdateWeapons then activates the sword object and
 * deactivates the arm, or the reverse. SimpleCombat reads IsSwordEquipped before allowing an
 * attack.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public sealed class WeaponSwitcher : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private InputActionAsset _inputActions;
    [SerializeField] private ArmAnimator _armAnimator;
    [SerializeField] private GameObject _swordObject;
    [SerializeField] private Animator _swordAnimator;
    
    [Header("Settings")]
    [Tooltip("Тег для оружия игрока")]
    [SerializeField] private string _swordTag = "PlayerSword";
    
    private InputAction _switchAction;
    private bool _isSwordEquipped;
    
    public bool IsSwordEquipped => _isSwordEquipped;
    
    private void Awake()
    {
        if (_inputActions != null)
        {
            // Optional; if the action is missing, switching works only through the public methods.
            _switchAction = _inputActions.FindAction("Player/SwitchWeapon", throwIfNotFound: false);
        }
    }
    
    private void OnEnable()
    {
        _inputActions?.Enable();
        if (_switchAction != null)
        {
            _switchAction.performed += OnSwitchPerformed;
        }
    }
    
    private void OnDisable()
    {
        // Only this action is disabled; the asset enabled in OnEnable stays enabled.
        _switchAction?.Disable();
        if (_switchAction != null)
        {
            _switchAction.performed -= OnSwitchPerformed;
        }
    }
    
    private void Start()
    {
        // Play starts with the hand. Visuals are synced only when both the arm and the sword are
        // assigned; otherwise the scene stays as authored until the first switch.
        _isSwordEquipped = false;
        if (_armAnimator != null && _swordObject != null)
        {
            UpdateWeapons();
        }
    }
    
    private void OnSwitchPerformed(InputAction.CallbackContext context)
    {
        ToggleWeapon();
    }
    
    public void ToggleWeapon()
    {
        _isSwordEquipped = !_isSwordEquipped;
        UpdateWeapons();
    }
    
    public void EquipSword()
    {
        // Equipping while already equipped is a no-op, so UpdateWeapons is not re-run; EquipHand
        // mirrors this.
        if (!_isSwordEquipped)
        {
            _isSwordEquipped = true;
            UpdateWeapons();
        }
    }
    
    public void EquipHand()
    {
        if (_isSwordEquipped)
        {
            _isSwordEquipped = false;
            UpdateWeapons();
        }
    }
    
    private void UpdateWeapons()
    {
        // Включаем/выключаем меч
        if (_swordObject != null)
        {
            _swordObject.SetActive(_isSwordEquipped);
            // The tag is rewritten on every update, not just at start, and must be defined in the
            // project's tag settings.
            _swordObject.tag = _swordTag;
        }
        
        // Включаем/выключаем руку через ArmAnimator
        if (_armAnimator != null)
        {
            _armAnimator.SetActive(!_isSwordEquipped);
        }
    }
}
