/*
 * Walks an NPC along a NavMesh to a target point while keeping the player close. Update runs a
 * three-state machine (Walk, Idle, Wave) only after StartEscort. Update computes a smoothed facing
 * into targetRotation, and LateUpdate writes it to the transform. LateUpdate runs after the
 * Animator's update for the frame, so the animator cannot overwrite that facing. While the escort
 * is active, the DialogueCharacterHead on the same object stays disabled; StopEscort turns it back
 * on.
 */
using UnityEngine;
using UnityEngine.AI;
using DialogueSystem.Components;

public class NpcEscort : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField] private float walkSpeed = 2f;
    [SerializeField] private float stopDistance = 1.5f;
    /// <summary>
    /// Radius around the NPC that the player must be inside for the NPC to keep walking; the same
    /// radius ends waving and wakes the Idle state.
    /// </summary>
    [SerializeField] private float followDistance = 3f;
    /// <summary>
    /// Seconds the NPC stands waiting for a lagging player before it switches to Wave.
    /// </summary>
    [SerializeField] private float waitTimeBeforeWave = 3f;
    /// <summary>
    /// Degrees per second passed to RotateTowards. At 60 fps, 10 gives about 0.17 degrees per
    /// frame, so a 90 degree turn takes about 9 seconds.
    /// </summary>
    [SerializeField] private float rotationSpeed = 10f;
    [SerializeField] private string idleAnimParam = "Idle";
    [SerializeField] private string walkAnimParam = "Walk";
    [SerializeField] private string waveAnimParam = "Wave";
    [SerializeField] private bool lockAnimatorRotation = true;
    [Header("Debug")]
    [SerializeField] private bool debugRotation = true;

    [Header("References")]
    [SerializeField] private Transform targetPoint;
    [SerializeField] private Transform player;

    [Header("Animations")]
    [SerializeField] private Animator animator;

    private NavMeshAgent navMeshAgent;
    private EscortState currentState;
    private float waitTimer;
    private bool isLogicActive = false; 
    /// <summary>
    /// Facing built up across frames by the state handlers and applied in LateUpdate; it is valid
    /// only while hasTargetRotation is true.
    /// </summary>
    private Quaternion targetRotation;
    /// <summary>
    /// False means "start from the current transform rotation". It is cleared on Idle, start and
    /// stop, so a new turn never continues from a stale target.
    /// </summary>
    private bool hasTargetRotation;

    private enum EscortState
    {
        Idle,
        Walk,
        Wave
    }

    private void Awake()
    {
        navMeshAgent = GetComponent<NavMeshAgent>();

        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }

        if (player == null)
        {
            GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
            if (playerObj != null)
            {
                player = playerObj.transform;
            }
        }

        if (navMeshAgent != null)
        {
            navMeshAgent.speed = walkSpeed;
            navMeshAgent.stoppingDistance = stopDistance;
            // The agent must not turn the body itself; facing is handled only through
            // targetRotation.
            navMeshAgent.updateRotation = false;
        }

        if (animator != null)
        {
            animator.applyRootMotion = false;
            animator.updateMode = AnimatorUpdateMode.Normal;
        }

        DialogueCharacterHead dialogueCharacterHead = GetComponent<DialogueCharacterHead>();
        if (dialogueCharacterHead != null)
        {
            // Dialogue head behaviour stays off for the whole escort and is turned back on only by
            // StopEscort.
            dialogueCharacterHead.enabled = false;
        }
    }

    private void Update()
    {
        // Nothing runs until StartEscort, and nothing runs without both a player and a target
        // point.
        if (!isLogicActive || player == null || targetPoint == null)
        {
            return;
        }

        UpdateState();
    }

    private void LateUpdate()
    {
        if (!isLogicActive || !hasTargetRotation) 
        {
            return;
        }

        if (lockAnimatorRotation)
        {
            transform.rotation = targetRotation;
        }
        else
        {
            transform.rotation = targetRotation;
        }
    }

    public void StartEscort()
    {
        isLogicActive = true;
        currentState = EscortState.Walk;
        waitTimer = 0f;
        // Seeds the target with the current facing; hasTargetRotation stays false so LateUpdate
        // does nothing until a handler actually turns.
        targetRotation = transform.rotation;
        hasTargetRotation = false;

        if (navMeshAgent != null)
        {
            navMeshAgent.enabled = true;
        }

        SetAnimation(walkAnimParam);
    }

    public void StopEscort()
    {
        isLogicActive = false;
        currentState = EscortState.Idle;
        hasTargetRotation = false;

        if (navMeshAgent != null)
        {
            navMeshAgent.enabled = false;
        }

        DialogueCharacterHead dialogueCharacterHead = GetComponent<DialogueCharacterHead>();
        if (dialogueCharacterHead != null)
        {
            dialogueCharacterHead.enabled = true;
        }
    }

    /// <summary>
    /// Distances are straight-line world distances, including height, not path lengths along the
    /// NavMesh.
    /// </summary>
    private void UpdateState()
    {
        float distanceToPlayer = Vector3.Distance(transform.position, player.position);
        float distanceToTarget = Vector3.Distance(transform.position, targetPoint.position);

        // A waving NPC resumes walking as soon as the player comes back inside followDistance;
        // this check runs before the switch, so Walk is handled in the same frame.
        if (currentState == EscortState.Wave && distanceToPlayer <= followDistance)
        {
            currentState = EscortState.Walk;
            waitTimer = 0f;
        }

        switch (currentState)
        {
            case EscortState.Idle:
                UpdateIdleState(distanceToPlayer);
                break;
            case EscortState.Walk:
                UpdateWalkState(distanceToPlayer, distanceToTarget);
                break;
            case EscortState.Wave:
                UpdateWaveState(distanceToPlayer);
                break;
        }
    }

    private void UpdateIdleState(float distanceToPlayer)
    {
        SetAnimation(idleAnimParam);
        hasTargetRotation = false;

        if (distanceToPlayer <= followDistance)
        {
            currentState = EscortState.Walk;
            waitTimer = 0f;
        }
    }

    /// <summary>
    /// Requires the NavMeshAgent to be present, because its members are used without a null check.
    /// </summary>
    private void UpdateWalkState(float distanceToPlayer, float distanceToTarget)
    {
        // Arrival is judged by straight-line distance to targetPoint, using the same stopDistance
        // given to the agent as its stopping distance.
        if (distanceToTarget <= stopDistance)
        {
            currentState = EscortState.Idle;
            navMeshAgent.ResetPath();
            SetAnimation(idleAnimParam);
            hasTargetRotation = false;
            return;
        }

        // The player is too far behind: the NPC drops its path, stands turning toward the player,
        // and counts time. For example, with the default 3 seconds, the switch to Wave happens on
        // the first frame where waitTimer reaches 3.
        if (distanceToPlayer > followDistance)
        {
            navMeshAgent.ResetPath();

            Vector3 directionToPlayer = player.position - transform.position;
            directionToPlayer.y = 0f;

            // Skips turning when the player is almost directly above or below, where the flattened
            // direction is near zero and LookRotation has no usable direction.
            if (directionToPlayer.sqrMagnitude > 0.001f)
            {
                Quaternion targetLookRotation = Quaternion.LookRotation(directionToPlayer);
                Quaternion currentTargetRot = hasTargetRotation ? targetRotation : transform.rotation;
                targetRotation = Quaternion.RotateTowards(currentTargetRot, targetLookRotation, rotationSpeed * Time.deltaTime);
                hasTargetRotation = true;
            }

            SetAnimation(idleAnimParam);

            waitTimer += Time.deltaTime;
            if (waitTimer >= waitTimeBeforeWave)
            {
                currentState = EscortState.Wave;
                waitTimer = 0f;
            }
        }
        else
        {
            // Sets a destination only when the agent has none or has used it up, instead of asking
            // for a new path every frame.
            if (!navMeshAgent.hasPath || navMeshAgent.remainingDistance == 0f)
            {
                navMeshAgent.SetDestination(targetPoint.position);
            }

            // The NPC faces its actual movement direction only when the agent is really moving.
            // Below this speed the last facing is kept.
            if (navMeshAgent.velocity.sqrMagnitude > 0.01f)
            {
                Vector3 moveDirection = navMeshAgent.velocity;
                moveDirection.y = 0f;
                Quaternion targetLookRotation = Quaternion.LookRotation(moveDirection);
                Quaternion currentTargetRot = hasTargetRotation ? targetRotation : transform.rotation;
                targetRotation = Quaternion.RotateTowards(currentTargetRot, targetLookRotation, rotationSpeed * Time.deltaTime);
                hasTargetRotation = true;
            }

            SetAnimation(walkAnimParam);
            // Walking with the player in range resets the wait, so only unbroken time spent
            // waiting leads to Wave.
            waitTimer = 0f;
        }
    }

    /// <summary>
    /// The NPC keeps turning toward the player while waving. Leaving Wave is handled in
    /// UpdateState, not here.
    /// </summary>
    private void UpdateWaveState(float distanceToPlayer)
    {
        Vector3 directionToPlayer = player.position - transform.position;
        directionToPlayer.y = 0f;

        if (directionToPlayer.sqrMagnitude > 0.001f)
        {
            Quaternion targetLookRotation = Quaternion.LookRotation(directionToPlayer);
            Quaternion currentTargetRot = hasTargetRotation ? targetRotation : transform.rotation;
            targetRotation = Quaternion.RotateTowards(currentTargetRot, targetLookRotation, rotationSpeed * Time.deltaTime);
            hasTargetRotation = true;
        }

        SetAnimation(waveAnimParam);
    }

    /// <summary>
    /// Turns all three state bools off and then turns on only the requested one, so the Animator
    /// never sees two states at once. It is called every frame, so the bools are reasserted
    /// continuously.
    /// </summary>
    private void SetAnimation(string animName)
    {
        if (animator == null)
        {
            return;
        }

        animator.SetBool(idleAnimParam, false);
        animator.SetBool(walkAnimParam, false);
        animator.SetBool(waveAnimParam, false);
        animator.SetBool(animName, true);
    }

    /// <summary>
    /// Editor view: yellow shows the follow radius, green shows the stop radius around the NPC and
    /// around the target, red links to the target, and blue links to the player.
    /// </summary>
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, followDistance);

        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(transform.position, stopDistance);

        if (targetPoint != null)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawLine(transform.position, targetPoint.position);
            Gizmos.DrawWireSphere(targetPoint.position, stopDistance);
        }

        if (player != null)
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawLine(transform.position, player.position);
        }

        if (debugRotation)
        {
            Gizmos.color = Color.magenta;
            Gizmos.DrawRay(transform.position, transform.forward * 2f);
            Gizmos.color = Color.cyan;
            Gizmos.DrawRay(transform.position, transform.right * 2f);
        }
    }
}
