/*
 * Gives every child MeshFilter that has a mesh and no MeshCollider its own MeshCollider built from
 * that mesh. This runs at Start when addColliderOnStart is set, or whenever GenerateColliders is
 * called, and then logs how many were added.
 */
using UnityEngine;

public class AutoMeshColliderGenerator : MonoBehaviour
{
    [Header("Collider Settings")]
    public bool addColliderOnStart = true;

    public bool convex;

    void Start()
    {
        if (addColliderOnStart)
        {
            GenerateColliders();
        }
    }

    public void GenerateColliders()
    {
        MeshFilter[] meshFilters =
            GetComponentsInChildren<MeshFilter>();

        int count = 0;

        foreach (MeshFilter mf in meshFilters)
        {
            if (mf.sharedMesh == null)
                continue;

            // Skipping objects that already have one means repeated calls add nothing new.
            if (mf.gameObject.GetComponent<MeshCollider>() != null)
                continue;

            MeshCollider col =
                mf.gameObject.AddComponent<MeshCollider>();

            col.sharedMesh = mf.sharedMesh;
            col.convex = convex;

            count++;
        }

        Debug.Log(
            "Collider Generated : " +
            count +
            " for " +
            gameObject.name
        );
    }
}
