/*
 * Sizes the object's transform as a square plot: X and Z scale follow landSize, and Y keeps its
 * current value unless it is zero or negative.
 */
using UnityEngine;

public class LandAreaVisualizer : MonoBehaviour
{
    [Header("Land Area")]
    public float landSize = 50f;

    [Header("Visual")]
    public float height = 0.05f;

    void Start()
    {
        ApplyLandSize();
    }

    public void SetLandSize(float size)
    {
        // Sizes of zero or less fall back to 50, so a missing size limit still gives a visible 50
        // x 50 plot.
        if (size <= 0)
        {
            size = 50f;
        }

        landSize = size;
        ApplyLandSize();
    }

    void ApplyLandSize()
    {
        Vector3 scale = transform.localScale;

        scale.x = landSize;
        scale.z = landSize;

        if (scale.y <= 0)
        {
            scale.y = height;
        }

        transform.localScale = scale;

        Debug.Log("LAND AREA SIZE: " + landSize + " x " + landSize);
    }
}
