/*
 * Adds a convex MeshCollider at Start when neither this object nor any child has a collider.
 */
using UnityEngine;

public class AutoCollider : MonoBehaviour
{
    void Start()
    {
        if(GetComponentInChildren<Collider>()==null)
        {
            gameObject.AddComponent<MeshCollider>().convex=true;
        }
    }
}
