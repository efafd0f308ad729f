/*
 * Patrols a set of points in a loop with a NavMeshAgent. Start checks the setup and sends the
 * agent to the first point. After that, Update drives a state machine: Walk until the remaining
 * path is within stopDistance, Waiting for waitTimeAtPoint, then on to the next index, wrapping at
 * the end of the array. When march mode is on, Walk alternates with MarchStop, which pauses the
 * agent with isStopped but keeps its path. Public methods replace, extend, clear, stop and resume
 * the patrol.
 */
using UnityEngine;
using UnityEngine.AI;

public class PatrolNPC : MonoBehaviour
{
    [Header("Settings")]
    [Tooltip("Скорость движения")]
    [SerializeField] private float walkSpeed = 2f;
    
    [Tooltip("Время ожидания на точке (сек)")]
    [SerializeField] private float waitTimeAtPoint = 2f;
    
    [Tooltip("Дистанция до точки для считания её достигнутой")]
    [SerializeField] private float stopDistance = 0.5f;
    
    [Tooltip("Скорость поворота")]
    [SerializeField] private float rotationSpeed = 10f;
    
    [Header("March Mode")]
    [Tooltip("Режим маршировки (прерывистое движение)")]
    [SerializeField] private bool marchMode = false;
    
    [Tooltip("Время движения в марш-режиме")]
    [SerializeField] private float marchMoveTime = 1f;
    
    [Tooltip("Время остановки в марш-режиме")]
    [SerializeField] private float marchStopTime = 0.5f;

    [Header("References")]
    [Tooltip("Точки патрулирования")]
    [SerializeField] private Transform[] patrolPoints;
    
    [Tooltip("Аниматор")]
    [SerializeField] private Animator animator;
    
    [Header("Animations")]
    [SerializeField] private string idleAnimParam = "Idle";
    [SerializeField] private string walkAnimParam = "Walk";

    private NavMeshAgent navMeshAgent;
    private int currentPointIndex = 0;
    private float waitTimer = 0f;
    private float marchTimer = 0f;
    private PatrolState currentState = PatrolState.Idle;

    private enum PatrolState
    {
        Idle,
        Walk,
        Waiting,
        MarchStop,
        /// <summary>
        /// Stopped has no case in UpdateState, so Update does nothing in it until ResumePatrol or
        /// SetPatrolPoints starts movement again.
        /// </summary>
        Stopped
    }

    private void Awake()
    {
        navMeshAgent = GetComponent<NavMeshAgent>();
        
        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }

        if (navMeshAgent != null)
        {
            navMeshAgent.speed = walkSpeed;
            navMeshAgent.stoppingDistance = stopDistance;
            // Facing is set by hand in UpdateWalkState, so the agent must not rotate the body.
            navMeshAgent.updateRotation = false;
        }

        if (animator != null)
        {
            animator.applyRootMotion = false;
        }
    }

    private void Start()
    {
        // With no points, Start returns early but the component stays enabled; Update then returns
        // each frame until points are supplied.
        if (patrolPoints == null || patrolPoints.Length == 0)
        {
            Debug.LogWarning($"[PatrolNPC] На объекте {gameObject.name} не заданы точки патрулирования!");
            return;
        }

        if (navMeshAgent == null)
        {
            Debug.LogError($"[PatrolNPC] На объекте {gameObject.name} нет NavMeshAgent!");
            enabled = false;
            return;
        }

        if (!navMeshAgent.enabled)
        {
            Debug.LogError($"[PatrolNPC] На объекте {gameObject.name} NavMeshAgent отключён!");
            enabled = false;
            return;
        }

        currentPointIndex = 0;
        
        Debug.Log($"[PatrolNPC] {gameObject.name} начинает патрулирование. Точек: {patrolPoints.Length}, первая цель: {patrolPoints[0].position}");
        
        // If the NPC already stands on point 0, it starts with the next one. With 3 points this
        // gives index (0+1)%3 = 1; with a single point it stays at 0.
        if (Vector3.Distance(transform.position, patrolPoints[0].position) <= stopDistance)
        {
            Debug.Log($"[PatrolNPC] {gameObject.name} уже стоит на точке 0, начинаем с точки 1");
            currentPointIndex = (currentPointIndex + 1) % patrolPoints.Length;
        }
        
        StartMovingToNextPoint();
    }

    private void Update()
    {
        if (patrolPoints == null || patrolPoints.Length == 0)
        {
            return;
        }

        UpdateState();
    }

    /// <summary>
    /// Only Idle, Walk, Waiting and MarchStop do anything here.
    /// </summary>
    private void UpdateState()
    {
        switch (currentState)
        {
            case PatrolState.Idle:
                UpdateIdleState();
                break;
            case PatrolState.Walk:
                UpdateWalkState();
                break;
            case PatrolState.Waiting:
                UpdateWaitingState();
                break;
            case PatrolState.MarchStop:
                UpdateMarchStopState();
                break;
        }
    }

    /// <summary>
    /// Idle has no duration: it starts moving to the current index on the first frame it is
    /// updated.
    /// </summary>
    private void UpdateIdleState()
    {
        SetAnimation(idleAnimParam);
        StartMovingToNextPoint();
    }

    private void UpdateWalkState()
    {
        // The pathPending check is needed because remainingDistance is not reliable while the
        // agent is still computing a path, and arrival could otherwise be detected early.
        if (navMeshAgent.remainingDistance <= stopDistance && !navMeshAgent.pathPending)
        {
            Debug.Log($"[PatrolNPC] {gameObject.name} достиг точки {currentPointIndex}. Дистанция: {navMeshAgent.remainingDistance}");
            currentState = PatrolState.Waiting;
            waitTimer = 0f;
            // Clearing the path stops the agent at the point while it waits.
            navMeshAgent.ResetPath();
            SetAnimation(idleAnimParam);
            return;
        }

        // marchTimer counts only time spent moving. With the defaults the NPC moves 1 second,
        // halts 0.5 seconds, and repeats until it arrives.
        if (marchMode)
        {
            marchTimer += Time.deltaTime;
            if (marchTimer >= marchMoveTime)
            {
                currentState = PatrolState.MarchStop;
                marchTimer = 0f;
                // isStopped halts the agent but keeps its path, so movement resumes toward the
                // same point after the pause.
                navMeshAgent.isStopped = true;
                SetAnimation(idleAnimParam);
                return;
            }
        }

        // Turns toward the agent's velocity only when it is actually moving, and flattens that
        // velocity to the horizontal plane.
        if (navMeshAgent.velocity.sqrMagnitude > 0.01f)
        {
            Vector3 moveDirection = navMeshAgent.velocity;
            moveDirection.y = 0f;
            
            if (moveDirection.sqrMagnitude > 0.001f)
            {
                Quaternion targetRotation = Quaternion.LookRotation(moveDirection);
                // Unlike the escort script, facing is written directly here in Update, at
                // rotationSpeed degrees per second.
                transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRotation, rotationSpeed * Time.deltaTime);
            }
        }

        SetAnimation(walkAnimParam);
    }

    private void UpdateWaitingState()
    {
        SetAnimation(idleAnimParam);
        
        // waitTimer is reset to 0 when the NPC arrives, so each stop lasts waitTimeAtPoint
        // seconds.
        waitTimer += Time.deltaTime;
        
        if (waitTimer >= waitTimeAtPoint)
        {
            GoToNextPoint();
        }
    }

    private void UpdateMarchStopState()
    {
        SetAnimation(idleAnimParam);
        
        marchTimer += Time.deltaTime;
        
        if (marchTimer >= marchStopTime)
        {
            currentState = PatrolState.Walk;
            marchTimer = 0f;
            navMeshAgent.isStopped = false;
        }
    }

    /// <summary>
    /// Heads for the current index without advancing it, and resets the march cycle so a fresh leg
    /// starts with a full move phase.
    /// </summary>
    private void StartMovingToNextPoint()
    {
        if (patrolPoints == null || patrolPoints.Length == 0)
        {
            return;
        }

        Transform currentTarget = patrolPoints[currentPointIndex];
        
        Debug.Log($"[PatrolNPC] {gameObject.name} движется к точке {currentPointIndex} на позиции {currentTarget.position}");
        
        marchTimer = 0f;
        navMeshAgent.SetDestination(currentTarget.position);
        currentState = PatrolState.Walk;

        // hasPath is read right after the destination is set, and an error is logged if the agent
        // reports no path at that moment.
        if (!navMeshAgent.hasPath)
        {
            Debug.LogError($"[PatrolNPC] {gameObject.name} не может найти путь к точке {currentPointIndex}! Проверь NavMesh.");
        }
        else
        {
            Debug.Log($"[PatrolNPC] {gameObject.name} путь найден! Дистанция: {navMeshAgent.remainingDistance}");
        }
    }

    private void SetAnimation(string animName)
    {
        if (animator == null)
        {
            return;
        }

        animator.SetBool(idleAnimParam, false);
        animator.SetBool(walkAnimParam, false);
        animator.SetBool(animName, true);
    }

    /// <summary>
    /// Advances the index first and wraps at the end of the array, so the last point leads back to
    /// point 0. For example, with 4 points the index goes 3 → (3+1)%4 = 0.
    /// </summary>
    private void GoToNextPoint()
    {
        currentPointIndex = (currentPointIndex + 1) % patrolPoints.Length;
        
        Transform nextTarget = patrolPoints[currentPointIndex];
        
        Debug.Log($"[PatrolNPC] {gameObject.name} переключается на точку {currentPointIndex} на позиции {nextTarget.position}");
        
        navMeshAgent.SetDestination(nextTarget.position);
        currentState = PatrolState.Walk;
        
        if (!navMeshAgent.hasPath)
        {
            Debug.LogError($"[PatrolNPC] {gameObject.name} не может найти путь к точке {currentPointIndex}!");
        }
    }

    /// <summary>
    /// Replaces the route and restarts from point 0 at once. A null or empty array leaves the
    /// current state as it is, and Update then idles.
    /// </summary>
    public void SetPatrolPoints(Transform[] points)
    {
        patrolPoints = points;
        currentPointIndex = 0;
        
        if (patrolPoints != null && patrolPoints.Length > 0)
        {
            StartMovingToNextPoint();
        }
    }

    /// <summary>
    /// Appends one point at the end of the route; Array.Resize moves the contents into a new array
    /// one element longer. It does not start or redirect movement.
    /// </summary>
    public void AddPatrolPoint(Transform point)
    {
        if (patrolPoints == null)
        {
            patrolPoints = new Transform[] { point };
        }
        else
        {
            System.Array.Resize(ref patrolPoints, patrolPoints.Length + 1);
            patrolPoints[patrolPoints.Length - 1] = point;
        }
    }

    /// <summary>
    /// With the points gone, Update returns early, so the Idle state set here is not processed
    /// until points are given again.
    /// </summary>
    public void ClearPatrolPoints()
    {
        patrolPoints = null;
        currentState = PatrolState.Idle;
        
        if (navMeshAgent != null)
        {
            navMeshAgent.ResetPath();
        }
    }

    public void StopPatrol()
    {
        currentState = PatrolState.Stopped;
        SetAnimation(idleAnimParam);
        
        if (navMeshAgent != null)
        {
            navMeshAgent.ResetPath();
        }
    }

    /// <summary>
    /// Goes back to the same current index, not the next one, because StartMovingToNextPoint does
    /// not advance it.
    /// </summary>
    public void ResumePatrol()
    {
        if (patrolPoints != null && patrolPoints.Length > 0)
        {
            StartMovingToNextPoint();
        }
    }

    private void OnDrawGizmos()
    {
        if (patrolPoints == null || patrolPoints.Length == 0)
        {
            return;
        }

        for (int i = 0; i < patrolPoints.Length; i++)
        {
            if (patrolPoints[i] == null)
            {
                continue;
            }

            // Editor view: the current target is green and other points are red. Yellow lines join
            // each point to the next, with the last joined back to the first to show the loop.
            Gizmos.color = (i == currentPointIndex) ? Color.green : Color.red;
            Gizmos.DrawWireSphere(patrolPoints[i].position, 0.3f);
            
            HandlesLabel(patrolPoints[i].position, i.ToString());

            int nextIndex = (i + 1) % patrolPoints.Length;
            if (patrolPoints[nextIndex] != null)
            {
                Gizmos.color = Color.yellow;
                Gizmos.DrawLine(patrolPoints[i].position, patrolPoints[nextIndex].position);
            }
        }
    }

    private void HandlesLabel(Vector3 position, string label)
    {
    }
}
