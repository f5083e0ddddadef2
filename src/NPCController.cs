/*
 * Makes an NPC wander a rectangular area on the NavMesh. WanderRoutine repeatedly picks a
 * reachable random point through TryGetRandomPosition. It walks there until it arrives, the path
 * is unreachable or it stalls, then pauses briefly and makes a small random turn. This script
 * controls the rotation, not the agent. Update turns the NPC toward its velocity while it walks,
 * and the isWaiting flag stops Update from fighting the coroutine's own turn during the pause.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

public class NPCController : MonoBehaviour
{
    private NavMeshAgent agent;
    private bool isWaiting = false;

    [Header("Wander Area")]
    public Vector3 areaCenter = Vector3.zero;
    /// <summary>
    /// Full width and depth of the wander box around areaCenter; the Y size is not used when
    /// picking points.
    /// </summary>
    public Vector3 areaSize = new Vector3(2000f, 0, 2000f);

    [Header("Movement")]
    public float moveSpeed = 3.5f;
    public float rotationSpeed = 8f;
    public float stoppingDistance = 0.5f;

    [Header("Wait Settings")]
    public float waitTimeMin = 0.2f;
    public float waitTimeMax = 1f;

    [Header("NPC Rotation Settings")]
    [Tooltip("Rotation offset applied to the whole NPC.")]
    public Vector3 npcRotationOffset = Vector3.zero;

    [Tooltip("Rotation offset applied only to the visual model.")]
    public Vector3 modelRotationOffset = Vector3.zero;

    [Tooltip("If enabled, NPC automatically faces movement direction.")]
    public bool faceMovementDirection = true;

    [Tooltip("How quickly the NPC turns toward movement direction.")]
    public float rotationSmoothness = 8f;

    void Start()
    {
        agent = GetComponent<NavMeshAgent>();

        if (agent == null)
        {
            Debug.LogError(
                "NPCController: NavMeshAgent is missing on " +
                gameObject.name
            );

            // Disabling the component stops Update, and the wander coroutine never starts.
            enabled = false;
            return;
        }

        // Applied once to the starting rotation; Update also adds the offset to every facing
        // rotation.
        transform.rotation *= Quaternion.Euler(npcRotationOffset);

        agent.speed = moveSpeed;
        agent.stoppingDistance = stoppingDistance;

        // The agent does not rotate the transform, so facing comes only from Update and from the
        // turn in WanderRoutine.
        agent.updateRotation = false;
        StartCoroutine(WanderRoutine());
    }

    void Update()
    {
        if (agent == null)
        {
            return;
        }

        if (isWaiting)
        {
            return;
        }

        if (!faceMovementDirection)
        {
            return;
        }

        Vector3 velocity = agent.velocity;
        velocity.y = 0;

        // Below 0.1 units per second (0.01 squared), the movement direction is unreliable, so the
        // current facing is kept.
        if (velocity.sqrMagnitude < 0.01f)
        {
            return;
        }

        Quaternion targetRotation =
            Quaternion.LookRotation(velocity.normalized) *
            Quaternion.Euler(npcRotationOffset);

        // Easing depends on frame rate: at the default 8 and 60 fps, each frame closes about 13%
        // of the remaining angle.
        transform.rotation = Quaternion.Slerp(
            transform.rotation,
            targetRotation,
            rotationSmoothness * Time.deltaTime
        );
    }

    IEnumerator WanderRoutine()
    {
        while (true)
        {
            isWaiting = false;

            if (TryGetRandomPosition(out Vector3 targetPosition))
            {
                agent.isStopped = false;
                agent.SetDestination(targetPosition);

                // The timer advances only while the path is still being computed or the agent is
                // stalled, and it resets whenever the agent moves. A walking NPC can therefore
                // keep going past 15 seconds.
                float movementTimeout = 15f;
                float movementTimer = 0f;

                while (movementTimer < movementTimeout)
                {
                    if (agent.pathPending)
                    {
                        movementTimer += Time.deltaTime;
                        yield return null;
                        continue;
                    }

                    // The walk ends when there is no path, when the path is partial or invalid, or
                    // when the agent is within its stopping distance plus 0.2 (0.7 with the
                    // default 0.5).
                    bool reachedDestination =
                        !agent.hasPath ||
                        agent.pathStatus != NavMeshPathStatus.PathComplete ||
                        agent.remainingDistance <=
                        agent.stoppingDistance + 0.2f;

                    if (reachedDestination)
                    {
                        break;
                    }

                    // Less than 0.1 units per second counts as stalled; more than 2 seconds of
                    // stalled or pending time gives up on this target.
                    bool stuck = agent.velocity.sqrMagnitude < 0.01f;

                    if (stuck)
                    {
                        movementTimer += Time.deltaTime;

                        if (movementTimer > 2f)
                        {
                            break;
                        }
                    }
                    else
                    {
                        movementTimer = 0f;
                    }

                    yield return null;
                }
            }

            // وقفة + دوران فجائي
            isWaiting = true;

            // isWaiting is set before the agent stops, so Update no longer turns toward the dying
            // velocity.
            agent.isStopped = true;

            // وقفة قصيرة جدًا
            float waitTime = Random.Range(0.02f, 0.08f);
            yield return new WaitForSeconds(waitTime);

            // اتجاه عشوائي فجائي
            float randomAngle = Random.Range(-35f, 35f);

            // The turn is relative to the current facing, between -35 and +35 degrees around the
            // vertical axis.
            Quaternion targetRotation =
                transform.rotation *
                Quaternion.Euler(0f, randomAngle, 0f);

            // دوران سريع جدًا
            float rotationDuration = 0.25f;
            float rotationTimer = 0f;

            while (rotationTimer < rotationDuration)
            {
                // Each frame slerps from the rotation already updated in the previous frame, so
                // the turn closes quickly at first; the exact target is set after the loop.
                transform.rotation = Quaternion.Slerp(
                    transform.rotation,
                    targetRotation,
                    rotationTimer / rotationDuration
                );

                rotationTimer += Time.deltaTime;

                yield return null;
            }

            transform.rotation = targetRotation;

            agent.isStopped = false;

            isWaiting = false;

            yield return null;
        }
    }

    bool TryGetRandomPosition(out Vector3 result)
    {
        // Tries up to 10 random points; each must lie within 10 units of the NavMesh and have a
        // complete path from the agent.
        int maxAttempts = 10;

        for (int i = 0; i < maxAttempts; i++)
        {
            // With the default center at the origin and a size of 2000, X and Z are drawn from
            // -1000 to 1000. Y is fixed at areaCenter.y, so the 10-unit sample radius also limits
            // how far the ground may be above or below it.
            float randomX = Random.Range(
                areaCenter.x - areaSize.x / 2f,
                areaCenter.x + areaSize.x / 2f
            );

            float randomZ = Random.Range(
                areaCenter.z - areaSize.z / 2f,
                areaCenter.z + areaSize.z / 2f
            );

            Vector3 randomPoint = new Vector3(
                randomX,
                areaCenter.y,
                randomZ
            );

            if (NavMesh.SamplePosition(
                randomPoint,
                out NavMeshHit hit,
                10f,
                NavMesh.AllAreas))
            {
                NavMeshPath path = new NavMeshPath();

                bool pathExists = agent.CalculatePath(
                    hit.position,
                    path
                );

                bool pathComplete =
                    path.status == NavMeshPathStatus.PathComplete;

                if (pathExists && pathComplete)
                {
                    result = hit.position;
                    return true;
                }
            }
        }

        // On failure the NPC's own position is returned, and WanderRoutine skips walking and goes
        // straight to the pause and turn.
        result = transform.position;
        return false;
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.cyan;

        // Draws the wander box with a height of 1, since areaSize.y defaults to zero.
        Gizmos.DrawWireCube(
            areaCenter,
            new Vector3(
                areaSize.x,
                1f,
                areaSize.z
            )
        );
    }
}
