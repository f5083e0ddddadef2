/*
 * Shows and hides the city generator's child blocks according to which zone the player stands in.
 * The WaitForCity coroutine checks once per frame until the generator is assigned and has at least
 * one child block. It then sets cityReady and runs a forced first pass. After that, Update
 * recomputes the player's zone every frame and rescans the blocks only when that zone changes. A
 * zone spans zoneSizeX by zoneSizeZ generator steps, measured from the generator's startPosition.
 * The public lookups find plots and blocks either by zone coordinates or by their order among the
 * generator's children.
 */
using UnityEngine;

public class CityZoneLoader : MonoBehaviour
{
    [Header("Player / Avatar")]
    public Transform player;

    [Header("City Generator")]
    public CityBlockGenerator cityGenerator;

    [Header("Zone Settings")]
    public int zoneSizeX = 2;
    public int zoneSizeZ = 5;

    [Header("Loading Distance")]
    public int loadDistance = 1;

    
    /// <summary>
    /// Zone of the last pass. The -999 start value is always replaced, because the first call after
    /// the city is ready passes force = true.
    /// </summary>
    private int currentZoneX = -999;
    private int currentZoneZ = -999;

    private bool cityReady = false;

    void Start()
    {
        Debug.Log("CityZoneLoader START");

        StartCoroutine(
            WaitForCity()
        );
    }

    System.Collections.IEnumerator WaitForCity()
    {
        // The city counts as ready as soon as one child exists. Blocks added after that are
        // reached only by a later pass, and a later pass runs only when the player changes zone.
        while (
            cityGenerator == null ||
            cityGenerator.transform.childCount == 0
        )
        {
            yield return null;
        }

        cityReady = true;

        Debug.Log(
            "CityZoneLoader: City Ready | Blocks = " +
            cityGenerator.transform.childCount
        );

        UpdateZones(true);
    }

    void Update()
    {
        if (!cityReady)
        {
            return;
        }

        if (player == null)
        {
            return;
        }

        UpdateZones(false);
    }

    void UpdateZones(bool force)
    {
        Vector3 offset =
            player.position -
            cityGenerator.startPosition;

        // FloorToInt keeps negative offsets in negative zones. For example, with xStep 10 and
        // zoneSizeX 2 a zone is 20 wide: offset.x 35 gives 1.75 and zone 1, while -5 gives -0.25
        // and zone -1 rather than 0.
        int newX =
            Mathf.FloorToInt(
                offset.x /
                (cityGenerator.xStep * zoneSizeX)
            );

        int newZ =
            Mathf.FloorToInt(
                offset.z /
                (cityGenerator.zStep * zoneSizeZ)
            );

        // Unforced calls stop here while the zone is unchanged, so the full child scan runs only
        // on a zone change or on the forced first call.
        if (
            !force &&
            newX == currentZoneX &&
            newZ == currentZoneZ
        )
        {
            return;
        }

        currentZoneX = newX;
        currentZoneZ = newZ;

        Debug.Log(
            "Current Zone: " +
            currentZoneX +
            ", " +
            currentZoneZ
        );

        LoadNearbyZones();
    }

    void LoadNearbyZones()
    {
        int loadedBlocks = 0;
        int unloadedBlocks = 0;

        for (
            int i = 0;
            i < cityGenerator.transform.childCount;
            i++
        )
        {
            Transform plotBlock =
                cityGenerator.transform.GetChild(
                    i
                );

            Vector3 offset =
                plotBlock.position -
                cityGenerator.startPosition;

            // Rounding turns the block's position offset into a whole step index and absorbs small
            // float error, such as 2.9999 becoming 3.
            int blockX =
                Mathf.RoundToInt(
                    offset.x /
                    cityGenerator.xStep
                );

            int blockZ =
                Mathf.RoundToInt(
                    offset.z /
                    cityGenerator.zStep
                );

            // Float division followed by floor matches the player's zone math for negative
            // indices. For example, blockX -1 with zoneSizeX 2 gives -0.5 and zone -1, whereas
            // integer division would give 0.
            int plotBlockZoneX =
                Mathf.FloorToInt(
                    (float)blockX /
                    zoneSizeX
                );

            int plotBlockZoneZ =
                Mathf.FloorToInt(
                    (float)blockZ /
                    zoneSizeZ
                );

            int xDifference =
                Mathf.Abs(
                    plotBlockZoneX -
                    currentZoneX
                );

            int zDifference =
                Mathf.Abs(
                    plotBlockZoneZ -
                    currentZoneZ
                );

            // Blocks load in a square of zones around the player. With loadDistance 1 and current
            // zone (0,0), a block in zone (1,-1) loads and one in zone (2,0) does not.
            bool shouldLoad =
                xDifference <= loadDistance &&
                zDifference <= loadDistance;

            SetPlotBlockState(
                plotBlock,
                shouldLoad
            );

            if (shouldLoad)
            {
                loadedBlocks++;
            }
            else
            {
                unloadedBlocks++;
            }
        }

        Debug.Log(
            "Zones Updated | Loaded Blocks: " +
            loadedBlocks +
            " | Unloaded Blocks: " +
            unloadedBlocks
        );
    }

    void SetPlotBlockState(
        Transform plotBlock,
        bool shouldLoad
    )
    {
        // Unloading only deactivates the block root, so its children keep their own active flags
        // until the block is loaded again.
        if (!shouldLoad)
        {
            plotBlock.gameObject.SetActive(false);
            return;
        }

        plotBlock.gameObject.SetActive(true);

        SetChildActive(
            plotBlock,
            "ways",
            true
        );

        SetChildActive(
            plotBlock,
            "backplat",
            true
        );

        // Plot names run from z01 to z24 because the "00" format pads to two digits, and names
        // that are absent are skipped. Each load re-applies the marker rule: plots flagged with an
        // uploaded building stay hidden, and all others are shown.
        for (
            int i = 1;
            i <= 24;
            i++
        )
        {
            string plotName =
                "z" +
                i.ToString(
                    "00"
                );

            Transform plot =
                plotBlock.Find(
                    plotName
                );

            if (plot == null)
            {
                continue;
            }

            UploadedBuildingMarker marker =
                plot.GetComponent<UploadedBuildingMarker>();

            if (
                marker != null &&
                marker.hasUploadedBuilding
            )
            {
                plot.gameObject.SetActive(false);
            }
            else
            {
                plot.gameObject.SetActive(true);
            }
        }
    }

    void SetChildActive(
        Transform parent,
        string childName,
        bool state
    )
    {
        // A missing child is ignored silently.
        Transform child =
            parent.Find(childName);

        if (child != null)
        {
            child.gameObject.SetActive(state);
        }
    }

    public string GetCurrentZone()
    {
        // Returns "-999, -999" until the first pass has run.
        return currentZoneX + ", " + currentZoneZ;
    }


    /// <summary>
    /// Recomputes each block's zone the same way LoadNearbyZones does. Returns the first block in
    /// the target zone that contains the named plot, and moves on to other blocks in the same zone
    /// when one lacks that plot.
    /// </summary>
    public Transform GetPlotPosition(int targetZoneX, int targetZoneZ, int plotNumber)
{
    for (int i = 0; i < cityGenerator.transform.childCount; i++)
    {
        Transform plotBlock =
            cityGenerator.transform.GetChild(i);

        Vector3 offset =
            plotBlock.position -
            cityGenerator.startPosition;

        int blockX =
            Mathf.RoundToInt(
                offset.x /
                cityGenerator.xStep
            );

        int blockZ =
            Mathf.RoundToInt(
                offset.z /
                cityGenerator.zStep
            );

        int thisZoneX =
            Mathf.FloorToInt(
                (float)blockX / zoneSizeX
            );

        int thisZoneZ =
            Mathf.FloorToInt(
                (float)blockZ / zoneSizeZ
            );

        if (
            thisZoneX == targetZoneX &&
            thisZoneZ == targetZoneZ
        )
        {
            string plotName =
                "z" +
                plotNumber.ToString("00");

            Transform plot =
                plotBlock.Find(plotName);

            if (plot != null)
            {
                return plot;
            }
        }
    }

    Debug.LogWarning(
        "Plot not found"
    );

    return null;
}

/// <summary>
/// zoneNumber here is a 1-based child index, not a zone coordinate: 1 selects child 0. Only that
/// one child is searched. A zero, out-of-range or plot-less match gives null with a warning.
/// </summary>
public Transform GetPlotByZone(
    int zoneNumber,
    int plotNumber
)
{
    int currentZoneNumber = 0;

    for (
        int i = 0;
        i < cityGenerator.transform.childCount;
        i++
    )
    {
        Transform plotBlock =
            cityGenerator.transform.GetChild(i);

        currentZoneNumber++;

        if (currentZoneNumber == zoneNumber)
        {
            string plotName =
                "z" +
                plotNumber.ToString("00");

            Transform plot =
                plotBlock.Find(plotName);

            if (plot != null)
            {
                return plot;
            }
        }
    }

    Debug.LogWarning(
        "Plot not found"
    );

    return null;
}

/// <summary>
/// Uses the same 1-based child index as GetPlotByZone. When no child matches, it returns the
/// player's position instead of signalling failure, so it needs player to be assigned.
/// </summary>
public Vector3 GetZonePosition(
    int zoneNumber
)
{
    int currentZoneNumber = 0;

    for (
        int i = 0;
        i < cityGenerator.transform.childCount;
        i++
    )
    {
        Transform plotBlock =
            cityGenerator.transform.GetChild(i);

        currentZoneNumber++;

        if (currentZoneNumber == zoneNumber)
        {
            return plotBlock.position;
        }
    }

    Debug.LogWarning(
        "Zone not found"
    );

    return player.position;
}

}
