/*
 * Rotates a minimap marker with the player's heading: a yaw of 0 gives 90 degrees and a yaw of 90
 * gives 0.
 */
using UnityEngine;

public class MiniMapPlayerMarker : MonoBehaviour
{
    public Transform player;

    void Update()
    {
        if (player == null) return;

        float yRotation = player.eulerAngles.y;

        transform.localRotation = Quaternion.Euler(
            0f,
            0f,
            90f - yRotation
        );
    }
}
