/*
 * Drives one enemy's behaviour each frame from its distance to the player: backing away when too
 * close, taking a slot in a ring around the player at mid range, chasing directly when near or
 * beyond the ring, and stopping when out of range. Movement goes through the NavMeshAgent, while
 * facing is set by hand with flattened LookAt calls. Combat reactions come through UnityEvents on
 * the sibling EnemyStats, subscribed in Start and removed in OnDestroy: blocks and hits play
 * sounds, two quick hits trigger a dodge chance, and death stops movement and later strips the
 * object's components. Slot choice reads the private slot index of every other EnemyController, so
 * the enemies coordinate only through that shared field.
 */
using UnityEngine;
using UnityEngine.AI;

[RequireComponent(typeof(NavMeshAgent))]
[RequireComponent(typeof(EnemyStats))]
[RequireComponent(typeof(AudioSource))]
public sealed class EnemyController : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Transform _player;
    [SerializeField] private Animator _animator;
    [SerializeField] private EnemyStats _enemyStats;

    [Header("Movement Settings")]
    [SerializeField] private float _chaseRange = 15f;
    [SerializeField] private float _stopDistance = 1.5f;
    [SerializeField] private float _attackDistance = 2f;

    [Header("Dodge Settings")]
    [SerializeField] private float _dodgeDistance = 3f;
    [SerializeField] private float _dodgeDuration = 0.5f;
    [SerializeField] private float _dodgeChance = 0.3f;

    [Header("Surround Settings")]
    [SerializeField] private bool _canSurround = true;
    [SerializeField] private float _surroundRadius = 3f;
    [SerializeField] private float _surroundRange = 8f;
    /// <summary>
    /// Preferred slot in the eight-position ring, with -1 meaning no preference; it is used modulo
    /// 8 only once a free slot has been claimed.
    /// </summary>
    [SerializeField] private int _mySlotIndex = -1;
    [SerializeField] private string _slotTag = "EnemySlot";
    /// <summary>
    /// Slot actually held this frame; other enemies read it to mark slots as taken, and it keeps
    /// its last value after surrounding stops.
    /// </summary>
    private int _currentSlotIndex = -1;

    [Header("Backaway Settings")]
    [SerializeField] private float _minDistance = 1f;
    [SerializeField] private float _backawayDistance = 3f;
    [SerializeField] private float _backawaySpeed = 5f;

    [Header("Animation Names")]
    [SerializeField] private string _walkAnimation = "Walk";
    [SerializeField] private string _idleAnimation = "Idle";
    [SerializeField] private string _deathAnimation = "Death";

    [Header("Audio Settings")]
    [SerializeField] private AudioClip[] _footstepSounds;
    [SerializeField] private AudioClip[] _attackSounds;
    [SerializeField] private AudioClip[] _blockSounds;
    [SerializeField] private AudioClip[] _damageSounds;
    [SerializeField] private AudioClip[] _deathSounds;

    [Header("Footstep Settings")]
    [SerializeField] private float _footstepInterval = 0.5f;
    [SerializeField, Range(0f, 1f)] private float _footstepVolume = 0.5f;

    private NavMeshAgent _navMeshAgent;
    private AudioSource _audioSource;
    private bool _isChasing;
    private bool _isDodging;
    private bool _isBackingAway;
    private float _distanceToPlayer;
    private float _footstepTimer;
    private float _dodgeTimer;
    /// <summary>
    /// Last surround destination, flattened to this enemy's own height.
    /// </summary>
    private Vector3 _targetSurroundPosition;

    /// <summary>
    /// Based on the path length still to travel, so it can be true while the agent is stopped or
    /// blocked; IsActuallyMoving checks real velocity instead.
    /// </summary>
    public bool IsMoving { get => _navMeshAgent != null && _navMeshAgent.remainingDistance > _stopDistance; }
    public bool IsActuallyMoving
    {
        get
        {
            if (_navMeshAgent == null || _navMeshAgent.isStopped)
                return false;

            // The 0.1 threshold ignores tiny drift so walk animation and footsteps do not flicker
            // while the agent settles.
            return _navMeshAgent.velocity.magnitude > 0.1f;
        }
    }
    public float DistanceToPlayer => _distanceToPlayer;
    /// <summary>
    /// Requires being within attack distance and not in a dodge or backaway; the distance is the
    /// value cached by the last Update that measured it.
    /// </summary>
    public bool CanAttack { get => _distanceToPlayer <= _attackDistance && !_isDodging && !_isBackingAway; }

    private void Awake()
    {
        _navMeshAgent = GetComponent<NavMeshAgent>();

        if (_enemyStats == null)
        {
            _enemyStats = GetComponent<EnemyStats>();
        }

        if (_player == null)
        {
            GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
            if (playerObj != null)
            {
                _player = playerObj.transform;
            }
        }

        _audioSource = GetComponent<AudioSource>();
        if (_audioSource == null)
        {
            _audioSource = gameObject.AddComponent<AudioSource>();
        }
        // Full 3D blend makes the one-shot sounds fade with distance from the listener.
        _audioSource.playOnAwake = false;
        _audioSource.spatialBlend = 1f;

        // Rotation is driven by the LookAt calls below, so the agent must not turn the body toward
        // its path as well.
        _navMeshAgent.updateRotation = false;
    }

    private void Start()
    {
        if (_enemyStats != null)
        {
            _enemyStats.OnDeath.AddListener(OnDeath);
            _enemyStats.OnBlocked.AddListener(OnBlock);
            _enemyStats.OnHealthChanged.AddListener(OnDamage);
            _enemyStats.OnPlayerAttack.AddListener(TryDodge);
        }
    }

    private void OnDestroy()
    {
        if (_enemyStats != null)
        {
            _enemyStats.OnDeath.RemoveListener(OnDeath);
            _enemyStats.OnBlocked.RemoveListener(OnBlock);
            _enemyStats.OnHealthChanged.RemoveListener(OnDamage);
            _enemyStats.OnPlayerAttack.RemoveListener(TryDodge);
        }
    }

    /// <summary>
    /// Order of checks matters: a dead enemy is only held still, an active dodge or backaway takes
    /// the whole frame, and only then is the distance band chosen. With defaults (min 1, attack 2,
    /// surround 8, chase 15) a distance of 0.8 starts a backaway, 5 surrounds, 1.8 chases directly,
    /// and 20 stops.
    /// </summary>
    private void Update()
    {
        if (_enemyStats == null)
            return;

        if (_enemyStats.IsDead)
        {
            StopMovement();
            return;
        }

        if (_player == null)
            return;

        // While dodging, distance is not re-measured and animation and footsteps are skipped until
        // the timer runs out.
        if (_isDodging)
        {
            _dodgeTimer -= Time.deltaTime;
            if (_dodgeTimer <= 0)
            {
                _isDodging = false;
                _navMeshAgent.isStopped = false;
            }
            // The dodge destination set in TryDodge keeps the agent moving during this wait.
            return;
        }

        // Backaway frames also skip animation and footsteps, so the walk flag keeps its last
        // value.
        if (_isBackingAway)
        {
            UpdateBackaway();
            return;
        }

        _distanceToPlayer = Vector3.Distance(transform.position, _player.position);

        if (_distanceToPlayer < _minDistance)
        {
            StartBackaway();
            return;
        }
        else if (_distanceToPlayer <= _chaseRange)
        {
            // Surrounding only applies outside attack distance, so an enemy that has reached
            // attack range falls through to a direct chase.
            if (_canSurround && _distanceToPlayer <= _surroundRange && _distanceToPlayer > _attackDistance)
            {
                SurroundPlayer();
            }
            else
            {
                ChasePlayer();
            }
        }
        else
        {
            StopChase();
        }

        UpdateAnimation();
        PlayFootstepSounds();
    }

    private void ChasePlayer()
    {
        if (!_isChasing)
        {
            _isChasing = true;
            Debug.Log($"[{gameObject.name}] Начал преследование");
        }

        // Inside stop distance (1.5 by default) the agent is halted but still turned to face the
        // player.
        if (_distanceToPlayer > _stopDistance)
        {
            _navMeshAgent.SetDestination(_player.position);
            _navMeshAgent.isStopped = false;
        }
        else
        {
            _navMeshAgent.isStopped = true;
        }

        // Using the enemy's own height keeps the look target level, so the body never pitches up
        // or down.
        transform.LookAt(new Vector3(_player.position.x, transform.position.y, _player.position.z));
    }

    private void StopChase()
    {
        if (_isChasing)
        {
            _isChasing = false;
            Debug.Log($"[{gameObject.name}] Остановил преследование");
        }
        StopMovement();
    }

    private void StopMovement()
    {
        // Stopping a disabled agent or one that is off the mesh is not allowed, hence the guard.
        if (_navMeshAgent != null && _navMeshAgent.isActiveAndEnabled)
        {
            _navMeshAgent.isStopped = true;
        }
    }

    private void UpdateAnimation()
    {
        if (_animator == null)
            return;

        if (_enemyStats != null && _enemyStats.IsDead)
        {
            _animator.Play(_deathAnimation);
            return;
        }

        if (IsActuallyMoving)
        {
            _animator.SetBool(_walkAnimation, true);
        }
        else
        {
            _animator.SetBool(_walkAnimation, false);
        }
    }

    private void PlayFootstepSounds()
    {
        if (_footstepSounds == null || _footstepSounds.Length == 0)
            return;

        if (_navMeshAgent == null || !_navMeshAgent.isActiveAndEnabled)
            return;

        if (_footstepVolume <= 0)
            return;

        // Resetting the timer when idle means the first step after starting to move waits a full
        // interval; at 0.5 s and 60 fps that is about 30 frames.
        if (!IsActuallyMoving)
        {
            _footstepTimer = 0f;
            return;
        }

        _footstepTimer += Time.deltaTime;
        if (_footstepTimer >= _footstepInterval)
        {
            PlayRandomSound(_footstepSounds, _footstepVolume);
            _footstepTimer = 0f;
        }
    }

    private void PlayAttackSound()
    {
        if (_attackSounds != null && _attackSounds.Length > 0)
        {
            PlayRandomSound(_attackSounds, 0.7f);
        }
    }

    private void OnBlock()
    {
        if (_blockSounds != null && _blockSounds.Length > 0)
        {
            PlayRandomSound(_blockSounds, 0.6f);
        }
    }

    private void OnDamage()
    {
        if (_damageSounds != null && _damageSounds.Length > 0)
        {
            PlayRandomSound(_damageSounds, 0.8f);
        }
    }

    private void OnDeath()
    {
        StopMovement();

        if (_deathSounds != null && _deathSounds.Length > 0)
        {
            PlayRandomSound(_deathSounds, 1f);
        }

        if (_animator != null)
        {
            _animator.Play(_deathAnimation);
        }

        // The delay gives the death sound and animation 3 seconds to play before the object is
        // stripped.
        Invoke(nameof(DestroyComponents), 3f);
    }

    private void DestroyComponents()
    {
        foreach (Component component in GetComponents<Component>())
        {
            // Only the parts needed to keep showing the corpse are kept: the transform, mesh
            // filter, mesh renderer and animator.
            if (!(component is Transform) && !(component is MeshFilter) && !(component is MeshRenderer) && !(component is Animator))
            {
                Destroy(component);
            }
        }

        // Destroy takes effect at the end of the frame, so the collider can still be found and
        // disabled here.
        Collider col = GetComponent<Collider>();
        if (col != null)
        {
            col.enabled = false;
        }

        enabled = false;
    }

    public void SetPlayer(Transform player)
    {
        _player = player;
    }

    public void SetChaseRange(float range)
    {
        // Negative ranges are clamped to zero, so the enemy then only stops or backs away.
        _chaseRange = Mathf.Max(0f, range);
    }

    private void PlayRandomSound(AudioClip[] sounds, float volume)
    {
        if (sounds == null || sounds.Length == 0)
            return;

        // The integer overload excludes the upper bound, so any index from 0 to Length - 1 can be
        // picked; null entries just play nothing.
        AudioClip clip = sounds[Random.Range(0, sounds.Length)];
        if (clip != null)
        {
            _audioSource.PlayOneShot(clip, volume);
        }
    }

    public void PlayAttackAudio()
    {
        PlayAttackSound();
    }

    /// <summary>
    /// A dodge cannot restart while one is in progress, and with the default chance of 0.3 about
    /// one call in three succeeds.
    /// </summary>
    private void TryDodge()
    {
        if (_isDodging || _dodgeTimer > 0)
            return;

        if (Random.Range(0f, 1f) > _dodgeChance)
            return;

        _isDodging = true;
        _dodgeTimer = _dodgeDuration;
        _navMeshAgent.isStopped = false;

        // Direction points from the player to the enemy, flattened and normalized. Enemy at
        // (0,0,2), player at origin and distance 3 give a target of (0,0,5).
        Vector3 playerDirection = transform.position - _player.position;
        playerDirection.y = 0;
        playerDirection.Normalize();

        Vector3 dodgeTarget = transform.position + playerDirection * _dodgeDistance;
        _navMeshAgent.SetDestination(dodgeTarget);

        Debug.Log($"[{gameObject.name}] Уклонение! Дистанция: {_dodgeDistance}");
    }

    private void SurroundPlayer()
    {
        // Offsets follow the player's facing: front, right, back, left, then the four diagonals.
        // With radius 3 and the player facing +Z, slot 0 is 3 units in front.
        Vector3[] positions = new Vector3[]
        {
            _player.forward * _surroundRadius,
            _player.right * _surroundRadius,
            -_player.forward * _surroundRadius,
            -_player.right * _surroundRadius,
            Quaternion.Euler(0, 45, 0) * _player.forward * _surroundRadius,
            Quaternion.Euler(0, -45, 0) * _player.forward * _surroundRadius,
            Quaternion.Euler(0, 135, 0) * _player.forward * _surroundRadius,
            Quaternion.Euler(0, -135, 0) * _player.forward * _surroundRadius
        };

        bool[] usedSlots = new bool[positions.Length];
        EnemyController[] allEnemies = FindObjectsOfType<EnemyController>();
        foreach (EnemyController enemy in allEnemies)
        {
            // Only living enemies within surround range of this enemy, not of the player, count as
            // holding a slot; the modulo keeps any stored index inside the array.
            if (enemy != this && enemy._enemyStats != null && !enemy._enemyStats.IsDead)
            {
                float dist = Vector3.Distance(transform.position, enemy.transform.position);
                if (dist <= _surroundRange && enemy._currentSlotIndex >= 0)
                {
                    usedSlots[enemy._currentSlotIndex % positions.Length] = true;
                }
            }
        }

        // A new slot is searched when there is no preference, no slot held yet, or the held slot
        // is taken; the first free index wins.
        if (_mySlotIndex < 0 || _currentSlotIndex < 0 || usedSlots[_currentSlotIndex])
        {
            for (int i = 0; i < usedSlots.Length; i++)
            {
                if (!usedSlots[i])
                {
                    _currentSlotIndex = i;
                    break;
                }
            }

            // If every slot is taken and none was held before, slot 0 is shared.
            if (_currentSlotIndex < 0)
            {
                _currentSlotIndex = 0;
            }
        }
        else if (_mySlotIndex >= 0)
        {
            // Otherwise the preferred slot is used, wrapped into the eight positions.
            _currentSlotIndex = _mySlotIndex % positions.Length;
        }

        _targetSurroundPosition = _player.position + positions[_currentSlotIndex];
        _targetSurroundPosition.y = transform.position.y;

        _navMeshAgent.SetDestination(_targetSurroundPosition);
        _navMeshAgent.isStopped = false;

        transform.LookAt(new Vector3(_player.position.x, transform.position.y, _player.position.z));

        Debug.Log($"[{gameObject.name}] Окружение! Слот {_currentSlotIndex}, Позиция: {_targetSurroundPosition}");
    }

    /// <summary>
    /// Sets a destination backaway distance away from the player along the flattened line between
    /// them; Update then hands control to UpdateBackaway until it ends.
    /// </summary>
    private void StartBackaway()
    {
        _isBackingAway = true;

        Vector3 playerDirection = transform.position - _player.position;
        playerDirection.y = 0;
        playerDirection.Normalize();

        Vector3 backawayTarget = transform.position + playerDirection * _backawayDistance;
        _navMeshAgent.SetDestination(backawayTarget);
        _navMeshAgent.isStopped = false;

        Debug.Log($"[{gameObject.name}] Отбегание от игрока! Дистанция: {_distanceToPlayer}");
    }

    private void UpdateBackaway()
    {
        _distanceToPlayer = Vector3.Distance(transform.position, _player.position);

        // Backaway ends once the player is at least backaway distance away (3 by default), well
        // beyond the minimum distance of 1, so the enemy does not flip straight back.
        if (_distanceToPlayer >= _backawayDistance)
        {
            _isBackingAway = false;
            _navMeshAgent.isStopped = false;
            return;
        }

        transform.LookAt(new Vector3(_player.position.x, transform.position.y, _player.position.z));
    }
}
