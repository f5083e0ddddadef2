using UnityEngine;

/// <summary>
/// Simple 3D Player Controller
/// Supports mobile Touch Joystick
/// </summary>
public class Player3DExample : MonoBehaviour
{
    public float moveSpeed = 8f;

    public Joystick joystick;

    void Update()
    {
        // MOVEMENT

        Vector3 direction =
            Vector3.right * joystick.Horizontal +
            Vector3.forward * joystick.Vertical;

        // ROTATE
        if (direction != Vector3.zero)
        {
            // Only reached with non-zero input, so idle keeps the last facing; movement is in
            // world XZ, whatever the current rotation.
            transform.rotation = Quaternion.LookRotation(direction);
            // MOVE
            transform.Translate(
                direction * moveSpeed * Time.deltaTime,
                Space.World
            );
        }
    }

}
