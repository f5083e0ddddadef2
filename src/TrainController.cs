/*
 * Moves the Rigidbody through the points array in a loop during physics steps, at speed units per
 * second. It faces the travel direction turned a further 90 degrees about Y. Within 0.2 units of
 * the current point it moves on to the next one, wrapping back to the first.
 */
using UnityEngine;

public class TrainController : MonoBehaviour
{
    public Transform[] points;
    public float speed = 5f;

    private int currentPoint = 0;
    private Rigidbody rb;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
    }

    void FixedUpdate()
    {
        if (points.Length == 0)
            return;

        Transform target = points[currentPoint];

        Vector3 direction = target.position - transform.position;

        // MoveTowards never overshoots the target, so the 0.2 distance check below is eventually
        // met.
        Vector3 newPosition = Vector3.MoveTowards(
            rb.position,
            target.position,
            speed * Time.fixedDeltaTime
        );

        rb.MovePosition(newPosition);

        if (direction != Vector3.zero)
        {
            rb.MoveRotation(
                Quaternion.LookRotation(direction)
                * Quaternion.Euler(0, 90, 0)
            );
        }

        if (Vector3.Distance(transform.position, target.position) < 0.2f)
        {
            currentPoint++;

            if (currentPoint >= points.Length)
            {
                currentPoint = 0;
            }
        }
    }
}
