/*
 * Turns CharacterController collisions with objects tagged as enemy weapons into damage on this
 * object's PlayerStats. The damage is the Damage value of the EnemyStats found on the hit collider
 * or its parents. At most one hit lands per cooldown period.
 */
using UnityEngine;

/// <summary>
/// Компонент для обработки получения урона игроком.
/// Использует коллизию для проверки попаданий от оружия врага.
/// </summary>
[RequireComponent(typeof(CharacterController))]
public sealed class PlayerDamageReceiver : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField] private bool _useTag = true;
    [SerializeField] private string _enemyWeaponTag = "EnemyWeapon";
    /// <summary>
    /// Example: with 1, a hit at 5.2 seconds sets the next allowed hit to 6.2, and contacts before
    /// then are ignored.
    /// </summary>
    [SerializeField] private float _damageCooldown = 1f;
    
    private CharacterController _characterController;
    private float _nextDamageTime;
    
    private void Awake()
    {
        _characterController = GetComponent<CharacterController>();
    }
    
    /// <summary>
    /// Unity calls this when the CharacterController hits a collider while moving, which is why
    /// that component is required.
    /// </summary>
    private void OnControllerColliderHit(ControllerColliderHit hit)
    {
        Debug.Log($"[PlayerDamageReceiver] Коллизия: {hit.gameObject.name}, тег: {hit.gameObject.tag}");
        
        // Проверяем, столкнулись ли с оружием врага (по тегу)
        if (_useTag && hit.gameObject.CompareTag(_enemyWeaponTag))
        {
            Debug.Log("[PlayerDamageReceiver] Обнаружено оружие врага по тегу");
            
            // Проверяем, есть ли триггер EnemyWeaponDamage для этого оружия
            var trigger = hit.gameObject.GetComponent<EnemyWeaponDamage>();
            if (trigger != null)
            {
                Debug.Log("[PlayerDamageReceiver] EnemyWeaponDamage найден - урон будет обработан через его триггер");
                return; // Урон будет обработан через триггер
            }
            
            var playerStats = GetComponent<PlayerStats>();
            
            if (playerStats != null)
            {
                var enemyStats = hit.collider.GetComponentInParent<EnemyStats>();
                if (enemyStats != null)
                {
                    // The cooldown is checked only once an EnemyStats is found. _nextDamageTime
                    // starts at 0, so the first qualifying hit always lands.
                    if (Time.time < _nextDamageTime)
                    {
                        return;
                    }
                    _nextDamageTime = Time.time + _damageCooldown;
                    Debug.Log($"[PlayerDamageReceiver] Наносим урон через EnemyStats: {enemyStats.Damage}");
                    // Passing the weapon object as source lets PlayerStats apply its enemy-weapon
                    // multiplier, since that object carries the EnemyWeapon tag when
                    // _enemyWeaponTag keeps its default.
                    playerStats.TakeDamage(enemyStats.Damage, hit.gameObject);
                }
                else
                {
                    Debug.LogWarning("[PlayerDamageReceiver] EnemyStats не найден на враге!");
                }
            }
        }
    }
}
