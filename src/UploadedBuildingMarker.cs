/*
 * Component holding a single flag, hasUploadedBuilding, false by default.
 */
using UnityEngine;

public class UploadedBuildingMarker : MonoBehaviour
{
    public bool hasUploadedBuilding = false;
}
