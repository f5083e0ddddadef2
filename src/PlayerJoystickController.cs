/*
 * Each frame, moves and turns the player from two on-screen joysticks. The move stick translates
 * along the player's own forward and right axes, flattened to the ground plane. The look stick
 * yaws the whole body and pitches a separate camera pivot.
 */
using UnityEngine;

public class PlayerJoystickController : MonoBehaviour
{
    public Transform cameraPivot;

    public Joystick joystickMove;
    public Joystick joystickLook;

    /// <summary>
    /// World units per second at full stick deflection along one axis.
    /// </summary>
    public float moveSpeed = 1f;
    public float lookSpeed = 120f;

    private float pitch;

    void Update()
    {
        MovePlayer();
        LookAround();
    }

    void MovePlayer()
    {
        float moveX = joystickMove.Horizontal;
        float moveZ = joystickMove.Vertical;

        Vector3 move =
            transform.forward * moveZ +
            transform.right * moveX;

        // Zeroing y keeps movement horizontal even if the transform is tilted.
        move.y = 0f;

        transform.position += move * moveSpeed * Time.deltaTime;
    }

    void LookAround()
    {
        float lookX = joystickLook.Horizontal;
        float lookY = joystickLook.Vertical;

        // Rotate Player
        transform.Rotate(
            Vector3.up * lookX * lookSpeed * Time.deltaTime
        );

        // Up Down Camera
        pitch -= lookY * lookSpeed * Time.deltaTime;
        // Pitch is in degrees, with positive values tilting down. At lookSpeed 120, full stick for
        // 0.25 s moves pitch by 30, clamped between 10 up and 45 down.
        pitch = Mathf.Clamp(pitch, -10f, 45f);

        cameraPivot.localRotation = Quaternion.Euler(pitch, 0f, 0f);
    }
}
