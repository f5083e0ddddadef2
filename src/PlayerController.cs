/*
 * Moves a Rigidbody player from keyboard, mouse and optional joysticks. Update reads look and jump
 * input, and FixedUpdate applies movement and any queued jump, with jumpRequest carrying the jump
 * between them. Mouse look works only while the right button keeps the cursor locked; otherwise an
 * enabled look joystick is used. While GamePauseController reports the city paused, input is
 * dropped, the cursor is freed and horizontal velocity is zeroed.
 */
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    [Header("Movement")]
    public float moveSpeed = 5f;

    [Header("Look")]

    public float mouseSensitivity = 0.5f;

    public float lookSmooth = 20f;
    /// <summary>
    /// Pitch limit in degrees either side of level; the default of 10 allows only a slight tilt.
    /// </summary>
    public float maxLookAngle = 10f;
    public Transform cameraPivot;

    [Header("Jump")]
    public float jumpForce = 6f;
    public float groundDistance = 0.3f;

    private bool canJump = true;

    [Header("Mobile Joysticks & Buttons")]

    public Joystick moveJoystick;
    public Joystick lookJoystick;

    public bool useJoystick;

    /// <summary>
    /// Set by MobileJump and cleared at the end of each unpaused Update, so a press counts for one
    /// frame.
    /// </summary>
    public bool jumpButtonPressed;

    public Transform groundCheck;
    public LayerMask groundMask;


    private Rigidbody rb;

    private float yaw;
    private float pitch;

    private float targetYaw;
    private float targetPitch;

    private bool mouseLocked;
    private bool jumpRequest;

    private void Start()
    {
        rb = GetComponent<Rigidbody>();
        // This keeps physics from tipping or spinning the body, leaving rotation to HandleLook.
        rb.freezeRotation = true;

        // Look starts from the placed heading, so the first look input doesn't swing the body.
        yaw = transform.eulerAngles.y;
        targetYaw = yaw;

        UnlockMouse();
    }

    private void Update()
    {
        if (GamePauseController.Instance != null &&
            GamePauseController.Instance.IsCityPaused())
        {
            // Clearing both jump flags stops a press made just before the pause from firing on
            // resume.
            jumpRequest = false;
            jumpButtonPressed = false;

            if (mouseLocked)
            {
                UnlockMouse();
            }

            return;
        }

        HandleMouseLock();
        HandleLook();

        bool grounded = IsGrounded();

        if (grounded)
        {
            canJump = true;
        }

        if (Input.GetKeyDown(KeyCode.Space) || jumpButtonPressed)
        {
            if (grounded && canJump)
            {
                jumpRequest = true;
                canJump = false;
            }
        }

        jumpButtonPressed = false;
    }

    private void FixedUpdate()
    {
        if (GamePauseController.Instance != null &&
            GamePauseController.Instance.IsCityPaused())
        {
            if (rb != null)
            {
                // Only X and Z are zeroed, so a player in the air still falls while paused.
                Vector3 pausedVelocity = rb.velocity;
                pausedVelocity.x = 0;
                pausedVelocity.z = 0;
                rb.velocity = pausedVelocity;
            }

            return;
        }

        HandleMovement();
        HandleJump();
    }

    private bool IsGrounded()
    {
        if (groundCheck == null)
        {
            return false;
        }

        // The ray reaches groundDistance plus 0.15, which is 0.45 by default, and it ignores
        // triggers. Without a groundCheck the player is never grounded and cannot jump.
        return Physics.Raycast(
            groundCheck.position,
            Vector3.down,
            groundDistance + 0.15f,
            groundMask,
            QueryTriggerInteraction.Ignore
        );
    }

    private void HandleMovement()
    {
        float h = Input.GetAxis("Horizontal");
        float v = Input.GetAxis("Vertical");

        if (useJoystick && moveJoystick != null)
        {
            // Keyboard and joystick axes add together, so their sum can pass 1; the length clamp
            // below brings it back to full speed.
            h += moveJoystick.Horizontal;
            v += moveJoystick.Vertical;
        }

        Vector3 move =
            transform.forward * v +
            transform.right * h;

        if (move.magnitude > 1)
        {
            move.Normalize();
        }

        Vector3 velocity = move * moveSpeed;

        // Keeping the current vertical velocity lets gravity and jumps work while horizontal speed
        // is set directly.
        velocity.y = rb.velocity.y;

        rb.velocity = velocity;
    }

    private void HandleLook()
    {
        float mouseX = 0f;
        float mouseY = 0f;

        if (mouseLocked)
        {
            // With sensitivity 0.5 at 60 fps, an axis value of 1 adds about 0.83 degrees.
            mouseX = Input.GetAxis("Mouse X") * mouseSensitivity * 100f * Time.deltaTime;
            mouseY = Input.GetAxis("Mouse Y") * mouseSensitivity * 100f * Time.deltaTime;
        }
        else if (useJoystick && lookJoystick != null)
        {
            mouseX = lookJoystick.Horizontal * mouseSensitivity * 100f * Time.deltaTime;
            mouseY = lookJoystick.Vertical * mouseSensitivity * 100f * Time.deltaTime;
        }
        else
        {
            // With neither mouse lock nor a look joystick, rotation is left untouched this frame.
            return;
        }

        targetYaw += mouseX;
        targetPitch -= mouseY;
        targetPitch = Mathf.Clamp(targetPitch, -maxLookAngle, maxLookAngle);

        // lookSmooth 20 at 60 fps gives about 0.33, so a third of the remaining angle is covered
        // each frame.
        yaw = Mathf.Lerp(
            yaw,
            targetYaw,
            lookSmooth * Time.deltaTime
        );

        pitch = Mathf.Lerp(
            pitch,
            targetPitch,
            lookSmooth * Time.deltaTime
        );

        // Only the body yaws; pitch goes to cameraPivot, so tilting the view never tilts the
        // Rigidbody.
        transform.rotation =
            Quaternion.Euler(0f, yaw, 0f);

        if (cameraPivot != null)
        {
            cameraPivot.localRotation =
                Quaternion.Euler(pitch, 0f, 0f);
        }
    }

    private void HandleJump()
    {
        if (jumpRequest)
        {
            rb.AddForce(
                Vector3.up * jumpForce,
                ForceMode.Impulse
            );

            jumpRequest = false;
        }
    }

    private void HandleMouseLock()
    {
        // Holding the right mouse button turns on mouse look; pressing locks and hides the cursor,
        // and releasing frees it.
        if (Input.GetMouseButtonDown(1))
        {
            LockMouse();
        }

        if (Input.GetMouseButtonUp(1))
        {
            UnlockMouse();
        }
    }

    private void LockMouse()
    {
        mouseLocked = true;

        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    private void UnlockMouse()
    {
        mouseLocked = false;

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }
    public void MobileJump()
    {
        jumpButtonPressed = true;
    }
}
