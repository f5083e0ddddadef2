/*
 * Scatters copies of an NPC prefab at random NavMesh points inside a box around spawnCenter, keeps
 * them apart on the ground plane and tracks them for later removal. SpawnNPCs clears the previous
 * batch. It then repeatedly asks TryGetRandomNavMeshPosition for a candidate and
 * IsPositionFarEnough to test it against the spawnedNPCs list, and only then instantiates and
 * configures each NPC. That list is the shared state: spawning fills it, the spacing test reads it
 * and ClearNPCs empties it. Spawning runs once from Start when spawnOnStart is set and can be
 * called again later.
 */
using UnityEngine;
using UnityEngine.AI;
using System.Collections.Generic;

public class CityNPCManager : MonoBehaviour
{
    [Header("NPC Prefab")]
    public GameObject npcPrefab;
    
    [Header("Spawn Settings")]
    public int npcCount = 50;
    [Tooltip("Center of the city spawning area")]
    public Vector3 spawnCenter = Vector3.zero;
    [Tooltip("Size of the spawning area")]
    public Vector3 spawnAreaSize = new Vector3(2000f, 0f, 2000f);
    [Tooltip("Maximum distance used to find a valid NavMesh point")]
    public float navMeshSampleDistance = 20f;
    [Tooltip("Minimum distance between NPC spawn points")]
    public float minimumSpawnDistance = 8f;

    [Header("NPC Settings")]
    public float minSpeed = 2f;
    public float maxSpeed = 4f;

    [Header("Debug")]
    public bool drawSpawnArea = true;
    public bool spawnOnStart = true;

    /// <summary>
    /// Holds every NPC created by this component; entries destroyed elsewhere stay as null and are
    /// skipped by the spacing test and ClearNPCs but still counted by GetSpawnedNPCCount.
    /// </summary>
    private readonly List<GameObject> spawnedNPCs = new List<GameObject>();

    private void Start()
    {
        if (spawnOnStart)
        {
            SpawnNPCs();
        }
    }

    public void SpawnNPCs()
    {
        if (npcPrefab == null)
        {
            Debug.LogError("CITY NPC MANAGER: NPC PREFAB IS NOT ASSIGNED!");
            return;
        }

        // Returning here leaves any earlier batch in place, since clearing only happens after both
        // checks pass.
        if (npcCount <= 0)
        {
            Debug.LogWarning("CITY NPC MANAGER: NPC COUNT IS 0.");
            return;
        }

        ClearNPCs();

        int spawnedCount = 0;
        // Caps the work when space runs out: with 50 NPCs the loop stops after 1000 attempts, each
        // of which may sample the NavMesh up to 10 times.
        int maximumAttempts = npcCount * 20;

        Debug.Log("CITY NPC MANAGER: STARTING SPAWN | TARGET = " + npcCount);

        for (int attempt = 0; attempt < maximumAttempts; attempt++)
        {
            if (spawnedCount >= npcCount)
                break;

            Vector3 spawnPosition;

            if (!TryGetRandomNavMeshPosition(out spawnPosition))
                continue;

            if (!IsPositionFarEnough(spawnPosition))
                continue;

            GameObject npc = Instantiate(
                npcPrefab,
                spawnPosition,
                Quaternion.Euler(
                    0f,
                    Random.Range(0f, 360f),
                    0f
                ),
                transform
            );

            if (npc == null)
                continue;

            ConfigureNPC(npc);

            spawnedNPCs.Add(npc);
            spawnedCount++;

            if (spawnedCount % 10 == 0)
            {
                Debug.Log(
                    "CITY NPC MANAGER: SPAWNED "
                    + spawnedCount
                    + " / "
                    + npcCount
                );
            }
        }

        Debug.Log(
            "CITY NPC MANAGER: SPAWN FINISHED | CREATED = "
            + spawnedCount
            + " / "
            + npcCount
        );

        if (spawnedCount < npcCount)
        {
            Debug.LogWarning(
                "CITY NPC MANAGER: Could not spawn all NPCs. "
                + "Try increasing spawn area or reducing minimum spawn distance."
            );
        }
    }

    private void ConfigureNPC(GameObject npc)
    {
        NPCController controller = npc.GetComponent<NPCController>();

        if (controller != null)
        {
            // The controller and the agent each get their own Random.Range draw, so their speeds
            // are independent values between minSpeed and maxSpeed.
            controller.areaCenter = spawnCenter;
            controller.areaSize = spawnAreaSize;
            controller.moveSpeed = Random.Range(minSpeed, maxSpeed);
        }
        else
        {
            Debug.LogWarning("CITY NPC MANAGER: NPC PREFAB DOES NOT HAVE NPCController.");
        }

        UnityEngine.AI.NavMeshAgent agent = npc.GetComponent<UnityEngine.AI.NavMeshAgent>();

        if (agent != null)
        {
            agent.speed = Random.Range(minSpeed, maxSpeed);
            agent.stoppingDistance = Random.Range(0.4f, 0.8f);
        }
    }

    private bool TryGetRandomNavMeshPosition(out Vector3 result)
    {
        for (int attempt = 0; attempt < 10; attempt++)
        {
            // With the default 2000 by 2000 area centred at the origin, X and Z are drawn from
            // -1000 to 1000 and Y is fixed at spawnCenter.y.
            float randomX = Random.Range(
                spawnCenter.x - (spawnAreaSize.x / 2f),
                spawnCenter.x + (spawnAreaSize.x / 2f)
            );

            float randomZ = Random.Range(
                spawnCenter.z - (spawnAreaSize.z / 2f),
                spawnCenter.z + (spawnAreaSize.z / 2f)
            );

            Vector3 randomPosition = new Vector3(
                randomX,
                spawnCenter.y,
                randomZ
            );

            UnityEngine.AI.NavMeshHit hit;

            // SamplePosition snaps to the nearest NavMesh point within navMeshSampleDistance, so
            // the returned position can lie up to that distance outside the box.
            if (UnityEngine.AI.NavMesh.SamplePosition(
                    randomPosition,
                    out hit,
                    navMeshSampleDistance,
                    UnityEngine.AI.NavMesh.AllAreas
                ))
            {
                result = hit.position;
                return true;
            }
        }

        result = Vector3.zero;
        return false;
    }

    private bool IsPositionFarEnough(Vector3 position)
    {
        // Squared distances avoid a square root: the default 8 gives 64, so a candidate 5 units
        // along X and 5 along Z from an NPC (50) is rejected.
        float minimumDistanceSqr =
            minimumSpawnDistance * minimumSpawnDistance;

        for (int i = 0; i < spawnedNPCs.Count; i++)
        {
            if (spawnedNPCs[i] == null)
                continue;

            Vector3 otherPosition =
                spawnedNPCs[i].transform.position;

            Vector3 offset =
                position - otherPosition;

            // Height is dropped so NPCs at different heights still count as too close.
            offset.y = 0f;

            if (offset.sqrMagnitude < minimumDistanceSqr)
            {
                return false;
            }
        }

        return true;
    }

    public void ClearNPCs()
    {
        for (int i = spawnedNPCs.Count - 1; i >= 0; i--)
        {
            if (spawnedNPCs[i] != null)
            {
                // Destroy takes effect at the end of the frame, but the list is cleared right
                // away, so a following spawn pass checks spacing against nothing.
                Destroy(spawnedNPCs[i]);
            }
        }

        spawnedNPCs.Clear();

        Debug.Log(
            "CITY NPC MANAGER: ALL SPAWNED NPCs CLEARED."
        );
    }

    public int GetSpawnedNPCCount()
    {
        return spawnedNPCs.Count;
    }

    private void OnDrawGizmosSelected()
    {
        if (!drawSpawnArea)
            return;

        Gizmos.color = Color.yellow;

        // Drawn only while the object is selected, as a box 1 unit tall whatever spawnAreaSize.y
        // holds.
        Gizmos.DrawWireCube(
            spawnCenter,
            new Vector3(
                spawnAreaSize.x,
                1f,
                spawnAreaSize.z
            )
        );
    }
}
