/*
 * Each frame moves the object in the XY plane by the joystick axes at moveSpeed units per second,
 * turning its up axis toward the motion.
 */
using UnityEngine;

/// <summary>
/// Simple 2D Player Controller
/// Supports mobile Touch Joystick
/// </summary>
public class Player2DExample : MonoBehaviour
{
    public float moveSpeed = 8f;

    public Joystick joystick;

    void Update()
    {
        // MOVEMENT

        Vector3 direction =
            Vector3.right * joystick.Horizontal +
            Vector3.up * joystick.Vertical;

        // ROTATE

        if (direction != Vector3.zero)
        {
            // At zero input this is skipped, so the object keeps its last facing.
            transform.rotation = Quaternion.LookRotation(Vector3.forward, direction);
            // MOVE

            transform.Translate(
                direction * moveSpeed * Time.deltaTime,
                Space.World
            );
        }

      
    }

}
