/*
 * Downloads one GLB model from a set URL, saves it in the app's persistent data folder and imports
 * it with GLTFUtility. It then places the model on an assigned plot. Start checks for the plot and
 * launches the LoadBuilding coroutine, which runs download, save, import and placement in that
 * order. It stops with an error log at the first step that fails.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using Siccity.GLTFUtility;

public class CityBuildingModelLoader : MonoBehaviour
{
    [Header("Test Building")]
    public string buildingID = "MGE-00002";
    public string modelURL = "https://expo.example/city-assets/buildings/MGE-00002/model.glb";

    [Header("Target")]
    public Transform targetPlot;

    [Header("Building Settings")]
    public float buildingScale = 10f;

    private void Start()
    {
        Debug.Log("🏗️ CityBuildingModelLoader START");

        // Checked before the coroutine starts, because placement at the end reads the plot's
        // position and rotation.
        if (targetPlot == null)
        {
            Debug.LogError("❌ Target Plot is NOT assigned!");
            return;
        }

        StartCoroutine(LoadBuilding());
    }

    IEnumerator LoadBuilding()
    {
        Debug.Log("📡 Downloading: " + buildingID);

        UnityWebRequest request = UnityWebRequest.Get(modelURL);

        yield return request.SendWebRequest();

        if (request.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError("❌ GLB DOWNLOAD ERROR: " + request.error);
            request.Dispose();
            yield break;
        }

        byte[] data = request.downloadHandler.data;
        request.Dispose();

        Debug.Log("✅ GLB Download OK");
        Debug.Log("📦 GLB Size: " + data.Length + " bytes");

        // The file is named after the building ID, so loading the same ID again overwrites the
        // earlier file; MGE-00002 becomes MGE-00002.glb.
        string path = Application.persistentDataPath + "/" + buildingID + ".glb";

        File.WriteAllBytes(path, data);

        Debug.Log("💾 GLB Saved: " + path);
        Debug.Log("⏳ Importing GLB...");

        // Import reads the saved file rather than the byte array, so the write above must complete
        // first.
        GameObject building = Importer.LoadFromFile(path);

        if (building == null)
        {
            Debug.LogError("❌ BUILDING IMPORT FAILED");
            yield break;
        }

        Debug.Log("🎉 BUILDING CREATED: " + buildingID);

        building.transform.position = targetPlot.position;
        building.transform.rotation = targetPlot.rotation;
        // Uniform scale replaces any local scale the imported root had; with 10, each axis becomes
        // 10.
        building.transform.localScale = Vector3.one * buildingScale;

        building.name = buildingID + "_Building";

        Debug.Log("📍 BUILDING POSITIONED");
        Debug.Log("Plot: " + targetPlot.name);
        Debug.Log("Position: " + building.transform.position);
        Debug.Log("Scale: " + building.transform.localScale);
    }
}
