/*
 * Loads a limited number of buildings for one block and places them on plots supplied by a
 * CityBuildingPlacer. Once the placer reports a non-empty plot list, it fetches the building list
 * for a fixed block ID and keeps up to maxBuildingsToLoad entries. It then places them one at a
 * time, pairing buildings and plots by matching index. Each model is downloaded from a
 * host-relative URL, written to persistent storage, imported, and given the plot's world position
 * and rotation without being parented.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Siccity.GLTFUtility;

public class CityBuildingAutoPlacer : MonoBehaviour
{
    [Header("API")]
    public string apiURL =
        "https://models.example/wp-json/gallarel/v1/block/buildings?block_id=";

    [Header("Building Settings")]
    public float buildingScale = 10f;

    /// <summary>
    /// maxBuildingsToLoad is checked after each entry is added, so a value of zero or less still
    /// keeps one building.
    /// </summary>
    [Header("Test Limit")]
    public int maxBuildingsToLoad = 10;

    [Header("References")]
    public CityBuildingPlacer buildingPlacer;

    private List<BuildingData> buildings =
        new List<BuildingData>();

    private List<Transform> plots =
        new List<Transform>();

    private void Start()
    {
        Debug.Log("🏗️ CityBuildingAutoPlacer START");

        if (buildingPlacer == null)
        {
            Debug.LogError(
                "❌ CityBuildingPlacer NOT assigned!"
            );

            return;
        }

        StartCoroutine(WaitAndStart());
    }

    private IEnumerator WaitAndStart()
    {
        // Polls every frame and calls GetSelectedPlots twice per check. Afterwards the returned
        // list is held by reference, not copied.
        while (
            buildingPlacer.GetSelectedPlots() == null ||
            buildingPlacer.GetSelectedPlots().Count == 0
        )
        {
            yield return null;
        }

        plots =
            buildingPlacer.GetSelectedPlots();

        Debug.Log(
            "🎯 SELECTED PLOTS AVAILABLE: " +
            plots.Count
        );

        StartCoroutine(LoadBuildings());
    }

    private IEnumerator LoadBuildings()
    {
        buildings.Clear();

        Debug.Log(
            "📡 Loading buildings..."
        );

        // Only this one block is requested, however many blocks exist.
        string testBlockID = "BLOCK-001";

        // apiURL already ends with the query key, so the escaped ID is appended directly.
        string fullURL =
            apiURL +
            UnityWebRequest.EscapeURL(testBlockID);

        Debug.Log(
            "📡 API: " + fullURL
        );

        UnityWebRequest request =
            UnityWebRequest.Get(fullURL);

        yield return request.SendWebRequest();

        if (
            request.result !=
            UnityWebRequest.Result.Success
        )
        {
            Debug.LogError(
                "❌ API ERROR: " +
                request.error
            );

            request.Dispose();
            yield break;
        }

        string json =
            request.downloadHandler.text;

        request.Dispose();

        Debug.Log(
            "🔎 RAW API JSON:\n" +
            json
        );

        Debug.Log(
            "✅ API RESPONSE RECEIVED"
        );

        // A null response or a missing array ends loading before any placement takes place.
        BuildingResponse response =
            JsonUtility.FromJson<BuildingResponse>(
                json
            );

        if (
            response == null ||
            response.buildings == null
        )
        {
            Debug.LogWarning(
                "⚠️ No buildings found"
            );

            yield break;
        }

        foreach (
            BuildingData data in response.buildings
        )
        {
            buildings.Add(data);

            Debug.Log(
                "🏢 FOUND: " +
                data.building_id +
                " | " +
                data.building_name
            );

            if (
                buildings.Count >=
                maxBuildingsToLoad
            )
            {
                break;
            }
        }

        Debug.Log(
            "🏢 TOTAL BUILDINGS: " +
            buildings.Count
        );

        StartCoroutine(PlaceBuildings());
    }

    private IEnumerator PlaceBuildings()
    {
        Debug.Log(
            "🏗️ START PLACING BUILDINGS"
        );

        // Pairs are made by index up to the shorter list, so 10 buildings and 4 plots place 4
        // buildings and leave the other 6 unused.
        int count = Mathf.Min(
            buildings.Count,
            plots.Count
        );

        for (int i = 0; i < count; i++)
        {
            BuildingData data =
                buildings[i];

            Transform plot =
                plots[i];

            // An entry without a model URL also leaves its plot empty, because building and plot
            // advance together.
            if (
                string.IsNullOrEmpty(
                    data.model_url
                )
            )
            {
                Debug.LogWarning(
                    "⚠️ No model URL: " +
                    data.building_id
                );

                continue;
            }

            Debug.Log(
                "🏗️ PLACING " +
                data.building_id +
                " → " +
                plot.parent.name +
                "/" +
                plot.name
            );

            // Each building finishes before the next one starts, so downloads run one at a time.
            yield return StartCoroutine(
                DownloadAndCreate(
                    data,
                    plot
                )
            );
        }

        Debug.Log(
            "🎉 ALL TEST BUILDINGS PLACED"
        );
    }

    private IEnumerator DownloadAndCreate(
        BuildingData building,
        Transform plot
    )
    {
        // model_url is appended to a fixed host, so it is read as a path on that host.
        UnityWebRequest request =
            UnityWebRequest.Get(
                "https://models.example" +
                building.model_url
            );

        yield return request.SendWebRequest();

        if (
            request.result !=
            UnityWebRequest.Result.Success
        )
        {
            Debug.LogError(
                "❌ GLB ERROR: " +
                building.building_id +
                " | " +
                request.error
            );

            request.Dispose();
            yield break;
        }

        byte[] modelData =
            request.downloadHandler.data;

        request.Dispose();

        Debug.Log(
            "✅ GLB DOWNLOADED: " +
            building.building_id +
            " | Size: " +
            modelData.Length
        );

        // The ID is used as the file name, so an ID containing characters that are invalid in file
        // names is refused before anything is written. A null ID is checked as empty.
        if (
            (building.building_id ?? string.Empty).IndexOfAny(
                System.IO.Path.GetInvalidFileNameChars()
            ) >= 0
        )
        {
            Debug.LogError(
                "❌ INVALID BUILDING ID FOR FILE NAME: " +
                building.building_id
            );

            yield break;
        }

        string path =
            Application.persistentDataPath +
            "/" +
            building.building_id +
            ".glb";

        System.IO.File.WriteAllBytes(
            path,
            modelData
        );

        GameObject imported =
            Importer.LoadFromFile(path);

        if (imported == null)
        {
            Debug.LogError(
                "❌ IMPORT FAILED: " +
                building.building_id
            );

            yield break;
        }

        imported.name =
            building.building_id +
            "_" +
            building.building_name;

        // The import stays at the scene root, so its world pose is copied from the plot and its
        // localScale acts as its world scale.
        imported.transform.position =
            plot.position;

        imported.transform.rotation =
            plot.rotation;

        imported.transform.localScale =
            Vector3.one * buildingScale;

        Debug.Log(
            "🎉 BUILDING PLACED: " +
            building.building_id +
            " → " +
            plot.name
        );

        yield return null;
    }

    /// <summary>
    /// Because this class is nested, it is a separate type from the class of the same name in
    /// CityBuildingAPIPlacer. It has no whatsapp field, so JsonUtility skips that key.
    /// </summary>
    [System.Serializable]
    public class BuildingData
    {
        public string id;
        public string building_id;
        public string block_id;
        public string building_name;

        public string owner_name;
        public string owner_wallet;

        public string instagram;
        public string telegram;
        public string website;

        public string description;
        public string image_url;
        public string model_url;
        public string file_path;

        public string building_type;
        public string created_at;

        public string position_x;
        public string position_y;
        public string position_z;
    }

    [System.Serializable]
    public class BuildingResponse
    {
        /// <summary>
        /// These field names must match the JSON keys for JsonUtility to fill them.
        /// </summary>
        public bool success;
        public string block;
        public BuildingData[] buildings;
    }
}
