/*
 * Downloads the GLB at modelURL when the scene starts and logs its size in bytes. Numbered log
 * lines mark each stage so a stalled step shows up, and a failed download logs the request error.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class GLBImporterTest : MonoBehaviour
{
    public string modelURL =
        "https://assets.example/city-assets/buildings/BLD-00002/model.glb";
    IEnumerator Start()
    {
        Debug.Log("TEST 1 - START");

        var request = UnityWebRequest.Get(modelURL);

        Debug.Log("TEST 2 - REQUEST CREATED");

        yield return request.SendWebRequest();

        Debug.Log("TEST 3 - REQUEST FINISHED");

        if (request.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("TEST 4 - DOWNLOAD OK");

            byte[] data = request.downloadHandler.data;

            Debug.Log("TEST 5 - DATA RECEIVED");

            Debug.Log("GLB Size: " + data.Length + " bytes");

            Debug.Log("TEST 6 - END");
        }
        else
        {
            Debug.LogError("DOWNLOAD ERROR: " + request.error);
        }

        // Reached on both paths, after the data has been read.
        request.Dispose();
    }
}
