/*
 * Fills the generated city with downloaded building models. A coroutine waits until the block
 * generator has children, gathers each block's plot children named z01 to z24, and randomly
 * reserves a fraction of them by marking them with an APIReservedPlot component. It then walks the
 * blocks in child order and fetches each block's building list by a derived block ID, with
 * retries. It pairs the returned buildings with that block's reserved plots in draw order. Each
 * pairing downloads a GLB, saves it, imports it and mounts it on the plot with colliders and click
 * handlers, and shared counters feed the closing summary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class CityBuildingAPIPlacer : MonoBehaviour
{
    [Header("City")]
    public CityBlockGenerator cityGenerator;

    [Header("API")]
    public string apiURL =
        "https://api.buildings.example/wp-json/gallarel/v1/block/buildings";

    /// <summary>
    /// plotUsagePercent is the fraction of all found plots to reserve. The Range attribute only
    /// bounds the Inspector slider, so a value set from code is used as it is.
    /// </summary>
    [Header("City Settings")]
    [Range(0.01f, 1f)]
    public float plotUsagePercent = 0.2f; // 20%

    [Header("Building")]
    public float buildingScale = 0.14f;

    [Header("Options")]
    public bool useRandomSeed = false;

    [Header("Random")]
    public int randomSeed = 12345;

    /// <summary>
    /// maxRetries is the number of attempts per block request; at zero or less the request loop
    /// never runs, and the block counts as failed with an unknown error. requestTimeout is in
    /// seconds and applies to both list and model downloads.
    /// </summary>
    [Header("Network")]
    public int maxRetries = 3;
    public int requestTimeout = 20;
    public float retryDelay = 1.5f;
    public float blockDelay = 0.25f;

    /// <summary>
    /// Every plot transform found across all blocks, rebuilt by BuildPlotList.
    /// </summary>
    private List<Transform> allPlots =
        new List<Transform>();

    /// <summary>
    /// Reserved plots kept in the random order they were drawn; this order decides which plot each
    /// building of a block receives.
    /// </summary>
    private List<Transform> selectedPlots =
        new List<Transform>();

    private HashSet<Transform> occupiedPlots =
        new HashSet<Transform>();

    private int buildingsFound = 0;
    private int buildingsCreated = 0;
    private int successfulRequests = 0;
    private int failedRequests = 0;

    public bool plotsReserved = false;

    private void Start()
    {
        Debug.Log("====================================");
        Debug.Log("🏢 CITY BUILDING API SYSTEM START");

        StartCoroutine(StartSystem());
    }

    private IEnumerator StartSystem()
    {
        // A null generator keeps this loop waiting every frame. GenerateCity creates its whole
        // grid within one call, so the first frame that shows any child already has every block.
        while (
            cityGenerator == null ||
            cityGenerator.transform.childCount == 0
        )
        {
            yield return null;
        }

        Debug.Log(
            "✅ CITY READY | BLOCKS = " +
            cityGenerator.transform.childCount
        );

        // Order matters here: selection draws from allPlots, and LoadAllBlocks only places
        // buildings onto plots that selection marked.
        BuildPlotList();
        SelectRandomPlots();

        plotsReserved = true;

        Debug.Log("🔒 ALL API PLOTS RESERVED");

        yield return null;

        // Yielding the nested coroutine holds back the summary below until every block has been
        // processed.
        yield return StartCoroutine(LoadAllBlocks());

        Debug.Log("====================================");
        Debug.Log("🏁 CITY BUILDING SYSTEM FINISHED");
        Debug.Log("🏢 Buildings Found: " + buildingsFound);
        Debug.Log("🏗️ Buildings Created: " + buildingsCreated);
        Debug.Log("🌳 Selected API Plots: " + selectedPlots.Count);
        Debug.Log("🌐 Successful Requests: " + successfulRequests);
        Debug.Log("❌ Failed Requests: " + failedRequests);
        Debug.Log("====================================");
    }

    private void BuildPlotList()
    {
        allPlots.Clear();

        for (
            int blockIndex = 0;
            blockIndex < cityGenerator.transform.childCount;
            blockIndex++
        )
        {
            Transform block =
                cityGenerator.transform.GetChild(blockIndex);

            // Only direct children named z01 through z24 are collected, because Transform.Find
            // with a plain name looks one level down. Missing names are skipped, so a block may
            // contribute fewer than 24 plots.
            for (int z = 1; z <= 24; z++)
            {
                string plotName = "z" + z.ToString("00");

                Transform plot = block.Find(plotName);

                if (plot != null)
                {
                    allPlots.Add(plot);
                }
            }
        }

        Debug.Log(
            "🌳 TOTAL PLOTS FOUND: " +
            allPlots.Count
        );
    }

    private void SelectRandomPlots()
    {
        selectedPlots.Clear();

        // The target is floored: 2,400 plots at 0.2 give 480, while 4 plots at 0.2 give 0.8 and
        // therefore no plots at all.
        int targetPlots =
            Mathf.FloorToInt(
                allPlots.Count * plotUsagePercent
            );

        Debug.Log(
            "🎯 TARGET API PLOTS: " +
            targetPlots
        );

        // Working copy from which drawn plots are removed, so no plot is picked twice and allPlots
        // stays intact.
        List<Transform> shuffledPlots =
            new List<Transform>(allPlots);

        if (useRandomSeed)
        {
            UnityEngine.Random.InitState(randomSeed);
        }

        // The loop stops at the target, or when the pool runs dry, which can only happen if the
        // fraction is above one.
        while (
            selectedPlots.Count < targetPlots &&
            shuffledPlots.Count > 0
        )
        {
            int randomIndex =
                UnityEngine.Random.Range(
                    0,
                    shuffledPlots.Count
                );

            Transform selectedPlot =
                shuffledPlots[randomIndex];

            selectedPlots.Add(selectedPlot);

            shuffledPlots.RemoveAt(randomIndex);

            // An existing marker is reused so a plot never gets two. Its reserved flag is what
            // LoadAllBlocks checks before placing a building.
            APIReservedPlot reserved =
                selectedPlot.GetComponent<APIReservedPlot>();

            if (reserved == null)
            {
                reserved =
                    selectedPlot.gameObject.AddComponent<APIReservedPlot>();
            }

            reserved.reserved = true;

            Debug.Log(
                "🔒 API PLOT RESERVED: " +
                selectedPlot.name +
                " | Block: " +
                selectedPlot.parent.name
            );
        }

        Debug.Log(
            "🎯 SELECTED API PLOTS: " +
            selectedPlots.Count
        );
    }

    private IEnumerator LoadAllBlocks()
    {
        // Children keep the generator's creation order, row by row, so child i is the block at row
        // i / columns and column i % columns.
        int totalBlocks = cityGenerator.transform.childCount;

        Debug.Log(
            "🌐 START API LOAD | TOTAL BLOCKS = " +
            totalBlocks
        );

        for (
            int blockIndex = 0;
            blockIndex < totalBlocks;
            blockIndex++
        )
        {
            Transform block =
                cityGenerator.transform.GetChild(blockIndex);

            // The ID comes from the child index, not from the block's name: with 10 columns,
            // CityBlock_1_2 is child 12 and is requested as BLOCK-013.
            string blockID =
                GetBlockID(blockIndex);

            Debug.Log("------------------------------------");
            Debug.Log(
                "🔎 BLOCK FOUND: " +
                block.name +
                " → " +
                blockID
            );

            string url =
                apiURL +
                "?block_id=" +
                UnityWebRequest.EscapeURL(blockID);

            Debug.Log("📡 Loading: " + blockID);

            UnityWebRequest request = null;

            bool requestSuccess = false;

            // A successful attempt breaks out with its request still alive, so the body can be
            // read below.
            for (
                int attempt = 1;
                attempt <= maxRetries;
                attempt++
            )
            {
                request = UnityWebRequest.Get(url);
                request.timeout = requestTimeout;

                Debug.Log(
                    "🌐 API REQUEST " +
                    blockID +
                    " | Attempt " +
                    attempt +
                    "/" +
                    maxRetries
                );

                yield return request.SendWebRequest();

                if (
                    request.result ==
                    UnityWebRequest.Result.Success
                )
                {
                    requestSuccess = true;
                    successfulRequests++;
                    break;
                }

                Debug.LogWarning(
                    "⚠️ API CONNECTION FAILED: " +
                    blockID +
                    " | Attempt " +
                    attempt +
                    "/" +
                    maxRetries +
                    " | " +
                    request.error
                );

                // Only a request that another attempt will follow is disposed here. The last
                // failed request is kept so its error can be logged and then disposed below.
                if (attempt < maxRetries)
                {
                    request.Dispose();

                    yield return new WaitForSeconds(
                        retryDelay
                    );
                }
            }

            // Any failure skips the block's buildings entirely, so its reserved plots stay
            // reserved, active and empty.
            if (!requestSuccess)
            {
                failedRequests++;

                Debug.LogError(
                    "❌ API ERROR " +
                    blockID +
                    " : " +
                    (
                        request != null
                        ? request.error
                        : "Unknown Error"
                    )
                );

                if (request != null)
                {
                    request.Dispose();
                }

                yield return new WaitForSeconds(blockDelay);
                continue;
            }

            string json =
                request.downloadHandler.text;

            request.Dispose();

            Debug.Log(
                "✅ API RESPONSE " +
                blockID +
                " : " +
                json
            );

            BuildingAPIResponse response = null;

            // JsonUtility throws on malformed JSON. The catch leaves response null, so the block
            // falls into the empty-response branch instead of the exception ending the coroutine.
            try
            {
                response =
                    JsonUtility.FromJson<BuildingAPIResponse>(json);
            }
            catch (Exception e)
            {
                Debug.LogError(
                    "❌ JSON PARSE ERROR " +
                    blockID +
                    "\n" +
                    e
                );
            }

            if (response == null)
            {
                Debug.LogWarning(
                    "⚠️ EMPTY API RESPONSE: " +
                    blockID
                );

                yield return new WaitForSeconds(blockDelay);
                continue;
            }

            // A null array and an empty array both move on to the next block after blockDelay,
            // each with its own log line.
            if (response.buildings == null)
            {
                Debug.Log(
                    "🌳 NO BUILDINGS IN " +
                    blockID
                );

                yield return new WaitForSeconds(blockDelay);
                continue;
            }

            Debug.Log(
                "🏢 BUILDINGS FOUND IN " +
                blockID +
                ": " +
                response.buildings.Length
            );

            if (response.buildings.Length == 0)
            {
                yield return new WaitForSeconds(blockDelay);
                continue;
            }

            // Building i of the response is paired with this block's i-th reserved plot, and
            // buildings beyond the reserved count are dropped with a warning.
            List<Transform> blockPlots =
                GetSelectedPlotsForBlock(block);

            Debug.Log(
                "🌳 SELECTED PLOTS IN " +
                blockID +
                ": " +
                blockPlots.Count
            );

            int localIndex = 0;

            foreach (
                BuildingData buildingData in response.buildings
            )
            {
                // Counted before the plot check, so a building that finds no free plot still
                // counts as found, while buildings after the break are not counted.
                buildingsFound++;

                if (localIndex >= blockPlots.Count)
                {
                    Debug.LogWarning(
                        "⚠️ NO SELECTED PLOT LEFT IN " +
                        blockID
                    );

                    break;
                }

                Transform plot =
                    blockPlots[localIndex];

                // The index advances before the checks, so a null or unreserved plot uses up its
                // building as well.
                localIndex++;

                if (plot == null)
                {
                    Debug.LogWarning(
                        "⚠️ NULL PLOT IN " +
                        blockID
                    );

                    continue;
                }

                APIReservedPlot reserved =
                    plot.GetComponent<APIReservedPlot>();

                if (
                    reserved == null ||
                    !reserved.reserved
                )
                {
                    Debug.LogWarning(
                        "⚠️ PLOT NOT RESERVED: " +
                        plot.name
                    );

                    continue;
                }

                Debug.Log(
                    "🏗️ PLACING " +
                    buildingData.building_id +
                    " → " +
                    block.name +
                    "/" +
                    plot.name
                );

                // Waiting on the nested coroutine keeps model downloads strictly one at a time.
                yield return StartCoroutine(
                    DownloadAndCreateBuilding(
                        buildingData,
                        plot
                    )
                );
            }

            yield return new WaitForSeconds(blockDelay);

            request = null;
            response = null;
        }
    }

    private string GetBlockID(
        int blockIndex
    )
    {
        // One-based and zero-padded to three digits: index 0 gives BLOCK-001, 99 gives BLOCK-100
        // and 999 gives BLOCK-1000.
        return "BLOCK-" +
               (blockIndex + 1).ToString("000");
    }

    /// <summary>
    /// Filters the whole selection by direct parent and keeps draw order. A destroyed plot compares
    /// equal to null and is left out, and each call scans all of selectedPlots.
    /// </summary>
    private List<Transform> GetSelectedPlotsForBlock(
        Transform block
    )
    {
        List<Transform> result =
            new List<Transform>();

        for (
            int i = 0;
            i < selectedPlots.Count;
            i++
        )
        {
            Transform plot =
                selectedPlots[i];

            if (
                plot != null &&
                plot.parent == block
            )
            {
                result.Add(plot);
            }
        }

        return result;
    }

    private IEnumerator DownloadAndCreateBuilding(
        BuildingData building,
        Transform plot
    )
    {
        if (string.IsNullOrEmpty(
                building.model_url))
        {
            Debug.LogError(
                "❌ NO MODEL URL: " +
                building.building_id
            );

            yield break;
        }

        string modelUrl =
            building.model_url;

        // A value starting with a slash is treated as a path on the API host and prefixed with
        // that host; any other value is requested as it is given.
        if (modelUrl.StartsWith("/"))
        {
            modelUrl =
                "https://api.buildings.example" +
                modelUrl;
        }

        Debug.Log(
            "📦 DOWNLOADING GLB: " +
            modelUrl
        );

        UnityWebRequest request =
            UnityWebRequest.Get(modelUrl);

        request.timeout =
            requestTimeout;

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
            "✅ GLB DOWNLOAD OK: " +
            building.building_id +
            " | " +
            modelData.Length +
            " bytes"
        );

        // The ID becomes the file name, so characters that are not allowed in file names stop the
        // building before anything is written. A null ID is tested as empty.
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

        string filePath =
            Application.persistentDataPath +
            "/" +
            building.building_id +
            ".glb";

        System.IO.File.WriteAllBytes(
            filePath,
            modelData
        );

        Debug.Log(
            "💾 GLB SAVED: " +
            filePath
        );

        GameObject importedModel = null;

        // Import failures, whether thrown or returned as null, end this building without placing
        // anything, and the saved file stays on disk.
        try
        {
            importedModel =
                Siccity.GLTFUtility.Importer.LoadFromFile(
                    filePath
                );
        }
        catch (Exception e)
        {
            Debug.LogError(
                "❌ GLB IMPORT EXCEPTION: " +
                building.building_id +
                "\n" +
                e
            );

            yield break;
        }

        if (importedModel == null)
        {
            Debug.LogError(
                "❌ GLB IMPORT FAILED: " +
                building.building_id
            );

            yield break;
        }

        // The container carries placement and scale so the model can sit at zero local offset. It
        // is parented to the block without keeping its world pose, then given the plot's world
        // position and rotation.
        GameObject container =
            new GameObject(
                "MGE_" +
                building.building_id +
                "_CONTAINER"
            );

        container.transform.SetParent(
            plot.parent,
            false
        );

        container.transform.position =
            plot.transform.position;

        container.transform.rotation =
            plot.transform.rotation;

        importedModel.name =
            building.building_id +
            "_" +
            building.building_name;

        importedModel.transform.SetParent(
            container.transform,
            false
        );

        importedModel.transform.localPosition =
            Vector3.zero;

        importedModel.transform.localRotation =
            Quaternion.identity;

        // With buildingScale 0.14 and an unscaled block, the model appears at 14% of its imported
        // size.
        container.transform.localScale =
            Vector3.one * buildingScale;

        occupiedPlots.Add(plot);

        // Deactivating the plot hides the placeholder now covered by the building.
        plot.gameObject.SetActive(false);

        BuildingInfo info =
            importedModel.GetComponent<BuildingInfo>();

        if (info == null)
        {
            info =
                importedModel.AddComponent<BuildingInfo>();
        }

        info.SetData(
            building.building_id,
            building.block_id,
            building.building_name,
            building.owner_name,
            building.website,
            building.instagram,
            building.telegram,
            building.whatsapp,
            building.description
        );

        // Passing true includes inactive children, so hidden parts also get colliders and click
        // handlers.
        MeshFilter[] meshFilters =
            importedModel
                .GetComponentsInChildren<MeshFilter>(true);

        int colliderCount = 0;

        foreach (
            MeshFilter meshFilter
            in meshFilters
        )
        {
            if (meshFilter.sharedMesh == null)
                continue;

            // An existing MeshCollider is left as it is and not counted, so colliderCount reports
            // only the colliders added here.
            if (
                meshFilter.gameObject
                    .GetComponent<MeshCollider>()
                == null
            )
            {
                MeshCollider collider =
                    meshFilter.gameObject
                        .AddComponent<MeshCollider>();

                collider.sharedMesh =
                    meshFilter.sharedMesh;

                colliderCount++;
            }

            // Every object with a mesh gets a handler, even when its collider already existed, and
            // all of these handlers point at the same BuildingInfo on the model root.
            BuildingClickHandler handler =
                meshFilter.gameObject
                    .GetComponent<BuildingClickHandler>();

            if (handler == null)
            {
                handler =
                    meshFilter.gameObject
                        .AddComponent<BuildingClickHandler>();
            }

            handler.Setup(info);
        }

        buildingsCreated++;

        Debug.Log(
            "🎉 BUILDING CREATED: " +
            building.building_id +
            " → " +
            plot.name
        );

        Debug.Log(
            "🖱️ CLICK SYSTEM READY: " +
            building.building_id +
            " | Colliders: " +
            colliderCount
        );
    }

    /// <summary>
    /// JsonUtility fills these public fields by exact key name, so the names must match the API's
    /// snake_case keys. Fields that are absent from the JSON keep their default values.
    /// </summary>
    [Serializable]
    public class BuildingAPIResponse
    {
        public bool success;
        public string block;
        public BuildingData[] buildings;
    }

    [Serializable]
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
        public string whatsapp;
        public string website;

        public string description;
        public string image_url;
        public string model_url;
        public string file_path;

        public string building_type;
        public string created_at;

        /// <summary>
        /// Positions arrive as strings, so any numeric use of them would need parsing.
        /// </summary>
        public string position_x;
        public string position_y;
        public string position_z;
    }
}
