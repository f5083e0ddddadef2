using UnityEngine;
using UnityEngine.AI;
using System.Collections.Generic;
using TMPro;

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

        if (npcCount <= 0)
        {
            Debug.LogWarning("CITY NPC MANAGER: NPC COUNT IS 0.");
            return;
        }

        ClearNPCs();

        int spawnedCount = 0;
        // The loop is capped at twenty tries per wanted NPC (1000 for 50), and each try samples
        // the NavMesh up to ten times. Crowded or unwalkable areas therefore end with fewer NPCs
        // rather than looping forever.
        int maximumAttempts = npcCount * 20;

        Debug.Log("CITY NPC MANAGER: STARTING SPAWN | TARGET = " + npcCount);

        for (int attempt = 0; attempt < maximumAttempts; attempt++)
        {
            if (spawnedCount >= npcCount)
                break;

            Vector3 spawnPosition;

            // Failed samples and points too close to others just use up a try. They are not
            // counted as spawns.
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
            // The agent's speed is drawn separately from the controller's moveSpeed, so the two
            // values can differ for the same NPC.
            agent.speed = Random.Range(minSpeed, maxSpeed);
            agent.stoppingDistance = Random.Range(0.4f, 0.8f);
        }
    }

    private bool TryGetRandomNavMeshPosition(out Vector3 result)
    {
        for (int attempt = 0; attempt < 10; attempt++)
        {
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
        // Squared distances avoid a square root. A minimum of 8 compares against 64.
        float minimumDistanceSqr =
            minimumSpawnDistance * minimumSpawnDistance;

        for (int i = 0; i < spawnedNPCs.Count; i++)
        {
            // Destroyed NPCs compare equal to null through Unity's object equality, so they are
            // skipped.
            if (spawnedNPCs[i] == null)
                continue;

            Vector3 otherPosition =
                spawnedNPCs[i].transform.position;

            Vector3 offset =
                position - otherPosition;

            // Spacing is measured on the ground plane only, so NPCs on different heights still
            // keep apart.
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
        // Destroy takes effect at the end of the frame, but the list is cleared at once. A respawn
        // in the same call therefore ignores the NPCs being removed.
        for (int i = spawnedNPCs.Count - 1; i >= 0; i--)
        {
            if (spawnedNPCs[i] != null)
            {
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

public class CityTeleportUI : MonoBehaviour
{
    [Header("Player")]
    public Transform player;

    [Header("World Position")]
    public TMP_InputField worldXInput;
    public TMP_InputField worldZInput;

    [Header("Zone Plot")]
    public TMP_InputField zoneInput;
    public TMP_InputField plotInput;

    [Header("Teleport")]
    public TeleportManager teleportManager;

    [Header("Message")]
    public TMP_Text messageText;

    public void TeleportByWorldPosition()
    {
        Debug.Log("World Teleport Clicked");

        float worldX;
        float worldZ;

        if (!float.TryParse(worldXInput.text, out worldX))
        {
            ShowMessage("X error");
            return;
        }

        if (!float.TryParse(worldZInput.text, out worldZ))
        {
            ShowMessage("Z error");
            return;
        }

        // The player's current height is kept, so only X and Z move.
        Vector3 destination = new Vector3(
            worldX,
            player.position.y,
            worldZ
        );

        teleportManager.TeleportToPosition(destination);

        ShowMessage(
            "Moved to X:" + worldX +
            " Z:" + worldZ
        );
    }

    public void MovePoint()
    {
        Debug.Log("Move Point Clicked");

        int zoneNumber;
        int plotNumber;

        // Priority order: zone plus plot, then the zone's own position, then raw X and Z. A plot
        // number that is missing or not found falls through to the zone position.
        if (zoneInput != null &&
            int.TryParse(zoneInput.text, out zoneNumber))
        {
            CityZoneLoader cityZoneLoader =
                FindObjectOfType<CityZoneLoader>();

            if (cityZoneLoader == null)
            {
                ShowMessage("CityZoneLoader not found");
                return;
            }

            if (plotInput != null &&
                int.TryParse(plotInput.text, out plotNumber))
            {
                Transform plot =
                    cityZoneLoader.GetPlotByZone(
                        zoneNumber,
                        plotNumber
                    );

                if (plot != null)
                {
                    Vector3 dest =
                        plot.position;

                    // Only horizontal position is taken from the target; the player's current
                    // height is kept.
                    dest.y = player.position.y;

                    teleportManager.TeleportToPosition(dest);

                    ShowMessage("Moved To Plot");

                    return;
                }
            }

            Vector3 zoneDest =
                cityZoneLoader.GetZonePosition(
                    zoneNumber
                );

            zoneDest.y = player.position.y;

            teleportManager.TeleportToPosition(zoneDest);

            ShowMessage("Moved To Zone");

            return;
        }

        // BACKUP MOVE
        float x;
        float z;

        if (float.TryParse(worldXInput.text, out x) &&
            float.TryParse(worldZInput.text, out z))
        {
            Vector3 dest = new Vector3(
                x,
                player.position.y,
                z
            );

            teleportManager.TeleportToPosition(dest);

            ShowMessage("Moved By X Z");

            return;
        }

        ShowMessage("No destination");
    }

    private void ShowMessage(string msg)
    {
        Debug.Log(msg);

        if (messageText != null)
            messageText.text = msg;
    }
}

public class CityTopBar : MonoBehaviour
{
    [Header("References")]
    public DayNightCycle dayNight;
    public Transform player;
    public CityZoneLoader zoneLoader;

    [Header("UI")]
    public TextMeshProUGUI cityTimeText;
    public TextMeshProUGUI dayNightText;
    public TextMeshProUGUI zoneText;
    public TextMeshProUGUI positionText;

    void Update()
    {
        if (dayNight != null)
        {
            cityTimeText.text =
                dayNight.GetTimeString();

            dayNightText.text =
                dayNight.GetDayNightString();
        }

        if (player != null)
        {
            positionText.text =
                "X: " +
                player.position.x.ToString("F1") +
                "   Z: " +
                player.position.z.ToString("F1");
        }

        if (zoneLoader != null)
        {
            zoneText.text =
                "ZONE: " +
                zoneLoader.GetCurrentZone();
        }
    }
}

public class CityVehicle : MonoBehaviour
{
    [Header("Player")]
    public Transform player;

    [Header("Vehicle")]
    public Transform vehicleRoot;
    public Transform seatPoint;
    public Transform seatPoint2;


    
    [Header("Vehicle Camera Settings")]
    public float cameraDistance = 7f;
    public float cameraHeight = 4.5f;
    public float cameraLookHeight = 1.5f;

    [Header("Camera")]
    public Camera mainCamera;
    public Transform cameraPoint;
    public Transform cameraPoint2;

bool secondCamera;
    public float cameraSideOffset = 0f;
    public GameObject vehiclePanel;


    [Header("Exit")]
    public Transform exitPoint;

    [Header("Movement")]
    public float minSpeed = 5f;
    public float maxSpeed = 30f;
    public float currentSpeed = 10f;
    public float speedStep = 5f;
    public float turnSpeed = 90f;

    [Header("Boarding")]
    public float boardingDistance = 10f;

    [Header("Speed UI")]
    public TMP_Text speedText;

    [Header("Player Controller")]
    public MonoBehaviour playerController;
    public PlayerWASDController playerWASDController;

    
    
    
    
    [Header("Mobile Joystick")]
    public Joystick moveJoystick;
    public Joystick lookJoystick;

    private PlayerController mobilePlayerController;
    private bool originalUseJoystick;

    bool isDriving;
        bool avatarView;

    Transform originalCameraParent;
    Vector3 originalCameraLocalPosition;
    Quaternion originalCameraLocalRotation;

    void Start()
    {
        // Keeps an inspector value outside the min and max range from being used before the first
        // speed change.
        currentSpeed = Mathf.Clamp(currentSpeed, minSpeed, maxSpeed);

        UpdateSpeedUI();

        if (mainCamera != null)
        {
            originalCameraParent = mainCamera.transform.parent;
            originalCameraLocalPosition = mainCamera.transform.localPosition;
            originalCameraLocalRotation = mainCamera.transform.localRotation;
        }

        // Null when the assigned controller is some other MonoBehaviour; the joystick handling
        // below is then skipped.
        mobilePlayerController = playerController as PlayerController;

        if (mobilePlayerController != null)
        {
            if (moveJoystick == null)
                moveJoystick = mobilePlayerController.moveJoystick;

            if (lookJoystick == null)
                lookJoystick = mobilePlayerController.lookJoystick;

            // Remembered so ExitVehicle can put the joystick flag back after driving turns it off.
            originalUseJoystick = mobilePlayerController.useJoystick;
        }

        isDriving = false;
        avatarView = false;

        if (vehiclePanel != null)
            vehiclePanel.SetActive(true);
Debug.Log("CityVehicle Ready: " + gameObject.name);
    }

    void Update()
    {
        if (player == null)
            return;

        if (vehicleRoot == null)
            return;

        if (!isDriving)
        {
            CheckBoarding();
            return;
        }


        if (isDriving)
        {

            // V = TOGGLE CAMERA
            if (Input.GetKeyDown(KeyCode.V))
            {
                ToggleCameraView();
            }

            HandleVehicleMouseRotation();
            HandleVehicleMovement();
            HandleVehicleCamera();
            HandleSpeedKeys();
            UpdateSpeedUI();

            if (Input.GetKeyDown(KeyCode.Q))
            {
                ExitVehicle();
            }

            return;
        }




CheckBoarding();
    }

    void CheckBoarding()
    {
        Vector3 playerPosition = player.position;
        Vector3 vehiclePosition = vehicleRoot.position;

        // Boarding range is measured horizontally, so a seat or ground height difference doesn't
        // block entry.
        playerPosition.y = 0f;
        vehiclePosition.y = 0f;

        float distance =
            Vector3.Distance(
                playerPosition,
                vehiclePosition
            );

        if (distance <= boardingDistance)
        {
            if (Input.GetKeyDown(KeyCode.E))
            {
                EnterVehicle();
            }
        }
    }

    public void EnterVehicle()
    {
        if (isDriving)
            return;

        if (player == null)
        {
            Debug.LogError("CityVehicle: Player not assigned.");
            return;
        }

        if (vehicleRoot == null)
        {
            Debug.LogError("CityVehicle: Vehicle Root not assigned.");
            return;
        }


        // Set before the player is moved and parented, and the early return above makes a second
        // EnterVehicle call do nothing while driving.
        isDriving = true;
        avatarView = false;

        if (mobilePlayerController != null)
            mobilePlayerController.useJoystick = false;

        if (playerController != null)
            playerController.enabled = false;

        if (playerWASDController != null)
            playerWASDController.SetMounted(true);

        // Seat player on vehicle
        if (seatPoint != null)
        {
            player.position = seatPoint.position;
        }
        else
        {
            player.position =
                vehicleRoot.position +
                Vector3.up * 1.5f;
        }

        // Attach player to vehicle
        player.SetParent(
            vehicleRoot,
            true
        );

        // Face player forward, along the vehicle's driving direction (its -right axis)
        player.rotation=
            Quaternion.LookRotation(
                -vehicleRoot.right,
                vehicleRoot.up
            );

        // Detach camera so it does not inherit rotation
        if (mainCamera != null)
        {
            // While driving, the camera has no parent. HandleVehicleCamera copies the mount's pose
            // onto it every frame instead.
            mainCamera.transform.SetParent(null);
        }

        if (vehiclePanel != null)
            vehiclePanel.SetActive(true);

        Debug.Log(
            "ENTER VEHICLE - Vehicle Camera"
        );
    }

    void HandleVehicleMovement()
    {
        if (!isDriving || vehicleRoot == null)
            return;

        float forwardInput = 0f;
        float strafeInput = 0f;

        if (Input.GetKey(KeyCode.W))
            forwardInput = -1f;

        if (Input.GetKey(KeyCode.S))
            forwardInput = 1f;

        if (Input.GetKey(KeyCode.A))
            strafeInput = -1f;

        if (Input.GetKey(KeyCode.D))
            strafeInput = 1f;

        if (moveJoystick != null)
        {
            forwardInput -= moveJoystick.Vertical;
            strafeInput += moveJoystick.Horizontal;
        }

        // Forward and back input moves along the vehicle's right axis, and side input along its
        // forward axis.
        Vector3 movementDirection =
            vehicleRoot.right * forwardInput +
            vehicleRoot.forward * strafeInput;

        // Only combined input longer than 1 is normalized. Two keys pressed together don't move
        // faster, while partial joystick input keeps its smaller speed.
        if (movementDirection.sqrMagnitude > 1f)
            movementDirection.Normalize();

        vehicleRoot.position +=
            movementDirection *
            currentSpeed *
            Time.deltaTime;
    }

    void HandleVehicleMouseRotation()
    {
        if (!isDriving || vehicleRoot == null)
            return;

        float mouseX = 0f;

        if (Input.GetMouseButton(1))
        {
            mouseX = Input.GetAxis("Mouse X");
        }

        if (lookJoystick != null)
        {
            mouseX += lookJoystick.Horizontal;
        }

        // Yaw is applied around the world up axis, so a tilted vehicle still turns flat.
        vehicleRoot.Rotate(
            0f,
            mouseX * turnSpeed * Time.deltaTime,
            0f,
            Space.World
        );
    }

    void HandleSpeedKeys()
    {
        if (!isDriving)
            return;

        if (
            Input.GetKeyDown(KeyCode.Equals) ||
            Input.GetKeyDown(KeyCode.KeypadPlus)
        )
        {
            IncreaseSpeed();
        }

        if (
            Input.GetKeyDown(KeyCode.Minus) ||
            Input.GetKeyDown(KeyCode.KeypadMinus)
        )
        {
            DecreaseSpeed();
        }
    }

    public void IncreaseSpeed()
    {
        // Clamped after each step. With step 5 and max 30, a speed of 28 goes to 30, not 33.
        currentSpeed += speedStep;
        currentSpeed =
            Mathf.Clamp(
                currentSpeed,
                minSpeed,
                maxSpeed
            );

        UpdateSpeedUI();

        Debug.Log(
            "Speed Increased: " +
            currentSpeed
        );
    }

    public void DecreaseSpeed()
    {
        currentSpeed -= speedStep;
        currentSpeed =
            Mathf.Clamp(
                currentSpeed,
                minSpeed,
                maxSpeed
            );

        UpdateSpeedUI();

        Debug.Log(
            "Speed Decreased: " +
            currentSpeed
        );
    }

void HandleVehicleCamera()
{
    if (!isDriving)
        return;

    if (mainCamera == null)
        return;

    Transform cameraMount =
        secondCamera ? cameraPoint2 : cameraPoint;

    if (cameraMount == null)
        return;

    mainCamera.transform.position =
        cameraMount.position;

    mainCamera.transform.rotation =
        cameraMount.rotation;
}

    void ToggleCameraView()
    {
        if (!isDriving)
            return;

        if (mainCamera == null)
            return;

        secondCamera =
            !secondCamera;

        Transform cameraMount =
            secondCamera ? cameraPoint2 : cameraPoint;

        if (cameraMount == null)
        {
            Debug.LogError(
                secondCamera
                ? "CameraPoint2 is NOT assigned!"
                : "CameraPoint is NOT assigned!"
            );

            // The toggle is reverted when the chosen mount is missing, so the camera stays on a
            // mount that exists.
            secondCamera =
                !secondCamera;

            return;
        }

        mainCamera.transform.SetParent(
            null
        );

        mainCamera.transform.position =
            cameraMount.position;

        mainCamera.transform.rotation =
            cameraMount.rotation;

        Debug.Log(
            secondCamera
            ? "CAMERA 2"
            : "CAMERA 1"
        );
        mainCamera.transform.SetParent(
            null
        );

        if (cameraPoint != null)
        {
            mainCamera.transform.position =
                cameraPoint.position;

            mainCamera.transform.rotation =
                cameraPoint.rotation;
        }

        Debug.Log(
            "V -> CAMERA POINT 1"
        );
    }

    public void ExitVehicle()
    {
        if (!isDriving)
            return;

        isDriving = false;
        avatarView = false;

        if (player != null)
        {
            // The player is unparented first, so the exit position below is set in world space.
            player.SetParent(null);

            Vector3 safeExitPosition;

            if (exitPoint != null)
            {
                safeExitPosition =
                    exitPoint.position;
            }
            else
            {
                // Without an exit point, the player is placed three units along the vehicle's
                // right axis at the vehicle's height.
                safeExitPosition =
                    vehicleRoot.position +
                    vehicleRoot.right * 3f;

                safeExitPosition.y =
                    vehicleRoot.position.y;
            }

            player.position =
                safeExitPosition;
        }

        if (playerController != null)
            playerController.enabled = true;

        if (playerWASDController != null)
            playerWASDController.SetMounted(false);

        if (mobilePlayerController != null)
            mobilePlayerController.useJoystick = originalUseJoystick;

        RestoreCamera();

        if (vehiclePanel != null)
            vehiclePanel.SetActive(true);

        Debug.Log(
            "EXIT VEHICLE - Avatar Camera Restored"
        );
    }

    void RestoreCamera()
    {
        if (mainCamera == null)
            return;

        // If the camera had no parent at Start, nothing is restored, and it stays at the last
        // mount pose.
        if (originalCameraParent != null)
        {
            mainCamera.transform.SetParent(
                originalCameraParent
            );

            mainCamera.transform.localPosition =
                originalCameraLocalPosition;

            mainCamera.transform.localRotation =
                originalCameraLocalRotation;
        }
    }

    void UpdateSpeedUI()
    {
        if (speedText == null)
            return;

        speedText.text =
            "Speed: " +
            Mathf.RoundToInt(currentSpeed);
    }
}

public class CityZoneLoader : MonoBehaviour
{
    [Header("Player / Avatar")]
    public Transform player;

    [Header("City Generator")]
    public CityBlockGenerator cityGenerator;

    [Header("Zone Settings")]
    public int zoneSizeX = 2;
    public int zoneSizeZ = 5;

    [Header("Loading Distance")]
    public int loadDistance = 1;

    
    /// <summary>
    /// The -999 start values cannot match a real zone near the origin, so the first comparison
    /// always counts as a change.
    /// </summary>
    private int currentZoneX = -999;
    private int currentZoneZ = -999;

    private bool cityReady = false;

    void Start()
    {
        Debug.Log("CityZoneLoader START");

        StartCoroutine(
            WaitForCity()
        );
    }

    System.Collections.IEnumerator WaitForCity()
    {
        // Zones can only be computed once the generator exists and has produced blocks. Until then
        // Update does nothing, because cityReady stays false.
        while (
            cityGenerator == null ||
            cityGenerator.transform.childCount == 0
        )
        {
            yield return null;
        }

        cityReady = true;

        Debug.Log(
            "CityZoneLoader: City Ready | Blocks = " +
            cityGenerator.transform.childCount
        );

        // Forced, so the first load runs even if the player's zone happens to equal the start
        // values.
        UpdateZones(true);
    }

    void Update()
    {
        if (!cityReady)
        {
            return;
        }

        if (player == null)
        {
            return;
        }

        UpdateZones(false);
    }

    void UpdateZones(bool force)
    {
        Vector3 offset =
            player.position -
            cityGenerator.startPosition;

        // The player's grid zone is the world offset divided by one zone's width (block step times
        // blocks per zone). With xStep 100 and zoneSizeX 2, an offset of 450 gives floor(450 /
        // 200) = 2. An offset of -50 gives -1, because FloorToInt rounds toward negative infinity.
        int newX =
            Mathf.FloorToInt(
                offset.x /
                (cityGenerator.xStep * zoneSizeX)
            );

        int newZ =
            Mathf.FloorToInt(
                offset.z /
                (cityGenerator.zStep * zoneSizeZ)
            );

        // Blocks are only re-scanned when the player crosses a zone boundary, unless a forced
        // refresh is asked for.
        if (
            !force &&
            newX == currentZoneX &&
            newZ == currentZoneZ
        )
        {
            return;
        }

        currentZoneX = newX;
        currentZoneZ = newZ;

        Debug.Log(
            "Current Zone: " +
            currentZoneX +
            ", " +
            currentZoneZ
        );

        LoadNearbyZones();
    }

    void LoadNearbyZones()
    {
        int loadedBlocks = 0;
        int unloadedBlocks = 0;

        for (
            int i = 0;
            i < cityGenerator.transform.childCount;
            i++
        )
        {
            Transform plotBlock =
                cityGenerator.transform.GetChild(
                    i
                );

            Vector3 offset =
                plotBlock.position -
                cityGenerator.startPosition;

            // Block positions are rounded to the nearest grid index so small placement offsets
            // inside a block don't shift it into a neighbouring column.
            int blockX =
                Mathf.RoundToInt(
                    offset.x /
                    cityGenerator.xStep
                );

            int blockZ =
                Mathf.RoundToInt(
                    offset.z /
                    cityGenerator.zStep
                );

            // Floor, not truncation, keeps negative indices consistent with the player's zone.
            // Block -1 with zoneSizeX 2 falls in zone -1, not zone 0.
            int plotBlockZoneX =
                Mathf.FloorToInt(
                    (float)blockX /
                    (float)zoneSizeX
                );

            int plotBlockZoneZ =
                Mathf.FloorToInt(
                    (float)blockZ /
                    (float)zoneSizeZ
                );

            int xDifference =
                Mathf.Abs(
                    plotBlockZoneX -
                    currentZoneX
                );

            int zDifference =
                Mathf.Abs(
                    plotBlockZoneZ -
                    currentZoneZ
                );

            // The load area is a square in zone units. With loadDistance 1, a 3 by 3 block of
            // zones around the player stays active, and diagonal neighbours count too.
            bool shouldLoad =
                xDifference <= loadDistance &&
                zDifference <= loadDistance;

            SetPlotBlockState(
                plotBlock,
                shouldLoad
            );

            if (shouldLoad)
            {
                loadedBlocks++;
            }
            else
            {
                unloadedBlocks++;
            }
        }

        Debug.Log(
            "Zones Updated | Loaded Blocks: " +
            loadedBlocks +
            " | Unloaded Blocks: " +
            unloadedBlocks
        );
    }

    void SetPlotBlockState(
        Transform plotBlock,
        bool shouldLoad
    )
    {
        // An unloaded block is switched off as a whole. Its children keep their states until the
        // block is loaded again.
        if (!shouldLoad)
        {
            plotBlock.gameObject.SetActive(false);
            return;
        }

        plotBlock.gameObject.SetActive(true);

        SetChildActive(
            plotBlock,
            "ways",
            true
        );

        SetChildActive(
            plotBlock,
            "backplat",
            true
        );

        // Plots are named z01 to z24, and missing names are skipped. A plot whose marker reports
        // an uploaded building is hidden, and every other plot is shown.
        for (
            int i = 1;
            i <= 24;
            i++
        )
        {
            string plotNumber =
                "z" +
                i.ToString(
                    "00"
                );

            Transform plot =
                plotBlock.Find(
                    plotNumber
                );

            if (plot == null)
            {
                continue;
            }

            UploadedBuildingMarker marker =
                plot.GetComponent<UploadedBuildingMarker>();

            if (
                marker != null &&
                marker.hasUploadedBuilding
            )
            {
                plot.gameObject.SetActive(false);
            }
            else
            {
                plot.gameObject.SetActive(true);
            }
        }
    }

    void SetChildActive(
        Transform parent,
        string childName,
        bool state
    )
    {
        Transform child =
            parent.Find(childName);

        if (child != null)
        {
            child.gameObject.SetActive(state);
        }
    }

    public string GetCurrentZone()
    {
        return currentZoneX + ", " + currentZoneZ;
    }


    /// <summary>
    /// Returns the first block in the given grid zone that has the named plot. The zone is computed
    /// the same way as in LoadNearbyZones, so it matches what GetCurrentZone shows.
    /// </summary>
    public Transform GetPlotPosition(int targetZoneX, int targetZoneZ, int plotNumber)
{
    for (int i = 0; i < cityGenerator.transform.childCount; i++)
    {
        Transform plotBlock =
            cityGenerator.transform.GetChild(i);

        Vector3 offset =
            plotBlock.position -
            cityGenerator.startPosition;

        int blockX =
            Mathf.RoundToInt(
                offset.x /
                cityGenerator.xStep
            );

        int blockZ =
            Mathf.RoundToInt(
                offset.z /
                cityGenerator.zStep
            );

        int thisZoneX =
            Mathf.FloorToInt(
                (float)blockX / zoneSizeX
            );

        int thisZoneZ =
            Mathf.FloorToInt(
                (float)blockZ / zoneSizeZ
            );

        if (
            thisZoneX == targetZoneX &&
            thisZoneZ == targetZoneZ
        )
        {
            string plotName =
                "z" +
                plotNumber.ToString("00");

            Transform plot =
                plotBlock.Find(plotName);

            if (plot != null)
            {
                return plot;
            }
        }
    }

    Debug.LogWarning(
        "Plot not found"
    );

    return null;
}

public Transform GetPlotByZone(
    int zoneNumber,
    int plotNumber
)
{
    int currentZoneNumber = 0;

    // Zone numbers here are 1-based positions among the generator's children, not the grid zones
    // from UpdateZones. Zone 1 is the first child block, zone 3 the third.
    for (
        int i = 0;
        i < cityGenerator.transform.childCount;
        i++
    )
    {
        Transform plotBlock =
            cityGenerator.transform.GetChild(i);

        currentZoneNumber++;

        // Only the block at that position is searched for the plot. If that block has no such
        // plot, no later child can match and the method returns null.
        if (currentZoneNumber == zoneNumber)
        {
            string plotName =
                "z" +
                plotNumber.ToString("00");

            Transform plot =
                plotBlock.Find(plotName);

            if (plot != null)
            {
                return plot;
            }
        }
    }

    Debug.LogWarning(
        "Plot not found"
    );

    return null;
}

public Vector3 GetZonePosition(
    int zoneNumber
)
{
    int currentZoneNumber = 0;

    for (
        int i = 0;
        i < cityGenerator.transform.childCount;
        i++
    )
    {
        Transform plotBlock =
            cityGenerator.transform.GetChild(i);

        currentZoneNumber++;

        if (currentZoneNumber == zoneNumber)
        {
            return plotBlock.position;
        }
    }

    Debug.LogWarning(
        "Zone not found"
    );

    // A missing zone number (0, negative, or past the child count) returns the player's own
    // position, so a teleport there leaves the player where they are.
    return player.position;
}

}
