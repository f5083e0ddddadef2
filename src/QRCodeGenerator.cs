/*
 * A component whose Start and Update have empty bodies, so it does nothing at run time.
 */
using UnityEngine;

public class QRCodeGenerator : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
