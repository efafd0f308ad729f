/*
 * Gates a melee attack behind input. Awake looks up the attack action once, OnEnable subscribes to
 * it, and each press runs OnAttack. OnAttack checks in turn that the sword is equipped via
 * WeaponSwitcher, that the player is not blocking, that the cooldown has passed and that stamina
 * suffices. If all pass, it stamps the attack time, drains stamina through PlayerStats and fires
 * the animator's Attack trigger. Missing PlayerStats or WeaponSwitcher references are filled from
 * the same GameObject, and one that is still null simply skips its check.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class SimpleCombat : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private InputActionAsset _inputActions;
    [SerializeField] private Animator _weaponAnimator;
    [SerializeField] private PlayerStats _playerStats;
    [SerializeField] private WeaponSwitcher _weaponSwitcher;
    
    [Header("Settings")]
    [SerializeField] private float _damage = 25f;
    [SerializeField] private float _attackCooldown = 0.5f;
    [SerializeField] private float _staminaCostPerAttack = 5f;
    
    private InputAction _attackAction;
    /// <summary>
    /// Time.time of the last accepted attack; it starts at 0, so a press before Time.time reaches
    /// the cooldown (0.5 s by default) is rejected.
    /// </summary>
    private float _lastAttackTime;
    
    /// <summary>
    /// Exposed for other code; nothing in this class applies it.
    /// </summary>
    public float Damage => _damage;
    
    private void Awake()
    {
        Debug.Log("[SimpleCombat] Awake: " + gameObject.name);
        
        if (_playerStats == null)
            _playerStats = GetComponent<PlayerStats>();
        if (_weaponSwitcher == null)
            _weaponSwitcher = GetComponent<WeaponSwitcher>();
        
        Debug.Log($"[SimpleCombat] InputActions assigned: {_inputActions != null}");
        Debug.Log($"[SimpleCombat] WeaponSwitcher assigned: {_weaponSwitcher != null}");
        Debug.Log($"[SimpleCombat] PlayerStats assigned: {_playerStats != null}");
            
        if (_inputActions != null)
        {
            // Looked up without throwing, so a missing action only logs an error; a null result
            // leaves the component inert because OnEnable then subscribes nothing.
            _attackAction = _inputActions.FindAction("Player/MainAttack", throwIfNotFound: false);
            if (_attackAction == null)
                Debug.LogError("[SimpleCombat] Не найдено действие 'Player/MainAttack'! Проверь Input Actions asset.");
            else
            {
                Debug.Log($"[SimpleCombat] Attack action найден: {_attackAction.name}");
            }
        }
        else
        {
            Debug.LogError("[SimpleCombat] Input Actions не назначен!");
        }
    }
    
    private void OnEnable()
    {
        Debug.Log("[SimpleCombat] OnEnable: включаю Input Actions");
        // Enables the whole asset, while OnDisable disables only the attack action and
        // unsubscribes.
        _inputActions?.Enable();
        if (_attackAction != null)
        {
            // Subscribing depends on Awake having found the action; Unity runs Awake before
            // OnEnable on the same object.
            _attackAction.performed += OnAttack;
            Debug.Log($"[SimpleCombat] Attack action status: {_attackAction.enabled}, bindings: {_attackAction.bindings.Count}");
        }
    }
    
    private void OnDisable()
    {
        _attackAction?.Disable();
        if (_attackAction != null)
            _attackAction.performed -= OnAttack;
    }
    
    private void OnAttack(InputAction.CallbackContext context)
    {
        Debug.Log("[SimpleCombat] OnAttack вызван");
        
        if (_weaponSwitcher != null && !_weaponSwitcher.IsSwordEquipped)
        {
            Debug.LogWarning("[SimpleCombat] Меч не экипирован!");
            return;
        }
        
        if (_playerStats != null && _playerStats.IsBlocking)
        {
            Debug.LogWarning("[SimpleCombat] Игрок блокирует - атака невозможна!");
            return;
        }
        
        // Example: cooldown 0.5, last attack at 10.0, press at 10.3 gives 0.3, so it is rejected
        // with 0.20 s left; rejected presses never move _lastAttackTime.
        float timeSinceLastAttack = Time.time - _lastAttackTime;
        if (timeSinceLastAttack < _attackCooldown)
        {
            Debug.LogWarning($"[SimpleCombat] Кулдаун атаки! Осталось: {_attackCooldown - timeSinceLastAttack:F2}с");
            return;
        }
        
        if (_playerStats != null && !_playerStats.HasEnoughStamina(_staminaCostPerAttack))
        {
            Debug.LogWarning($"[SimpleCombat] Недостаточно стамины! Нужно: {_staminaCostPerAttack}, Есть: {_playerStats.CurrentStamina}");
            return;
        }
        
        // The time is stamped only after every check passes, before stamina is drained and the
        // animation starts.
        _lastAttackTime = Time.time;
        Debug.Log($"[SimpleCombat] Атака разрешена! Стамины: {_playerStats?.CurrentStamina:F0}/{_playerStats?.MaxStamina:F0}");
        
        // Тратим стамину при атаке
        if (_playerStats != null)
        {
            // The check above uses _staminaCostPerAttack, while the amount drained here is chosen
            // inside PlayerStats.
            _playerStats.DrainStaminaOnAttack();
        }
        
        if (_weaponAnimator != null)
        {
            Debug.Log("[SimpleCombat] Запуск анимации атаки");
            // Only the trigger is set; the animator's own transitions decide what plays.
            _weaponAnimator.SetTrigger("Attack");
        }
        else
        {
            Debug.LogWarning("[SimpleCombat] WeaponAnimator не назначен!");
        }
    }
}
