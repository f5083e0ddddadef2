/*
 * Pushes the rigidbody upward when a short forward ray from lowerRay hits something and the one
 * from upperRay does not, so the body climbs a low step.
 */
using UnityEngine;

public class StepClimber : MonoBehaviour
{
    public Rigidbody rb;
    public Transform lowerRay;
    public Transform upperRay;
    public float stepHeight = 0.4f;
    public float stepSmooth = 0.1f;

    void FixedUpdate()
    {
        RaycastHit hit;

        // Both rays reach 0.3 units along this object's forward direction.
        if (Physics.Raycast(lowerRay.position, transform.forward, out hit, 0.3f))
        {
            if (!Physics.Raycast(upperRay.position, transform.forward, out RaycastHit upperHit, 0.3f))
            {
                // Each physics step adds stepSmooth. At 50 steps per second and 0.1, that is 5
                // units per second until the lower ray is clear.
                rb.position += new Vector3(0, stepSmooth, 0);
            }
        }
    }
}
