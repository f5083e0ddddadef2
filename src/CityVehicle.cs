/*
 * Lets the player board a vehicle, drive it with keys, mouse or joysticks, and leave it again,
 * switching the camera between the avatar rig and mounts on the vehicle. While the player is on
 * foot, Update polls for boarding with E. Once EnterVehicle sets isDriving, each frame rotates,
 * moves, places the camera and reads speed keys until Q calls ExitVehicle. The isDriving flag
 * gates each driving handler, and Start must run before boarding because it records the camera's
 * original parent and pose, which RestoreCamera puts back on exit.
 */
using UnityEngine;
using TMPro;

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

/// <summary>
/// Selects cameraPoint2 over cameraPoint; flipped with V and read each frame by
/// HandleVehicleCamera.
/// </summary>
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

    /// <summary>
    /// Set only when playerController is a PlayerController, so the joystick handling below is
    /// skipped for any other controller type.
    /// </summary>
    private PlayerController mobilePlayerController;
    private bool originalUseJoystick;

    bool isDriving;
        bool avatarView;

    Transform originalCameraParent;
    Vector3 originalCameraLocalPosition;
    Quaternion originalCameraLocalRotation;

    void Start()
    {
        // An inspector value outside the range is pulled in, e.g. 40 with the defaults becomes 30.
        currentSpeed = Mathf.Clamp(currentSpeed, minSpeed, maxSpeed);

        UpdateSpeedUI();

        if (mainCamera != null)
        {
            originalCameraParent = mainCamera.transform.parent;
            originalCameraLocalPosition = mainCamera.transform.localPosition;
            originalCameraLocalRotation = mainCamera.transform.localRotation;
        }

        mobilePlayerController = playerController as PlayerController;

        if (mobilePlayerController != null)
        {
            // Joysticks assigned in the inspector take precedence; missing ones are borrowed from
            // the player controller.
            if (moveJoystick == null)
                moveJoystick = mobilePlayerController.moveJoystick;

            if (lookJoystick == null)
                lookJoystick = mobilePlayerController.lookJoystick;

            // Saved so ExitVehicle can restore the player's joystick setting after EnterVehicle
            // turns it off.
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

        // On foot only boarding is checked and the frame ends here, so the driving handlers never
        // run before EnterVehicle.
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

            // Rotation comes before movement so this frame's translation uses the new heading, and
            // the camera is placed last so it matches the vehicle's final pose.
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

        // Heights are zeroed so only ground distance counts: a player at (3, 5, 4) with the
        // vehicle at the origin is 5 away and can board with the default 10.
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


        isDriving = true;
        avatarView = false;

        // Boarding switches off the player's own movement: joystick use is turned off, the
        // controller component is disabled and the WASD controller is told it is mounted;
        // ExitVehicle reverses each step.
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

        // S is read after W and D after A, so when both keys of a pair are held the later one wins
        // rather than cancelling.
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
            // Stick values are added to the key values; the vertical axis is subtracted so pushing
            // the stick up matches W.
            forwardInput -= moveJoystick.Vertical;
            strafeInput += moveJoystick.Horizontal;
        }

        // The vehicle drives along its -right axis, so forwardInput -1 moves it forward, and
        // strafeInput moves it along its own forward axis.
        Vector3 movementDirection =
            vehicleRoot.right * forwardInput +
            vehicleRoot.forward * strafeInput;

        // Only lengths over 1 are normalized: W plus D gives (-1, 1), length about 1.41, and is
        // scaled to 1, while a half-tilted stick keeps its slower speed.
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

        // Mouse steering counts only while the right button is held; the look stick adds on top.
        if (Input.GetMouseButton(1))
        {
            mouseX = Input.GetAxis("Mouse X");
        }

        if (lookJoystick != null)
        {
            mouseX += lookJoystick.Horizontal;
        }

        // Turns about the world Y axis by mouseX times turnSpeed degrees per second, e.g. a stick
        // at 0.5 with 90 and a 0.02 second frame turns 0.9 degrees.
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
        // Clamping after the step keeps the range: at 30 with step 5 the speed stays 30, and
        // DecreaseSpeed likewise stops at 5.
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

    // The camera is unparented while driving, so it is copied onto the mount every frame to follow
    // the vehicle.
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

        // A missing mount is reported and the flag is flipped back, leaving the current view
        // selected.
        if (cameraMount == null)
        {
            Debug.LogError(
                secondCamera
                ? "CameraPoint2 is NOT assigned!"
                : "CameraPoint is NOT assigned!"
            );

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
            // Unparenting first makes the following position a world position instead of one
            // relative to the vehicle.
            player.SetParent(null);

            Vector3 safeExitPosition;

            if (exitPoint != null)
            {
                safeExitPosition =
                    exitPoint.position;
            }
            else
            {
                // The fallback is 3 units along the vehicle's +right axis, which is behind it
                // given that it drives along -right, at the root's height.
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

        // If the camera had no parent at Start, nothing is restored and it stays at the last
        // vehicle mount.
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

        // Rounded to a whole number, so 12.6 shows as Speed: 13.
        speedText.text =
            "Speed: " +
            Mathf.RoundToInt(currentSpeed);
    }
}
