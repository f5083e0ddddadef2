/*
 * Keeps a minimap camera a fixed height above the player; LateUpdate runs after the player moves
 * in that frame, and the camera's rotation is left as it is.
 */
using UnityEngine;

public class MiniMapCameraFollow : MonoBehaviour
{
    [Header("Player")]
    public Transform player;

    [Header("Height")]
    public float height = 100f;

    private void LateUpdate()
    {
        if (player == null)
        {
            return;
        }

        transform.position = new Vector3(
            player.position.x,
            player.position.y + height,
            player.position.z
        );
    }
}
