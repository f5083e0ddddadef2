/*
 * Component whose Start and Update are empty, adding no per-frame behavior.
 */
using UnityEngine;

public class VRHeadTracking : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
}
