using UnityEngine;

/// <summary>
/// Gives every child mesh a MeshCollider and a BuildingClickHandler and ensures BuildingInfo and
/// BuildingClickHandler exist on this object.
/// </summary>
public class BuildingRuntimeSetup : MonoBehaviour
{
    void Start()
    {
        SetupBuilding();
    }

    public void SetupBuilding()
    {
        MeshFilter[] meshes =
            GetComponentsInChildren<MeshFilter>(true);

        int count = 0;

        foreach (MeshFilter mf in meshes)
        {
            // Meshes without geometry are skipped because a collider needs a mesh to shape.
            if (mf.sharedMesh == null)
                continue;

            GameObject meshObject = mf.gameObject;

            // Existing colliders are kept, so repeated calls do not stack duplicates; count only
            // tallies new ones.
            if (meshObject.GetComponent<MeshCollider>() == null)
            {
                MeshCollider col =
                    meshObject.AddComponent<MeshCollider>();

                col.sharedMesh = mf.sharedMesh;
                count++;
            }

            // The mouse reaches the object of the collider, so each mesh gets its own handler.
            if (meshObject.GetComponent<BuildingClickHandler>() == null)
            {
                meshObject.AddComponent<BuildingClickHandler>();
            }
        }

        // BuildingInfo
        if (GetComponent<BuildingInfo>() == null)
        {
            gameObject.AddComponent<BuildingInfo>();
        }

        // Click Handler
        if (GetComponent<BuildingClickHandler>() == null)
        {
            gameObject.AddComponent<BuildingClickHandler>();
        }

        Debug.Log(
            "🧱 BUILDING COLLIDERS READY: " +
            gameObject.name +
            " | Colliders: " + count
        );
    }
}
