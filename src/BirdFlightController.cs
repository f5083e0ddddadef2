/*
 * Moves the object toward a target height that stays between minHeight and maxHeight, leaving X
 * and Z alone. Held R or F changes the target continuously, while the mobile buttons and SetHeight
 * change it in single steps. Update eases the real height toward the target each frame.
 */
using UnityEngine;

public class BirdFlightController : MonoBehaviour
{
    [Header("Flight Settings")]
    public float moveSpeed = 5f;
    public float verticalSpeed = 3f;

    [Header("Height Limits")]
    public float minHeight = 1f;
    public float maxHeight = 50f;

    [Header("Smooth Movement")]
    public float smoothSpeed = 5f;

    private float targetHeight;

    void Start()
    {
        // Starting the target at the placed height means nothing moves until input arrives, unless
        // that height is outside the limits, which HandleHeight clamps on the first frame.
        targetHeight = transform.position.y;
    }

    void Update()
    {
        HandleHeight();

        Vector3 pos = transform.position;

        // Each frame this moves a share of the remaining gap; at smoothSpeed 5 and 60 fps that is
        // about 8%, so motion slows near the target.
        float smoothY = Mathf.Lerp(
            pos.y,
            targetHeight,
            smoothSpeed * Time.deltaTime
        );

        transform.position = new Vector3(
            pos.x,
            smoothY,
            pos.z
        );
    }

    void HandleHeight()
    {
        // PC controls
        if (Input.GetKey(KeyCode.R))
        {
            targetHeight +=
                verticalSpeed * Time.deltaTime;
        }

        if (Input.GetKey(KeyCode.F))
        {
            targetHeight -=
                verticalSpeed * Time.deltaTime;
        }

        targetHeight =
            Mathf.Clamp(
                targetHeight,
                minHeight,
                maxHeight
            );
    }

    // Mobile Up Button
    public void HeightUp()
    {
        // One tap adds the full verticalSpeed (3 by default) at once, while holding R adds
        // verticalSpeed per second.
        targetHeight += verticalSpeed;

        targetHeight =
            Mathf.Clamp(
                targetHeight,
                minHeight,
                maxHeight
            );
    }

    // Mobile Down Button
    public void HeightDown()
    {
        targetHeight -= verticalSpeed;

        targetHeight =
            Mathf.Clamp(
                targetHeight,
                minHeight,
                maxHeight
            );
    }

    public void SetHeight(float height)
    {
        targetHeight =
            Mathf.Clamp(
                height,
                minHeight,
                maxHeight
            );
    }
}
