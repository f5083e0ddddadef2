/*
 * Moves a player Transform either to one of four anchor points or to any world position. The four
 * public GoTo methods suit UI button events, and each of them calls SimpleTeleport. SimpleTeleport
 * copies only the target's X and Z and keeps the player's current height. TeleportToPosition
 * instead casts a ray down to find the ground under the target. Both paths zero any Rigidbody
 * velocity before and after the move, so physics carries no momentum across the jump.
 */
using UnityEngine;

public class TeleportManager : MonoBehaviour
{
    public Transform player;

    public Transform cinemaPoint;
    public Transform concertPoint;
    public Transform mallPoint;
    public Transform parkPoint;

    public void GoToCinema()
    {
        SimpleTeleport(cinemaPoint);
    }

    public void GoToConcert()
    {
        SimpleTeleport(concertPoint);
    }

    public void GoToMall()
    {
        SimpleTeleport(mallPoint);
    }

    public void GoToPark()
    {
        SimpleTeleport(parkPoint);
    }

    /// <summary>
    /// Keeps player.position.y: with the player at (0, 2, 0) and the cinema point at (40, 10, -5),
    /// the player ends at (40, 2, -5).
    /// </summary>
    void SimpleTeleport(Transform target)
    {
        if (player == null || target == null)
        {
            Debug.LogError("Player یا Target مشخص نشده!");
            return;
        }

        Rigidbody rb = player.GetComponent<Rigidbody>();

        if (rb != null)
        {
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
        }

        Vector3 newPosition = player.position;
        newPosition.x = target.position.x;
        newPosition.z = target.position.z;

        player.position = newPosition;

        if (rb != null)
        {
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
        }

        Debug.Log("TELEPORT TEST → X: " + newPosition.x +
                  " Y: " + newPosition.y +
                  " Z: " + newPosition.z);
    }

    public void TeleportToPosition(Vector3 target)
    {
        if (player == null)
        {
            Debug.LogError("Player مشخص نشده!");
            return;
        }

        Vector3 groundPos = FindGroundPosition(target);

        Rigidbody rb = player.GetComponent<Rigidbody>();

        if (rb != null)
        {
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
        }

        player.position = groundPos;

        if (rb != null)
        {
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
        }

        Debug.Log("Teleport Position : " + groundPos);
    }

    /// <summary>
    /// The ray starts at y = 300 and runs 500 units down, so it finds ground between y = 300 and y
    /// = -200. A hit returns the hit point raised by 1.5 units. A miss returns the original target
    /// raised by 5 units.
    /// </summary>
    Vector3 FindGroundPosition(Vector3 target)
    {
        RaycastHit hit;

        Vector3 rayStart = new Vector3(
            target.x,
            300f,
            target.z
        );

        if (Physics.Raycast(rayStart,
            Vector3.down,
            out hit,
            500f))
        {
            Vector3 finalPos = hit.point;

            finalPos.y += 1.5f;

            return finalPos;
        }

        target.y += 5f;

        return target;
    }
}
