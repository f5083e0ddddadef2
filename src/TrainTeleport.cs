/*
 * Holding Left Shift and pressing S moves the player to a spot ahead of the closest train point.
 * MoveToNearestTrainPoint is public, so it can also be called directly. It finds the point with
 * the smallest straight-line distance, skipping null entries. It then places the player
 * forwardDistance along that point's forward axis, at the player's current height.
 */
using UnityEngine;

public class TrainTeleport : MonoBehaviour
{
    [Header("Player")]
    public Transform player;

    [Header("Train Points")]
    public Transform[] trainPoints;

    [Header("Settings")]
    public float forwardDistance = 100f;

    void Update()
    {
        if (Input.GetKey(KeyCode.LeftShift) &&
            Input.GetKeyDown(KeyCode.S))
        {
            MoveToNearestTrainPoint();
        }
    }

    public void MoveToNearestTrainPoint()
    {
        if (player == null)
        {
            Debug.LogError("Player not assigned");
            return;
        }

        if (trainPoints.Length == 0)
        {
            Debug.LogError("Train points missing");
            return;
        }

        // Because the search starts at infinity, the first non-null point wins at once. Ties keep
        // the earlier point, because the test is a strict less-than.
        Transform nearestPoint = null;
        float shortestDistance = Mathf.Infinity;

        foreach (Transform point in trainPoints)
        {
            if (point == null)
                continue;

            float distance = Vector3.Distance(
                player.position,
                point.position
            );

            if (distance < shortestDistance)
            {
                shortestDistance = distance;
                nearestPoint = point;
            }
        }

        // Only reachable if every distance is infinite or NaN, or every entry is missing.
        if (nearestPoint == null)
            return;

        // Move player ahead of the nearest point
        Vector3 newPosition = nearestPoint.position +
                              nearestPoint.forward * forwardDistance;

        // Keep player at same height
        newPosition.y = player.position.y;

        // Velocities are cleared so the player arrives at rest. With forwardDistance 100 and a
        // point at (10, 0, 0) facing +Z, the player lands at (10, y, 100).
        Rigidbody rb = player.GetComponent<Rigidbody>();

        if (rb != null)
        {
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
        }

        player.position = newPosition;

        Debug.Log("Moved to train point : " +
                  nearestPoint.name);
    }
}
