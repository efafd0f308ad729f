/*
 * Deals damage to the player when an enemy weapon touches an object tagged Player, through either
 * trigger or collision contact. In Awake it makes its collider a trigger and can retag its object.
 * After a hit on an object that has PlayerStats it refuses further hits until the cooldown,
 * counted down in Update, runs out or ResetCooldown is called.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public sealed class EnemyWeaponDamage : MonoBehaviour
{
    [Header("Damage Settings")]
    [SerializeField] private float _damage = 20f;
    [SerializeField] private float _cooldown = 1f;

    [Header("Options")]
    [SerializeField] private bool _useTag = true;
    [SerializeField] private string _enemyWeaponTag = "EnemyWeapon";

    private bool _canDamage = true;
    private float _cooldownTimer;

    private void Awake()
    {
        if (_useTag)
        {
            // Overwrites whatever tag the object had in the scene.
            gameObject.tag = _enemyWeaponTag;
        }

        Collider col = GetComponent<Collider>();
        if (col != null)
        {
            col.isTrigger = true;
        }
    }

    private void Update()
    {
        if (!_canDamage)
        {
            _cooldownTimer -= Time.deltaTime;
            if (_cooldownTimer <= 0)
            {
                _canDamage = true;
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        Debug.Log($"[EnemyWeaponDamage] Триггер: {other.gameObject.name}, тег: {other.tag}, _canDamage: {_canDamage}");

        if (!_canDamage)
        {
            Debug.Log($"[EnemyWeaponDamage] Урон заблокирован кулдауном");
            return;
        }

        if (other.CompareTag("Player"))
        {
            Debug.Log($"[EnemyWeaponDamage] Наносим урон игроку через триггер");
            DealDamage(other.gameObject);
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        Debug.Log($"[EnemyWeaponDamage] Коллизия: {collision.gameObject.name}, тег: {collision.gameObject.tag}, _canDamage: {_canDamage}");

        if (!_canDamage)
        {
            Debug.Log($"[EnemyWeaponDamage] Урон заблокирован кулдауном");
            return;
        }

        if (collision.gameObject.CompareTag("Player"))
        {
            Debug.Log($"[EnemyWeaponDamage] Наносим урон игроку через коллизию");
            DealDamage(collision.gameObject);
        }
    }

    private void DealDamage(GameObject player)
    {
        // Looks only on the touched object itself, not its parents, and the cooldown starts only
        // when PlayerStats is found there.
        PlayerStats playerStats = player.GetComponent<PlayerStats>();
        if (playerStats != null)
        {
            playerStats.TakeDamage(_damage, gameObject);
            Debug.Log($"[EnemyWeapon] Нанесен урон игроку: {_damage}");

            _canDamage = false;
            _cooldownTimer = _cooldown;
        }
    }

    public void SetDamage(float damage)
    {
        // Negative damage is clamped to zero.
        _damage = Mathf.Max(0f, damage);
    }

    /// <summary>
    /// Re-arms the weapon at once, for example at the start of a new swing.
    /// </summary>
    public void ResetCooldown()
    {
        _canDamage = true;
        _cooldownTimer = 0f;
    }
}
