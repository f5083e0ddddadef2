/*
 * Each frame, measures the distance from the assigned player to this object, logs once on entering
 * and once on leaving the interaction radius, and logs a use whenever E is pressed while inside
 * it; with no player assigned it does nothing.
 */
using UnityEngine;

public class CityComputer : MonoBehaviour
{
    public Transform player;
    public float interactionDistance = 3f;

    private bool playerIsNear = false;

    void Update()
    {
        if (player == null)
            return;

        float distance = Vector3.Distance(player.position, transform.position);

        // The boundary counts as inside, so at exactly 3 units with the default radius the player
        // is near.
        if (distance <= interactionDistance)
        {
            if (!playerIsNear)
            {
                playerIsNear = true;
                Debug.Log("🖥️ PLAYER IS NEAR COMPUTER");

                if (Input.GetKeyDown(KeyCode.E))
                {
                    Debug.Log("🖥️ COMPUTER USED");
                }
            }
            // The frame of arrival logs its use above, so a single E press logs one use.
            else if (Input.GetKeyDown(KeyCode.E))
            {
                Debug.Log("🖥️ COMPUTER USED");
            }
        }
        else
        {
            if (playerIsNear)
            {
                playerIsNear = false;
                Debug.Log("🖥️ PLAYER LEFT COMPUTER");
            }
        }
    }
}
