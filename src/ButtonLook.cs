/*
 * Turns the object about its own up axis at speed degrees per second while rotateLeft or
 * rotateRight is set; with both set they cancel out.
 */
using UnityEngine;

public class ButtonLook : MonoBehaviour
{
    public float speed = 50f;

    [HideInInspector]
    public bool rotateLeft;
    [HideInInspector]
    public bool rotateRight;

    void Update()
    {
        if (rotateLeft)
        {
            transform.Rotate(Vector3.up, -speed * Time.deltaTime);
        }

        if (rotateRight)
        {
            transform.Rotate(Vector3.up, speed * Time.deltaTime);
        }
    }
}
