/*
 * Puts a rigidbody into swimming while its height lies between waterBottomHeight and
 * waterSurfaceHeight, turning gravity off and steering its velocity toward the input. Update
 * checks the state and turns the input into targetVelocity. FixedUpdate eases the velocity toward
 * that target and then clamps the position to the water band. Leaving the band turns gravity back
 * on.
 */
using UnityEngine;

public class SwimmingController : MonoBehaviour
{
    [Header("Water Settings")]
    public float waterSurfaceHeight = 0f;
    public float waterBottomHeight = -20f;

    [Header("Swimming Speed")]
    public float swimSpeed = 4f;
    public float verticalSpeed = 3f;

    [Header("Smooth Movement")]
    public float movementSmoothness = 5f;

    [Header("Controls")]
    public KeyCode swimUpKey = KeyCode.Space;
    public KeyCode swimDownKey = KeyCode.LeftControl;

    [Header("State")]
    public bool isSwimming = false;

    /// <summary>
    /// Taken from the same object in Awake.
    /// </summary>
    private Rigidbody rb;

    /// <summary>
    /// Written in Update and read in FixedUpdate; it keeps its last value between them.
    /// </summary>
    private Vector3 targetVelocity;

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
    }

    void Update()
    {
        CheckWaterState();

        if (isSwimming)
        {
            HandleSwimmingInput();
        }
    }

    void FixedUpdate()
    {
        if (isSwimming)
        {
            MoveInWater();
        }
    }

    void CheckWaterState()
    {
        float playerHeight =
            transform.position.y;

        // Both bounds are strict, so a height exactly at the surface or the bottom counts as out
        // of the water.
        bool insideWater =
            playerHeight <
                waterSurfaceHeight &&
            playerHeight >
                waterBottomHeight;

        if (insideWater)
        {
            if (!isSwimming)
            {
                StartSwimming();
            }
        }
        else
        {
            if (isSwimming)
            {
                StopSwimming();
            }
        }
    }

    void StartSwimming()
    {
        isSwimming = true;

        Debug.Log(
            "🌊 SWIMMING STARTED"
        );

        if (rb != null)
        {
            // Gravity is off while swimming, so vertical motion comes only from targetVelocity.
            rb.useGravity = false;
        }
    }

    void StopSwimming()
    {
        isSwimming = false;

        Debug.Log(
            "🏝️ SWIMMING STOPPED"
        );

        if (rb != null)
        {
            rb.useGravity = true;
        }
    }

    void HandleSwimmingInput()
    {
        float horizontal =
            Input.GetAxis("Horizontal");

        float vertical =
            Input.GetAxis("Vertical");

        Vector3 moveDirection =
            transform.forward * vertical +
            transform.right * horizontal;

        // Normalising keeps diagonal input from being faster, since both axes at 1 give length √2
        // scaled back to 1. It also lifts small smoothed axis values, such as 0.1, to full speed.
        moveDirection.Normalize();

        targetVelocity =
            moveDirection * swimSpeed;

        // Up
        if (Input.GetKey(swimUpKey))
        {
            // Overwrites whatever y came from the forward vector; if both keys are held, up wins.
            targetVelocity.y =
                verticalSpeed;
        }

        // Down
        else if (
            Input.GetKey(swimDownKey)
        )
        {
            targetVelocity.y =
                -verticalSpeed;
        }

        else
        {
            targetVelocity.y = 0f;
        }
    }

    void MoveInWater()
    {
        Vector3 currentVelocity =
            rb.velocity;

        // t = 5 × fixedDeltaTime; at 0.02 that is 0.1, so each step closes 10% of the gap, for
        // example 0 to 0.4 when the target is 4. Mathf.Lerp clamps t at 1.
        currentVelocity.x =
            Mathf.Lerp(
                currentVelocity.x,
                targetVelocity.x,
                movementSmoothness
                * Time.fixedDeltaTime
            );

        currentVelocity.z =
            Mathf.Lerp(
                currentVelocity.z,
                targetVelocity.z,
                movementSmoothness
                * Time.fixedDeltaTime
            );

        currentVelocity.y =
            Mathf.Lerp(
                currentVelocity.y,
                targetVelocity.y,
                movementSmoothness
                * Time.fixedDeltaTime
            );

        rb.velocity =
            currentVelocity;

        ClampWaterHeight();
    }

    void ClampWaterHeight()
    {
        Vector3 pos =
            transform.position;

        // Bottom limit
        if (pos.y < waterBottomHeight)
        {
            // At the bottom the vertical velocity is cleared so the body stops pushing down; at
            // the surface it is kept.
            pos.y = waterBottomHeight;

            rb.velocity = new Vector3(
                rb.velocity.x,
                0,
                rb.velocity.z
            );
        }

        // Surface limit
        if (pos.y > waterSurfaceHeight)
        {
            // This puts y exactly on the surface, which CheckWaterState counts as outside, so the
            // next Update stops swimming and turns gravity back on.
            pos.y = waterSurfaceHeight;
        }

        // Writing transform.position moves the body directly, outside the velocity integration.
        transform.position = pos;
    }
}
