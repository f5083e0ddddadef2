/*
 * Collects plot transforms named z01 to z24 from a generated block and picks a random share of
 * them without repeats. It then queries a web API once for each generated block and logs the
 * buildings returned. Start uses Invoke to run BuildPlotList one second later. BuildPlotList fills
 * both lists and then starts LoadAllBuildings, which walks every child block in order, one request
 * at a time. GetBlockID turns a block's name into the ID the API expects. The selected plots are
 * exposed through GetSelectedPlots and play no part in the API scan.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Picks a random share of plots from the first generated block and asks the API which buildings
/// each block holds.
/// </summary>
public class CityBuildingPlacer : MonoBehaviour
{
    [Header("City Generator")]
    public CityBlockGenerator cityGenerator;

    [Range(0f, 1f)]
    [Header("Building Percentage")]
    public float buildingPercentage = 0.20f;

    [Header("API")]
    public string apiURL = "https://expo.example/wp-json/cityblocks/v1/block/buildings?block_id=";

    /// <summary>
    /// Both lists are cleared and refilled on each BuildPlotList run. GetSelectedPlots hands out
    /// the selectedPlots list itself, so callers see it change.
    /// </summary>
    private List<Transform> allPlots = new List<Transform>();
    private List<Transform> selectedPlots = new List<Transform>();

    /// <summary>
    /// Returns an empty list until BuildPlotList has run, about one second after Start.
    /// </summary>
    public List<Transform> GetSelectedPlots()
    {
        return selectedPlots;
    }

    void Start()
    {
        Debug.Log("🏙️ CityBuildingPlacer START");

        if (cityGenerator == null)
        {
            Debug.LogError("❌ CityBlockGenerator is NOT assigned!");
            return;
        }

        // Invoke finds the method by its string name, so renaming BuildPlotList without updating
        // this string silently stops the whole chain.
        Invoke("BuildPlotList", 1f);
    }

    void BuildPlotList()
    {
        allPlots.Clear();
        selectedPlots.Clear();

        // Only child 0 is scanned for plots, so only one block feeds the selection.
        for (int blockIndex = 0; blockIndex < 1; blockIndex++)
        {
            // GetChild throws if the generator has no children yet, so at least one block must
            // exist when this runs.
            Transform block = cityGenerator.transform.GetChild(blockIndex);

            for (int z = 1; z <= 24; z++)
            {
                // Names are zero-padded to two digits, giving z01 through z24. Plots missing from
                // the block are skipped and not counted.
                string zName = "z" + z.ToString("00");
                Transform plot = block.Find(zName);

                if (plot != null)
                {
                    allPlots.Add(plot);
                }
            }
        }

        Debug.Log("🌳 TOTAL PLOTS FOUND: " + allPlots.Count);

        // Mathf.RoundToInt rounds to the nearest integer, with halves going to even. For example,
        // 24 plots at 0.20 gives 4.8, so 5, and 10 plots at 0.25 gives 2.5, so 2. A percentage of
        // 0 selects nothing.
        int plotCountToUse =
            Mathf.RoundToInt(
                allPlots.Count * buildingPercentage
            );

        Debug.Log(
            "🏗️ 20% PLOTS TO USE: "
            +
            plotCountToUse
        );

        List<Transform> shuffled =
            new List<Transform>(allPlots);

        // Each pass draws a random index from a shrinking copy and removes it, so no plot is
        // picked twice. The shuffled.Count guard ends the loop even if the target exceeds the
        // plots found.
        while (
            selectedPlots.Count < plotCountToUse
            &&
            shuffled.Count > 0
        )
        {
            int index =
                Random.Range(
                    0,
                    shuffled.Count
                );

            Transform selected =
                shuffled[index];

            selectedPlots.Add(
                selected
            );

            shuffled.RemoveAt(
                index
            );
        }

        Debug.Log(
            "🎯 SELECTED PLOTS: "
            +
            selectedPlots.Count
        );

        StartCoroutine(
            LoadAllBuildings()
        );
    }

    /// <summary>
    /// Each yield waits for its response before the next block is handled, so requests never
    /// overlap. A failed request logs an error and the loop moves on to the next block.
    /// </summary>
    IEnumerator LoadAllBuildings()
    {
        Debug.Log("📡 START LOADING BUILDINGS FROM API");

        for (
            int i = 0;
            i < cityGenerator.transform.childCount;
            i++
        )
        {
            Transform block =
                cityGenerator.transform.GetChild(i);

            string blockID =
                GetBlockID(block);

            Debug.Log(
                "🔎 BLOCK FOUND: "
                +
                block.name
                +
                " → ID = "
                +
                blockID
            );

            if (
                string.IsNullOrEmpty(
                    blockID
                )
            )
            {
                Debug.LogWarning(
                    "⚠️ Block ID not found: "
                    +
                    block.name
                );

                continue;
            }

            // The ID is URL-escaped and appended directly, because apiURL already ends with the
            // block_id query parameter.
            string url =
                apiURL +
                UnityWebRequest.EscapeURL(
                    blockID
                );

            Debug.Log(
                "📡 Loading: "
                +
                blockID
            );

            UnityWebRequest request =
                UnityWebRequest.Get(
                    url
                );

            yield return request.SendWebRequest();

            if (
                request.result
                ==
                UnityWebRequest.Result.Success
            )
            {
                string json =
                    request
                    .downloadHandler
                    .text;

                Debug.Log(
                    "✅ API RESPONSE: "
                    +
                    blockID
                );

                Debug.Log(
                    json
                );

                BuildingResponse response =
                    JsonUtility
                    .FromJson<
                        BuildingResponse
                    >(json);

                // The success flag is not checked; any parsed response with a buildings array gets
                // listed.
                if (
                    response != null
                    &&
                    response.buildings
                    !=
                    null
                )
                {
                    Debug.Log(
                        "🏢 BUILDINGS FOUND IN "
                        +
                        blockID
                        +
                        ": "
                        +
                        response
                        .buildings
                        .Length
                    );

                    foreach (
                        BuildingData building
                        in response.buildings
                    )
                    {
                        Debug.Log(

                            "🏗️ "
                            +
                            building
                            .building_id

                            +
                            " | "
                            +
                            building
                            .building_name

                            +
                            " | Block: "
                            +
                            building
                            .block_id
                        );
                    }
                }
                else
                {
                    Debug.Log(
                        "ℹ️ No buildings in "
                        +
                        blockID
                    );
                }
            }
            else
            {
                Debug.LogError(
                    "❌ API ERROR "
                    +
                    blockID
                    +
                    ": "
                    +
                    request.error
                );
            }

            // Disposed on both the success and error paths before the next block is requested.
            request.Dispose();
        }

        Debug.Log(
            "🎉 BUILDING API SCAN COMPLETE"
        );
    }

    /// <summary>
    /// Expects a name with at least three underscore-separated parts, where the second and third
    /// are integers. Fewer parts returns null, and non-numeric parts make int.Parse throw. The ID
    /// is row-major and one-based: Block_2_3 with 5 columns gives 2*5+3+1 = 14, formatted as
    /// BLOCK-014. IDs above 999 keep all their digits.
    /// </summary>
    string GetBlockID(
        Transform block
    )
    {
        string[] parts =
            block.name.Split('_');

        if (
            parts.Length
            <
            3
        )
            return null;

        int row =
            int.Parse(
                parts[1]
            );

        int col =
            int.Parse(
                parts[2]
            );

        int id =
            (
                row
                *
                cityGenerator.columns
            )
            +
            col
            +
            1;

        return
            "BLOCK-"
            +
            id.ToString(
                "000"
            );
    }

    /// <summary>
    /// Field names match the JSON keys because JsonUtility maps fields by name.
    /// </summary>
    [System.Serializable]
    public class BuildingResponse
    {
        public bool success;

        public string block;

        public BuildingData[] buildings;
    }

    /// <summary>
    /// Every field, positions included, is held as a string. Only building_id, building_name and
    /// block_id are read in this class.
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
}
