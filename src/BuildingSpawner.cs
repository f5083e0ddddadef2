/*
 * Places random prefab buildings on the plots of a generated city, as a coroutine spread across
 * frames. WaitForCity waits until the city generator has children and, when a
 * CityBuildingAPIPlacer exists, until it reports plotsReserved, then seeds the random generator
 * and starts SpawnBuildings. SpawnBuildings walks each block's plots, skips reserved ones, and by
 * chance calls CreateBuilding, which instantiates a prefab, rotates it, scales and seats it on the
 * plot through FitBuildingToLand, then adds colliders and a tag. All random draws come from one
 * seeded System.Random, so their order decides the layout.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class BuildingSpawner : MonoBehaviour
{
    [Header("Building Prefabs")]
    public List<GameObject> buildingPrefabs = new List<GameObject>();

    [Header("Spawn Percentage")]
    [Range(0f, 1f)]
    public float buildingPercentage = 0.3f;

    [Header("Building Size")]
    [Range(0.1f, 1f)]
    public float maxGroundUsage = 0.8f;

    [Header("Collider")]
    public bool createColliderIfMissing = true;

    [Header("Random")]
    public int randomSeed = 12345;

    [Header("Performance")]
    public int plotsPerFrame = 5;

    [Header("City")]
    public CityBlockGenerator cityGenerator;

    private System.Random random;

    void Start()
    {
        StartCoroutine(WaitForCity());
    }

    IEnumerator WaitForCity()
    {
        // A city root with no children is treated as not yet generated, so spawning waits frame by
        // frame until blocks appear.
        while (
            cityGenerator == null ||
            cityGenerator.transform.childCount == 0
        )
        {
            yield return null;
        }

        // اگر API Building Placer هنوز ملک‌ها را رزرو نکرده، منتظر می‌مانیم.
        // در آخر پلات‌های APIReserved ساخته نمی‌شوند.
        CityBuildingAPIPlacer apiPlacer = FindObjectOfType<CityBuildingAPIPlacer>();

        if (apiPlacer != null)
        {
            Debug.Log("⏳ BuildingSpawner waiting for API plot reservation...");

            // Without this wait, buildings could be placed on plots the API placer has not yet
            // marked with APIReservedPlot.
            while (!apiPlacer.plotsReserved)
            {
                yield return null;
            }

            Debug.Log("✅ API plots reserved. BuildingSpawner can start.");
        }
        else
        {
            Debug.LogWarning("⚠️ CityBuildingAPIPlacer not found. BuildingSpawner will continue normally.");
        }

        if (cityGenerator == null)
        {
            Debug.LogError("BuildingSpawner: CityGenerator وصل نشده!");
            yield break;
        }

        if (
            buildingPrefabs == null ||
            buildingPrefabs.Count == 0
        )
        {
            Debug.LogError("BuildingSpawner: هیچ Building Prefab اضافه نشده!");
            yield break;
        }

        // The same seed with the same plots and prefab list reproduces the same choices, because
        // every draw comes from this one generator in a fixed order.
        random = new System.Random(randomSeed);

        yield return StartCoroutine(SpawnBuildings());
    }

    IEnumerator SpawnBuildings()
    {
        Transform cityRoot = cityGenerator.transform;

        int totalPlots = 0;
        int buildingsCreated = 0;

        int processedSinceFrame = 0;

        for (int blockIndex = 0;
             blockIndex < cityRoot.childCount;
             blockIndex++)
        {
            Transform plotBlock =
                cityRoot.GetChild(blockIndex);

            // Plots are found by name only, z01 to z24 through ToString("00"); a block missing one
            // of these names just skips that slot.
            for (int plotIndex = 1;
                 plotIndex <= 24;
                 plotIndex++)
            {
                string plotName =
                    "z" + plotIndex.ToString("00");

                Transform land =
                    plotBlock.Find(plotName);

                if (land == null)
                    continue;

                totalPlots++;

                // Never create a normal building on a plot reserved by API.
                APIReservedPlot apiPlot =
                    land.GetComponent<APIReservedPlot>();

                // Reserved plots still count toward the frame budget, but this continue skips the
                // yield check, so the count is checked at the next unreserved plot.
                if (apiPlot != null && apiPlot.reserved)
                {
                    Debug.Log(
                        "⛔ READY BUILDING SKIPPED: " +
                        land.name +
                        " | API RESERVED"
                    );

                    processedSinceFrame++;
                    continue;
                }

                // NextDouble returns a value in [0, 1), so a percentage of 1 builds on every
                // unreserved plot.
                if (random.NextDouble() <= buildingPercentage)
                {
                    CreateBuilding(land);
                    buildingsCreated++;
                }

                processedSinceFrame++;

                if (
                    processedSinceFrame >= plotsPerFrame
                )
                {
                    processedSinceFrame = 0;
                    yield return null;
                }
            }
        }

        Debug.Log(
            "BUILDING SPAWNER FINISHED\n" +
            "Total Plots: " + totalPlots + "\n" +
            "Buildings: " + buildingsCreated + "\n" +
            "Percentage: "
            + (buildingPercentage * 100f) + "%"
        );
    }

    void CreateBuilding(Transform land)
    {
        if (buildingPrefabs.Count == 0)
            return;

        // Next(n) gives an index from 0 to n minus 1; it is drawn before the rotation, which keeps
        // the draw order fixed.
        GameObject prefab =
            buildingPrefabs[
                random.Next(buildingPrefabs.Count)
            ];

        if (prefab == null)
            return;

        GameObject building =
            Instantiate(
                prefab,
                land.position,
                Quaternion.identity
            );
        SetupBuildingAnimations(building);


        building.name = "Building_" + land.name;

        // worldPositionStays true keeps the building at the plot position it was instantiated at
        // while making it a child of the plot.
        building.transform.SetParent(land, true);

        // چرخش
        float randomRotation =
            random.Next(0, 4) * 90f;

        building.transform.rotation =
            Quaternion.Euler(
                0f,
                randomRotation,
                0f
            );

        // تطبیق اندازه و ارتفاع دقیق
        FitBuildingToLand(building, land);

        // Collider
        SetupCollider(building);

        // Tag
        SetBuildingTag(building);
        SetupBuildingAnimations(building);
    }

    /// <summary>
    /// On each Animation component under the building, loops the first state that has a clip, but
    /// only if that clip is legacy; otherwise it logs a warning and leaves the component alone.
    /// </summary>
    void SetupBuildingAnimations(GameObject building)
    {
        if (building == null)
            return;

        Animation[] animations =
            building.GetComponentsInChildren<Animation>(true);

        if (animations == null || animations.Length == 0)
        {
            Debug.Log("🏢 BUILDING ANIMATION: No Animation component found on " + building.name);
            return;
        }

        foreach (Animation anim in animations)
        {
            if (anim == null)
                continue;

            Debug.Log("🎬 Checking Animation Component | Building: " + building.name + " | Object: " + anim.gameObject.name);

            Debug.Log(
                "🔎 ANIMATION COMPONENT | " +
                building.name +
                " | Object: " + anim.gameObject.name +
                " | ClipCount: " + anim.GetClipCount()
            );

            AnimationState playableState = null;

            foreach (AnimationState state in anim)
            {
                if (state == null)
                    continue;

                if (state.clip == null)
                    continue;

                playableState = state;

                Debug.Log(
                    "🎬 CLIP | " +
                    building.name +
                    " | " + state.clip.name +
                    " | Legacy=" + state.clip.legacy +
                    " | Length=" + state.clip.length
                );

                break;
            }

            if (playableState == null)
            {
                Debug.LogWarning(
                    "⚠️ BUILDING ANIMATION: No valid clip found | " +
                    building.name +
                    " | Object: " + anim.gameObject.name
                );

                continue;
            }

            if (!playableState.clip.legacy)
            {
                Debug.LogWarning(
                    "⚠️ BUILDING ANIMATION: Clip is NOT Legacy → " +
                    playableState.clip.name +
                    " | Building: " + building.name
                );

                continue;
            }

            // Loop wrap mode makes the clip repeat instead of stopping after one pass.
            playableState.wrapMode = WrapMode.Loop;

            anim.playAutomatically = true;
            anim.Play(playableState.clip.name);

            Debug.Log(
                "▶️ BUILDING ANIMATION PLAYING | " +
                building.name +
                " | Clip: " + playableState.clip.name
            );
        }
    }


    /// <summary>
    /// Scales the building down so its footprint fits within maxGroundUsage of the plot, then moves
    /// its pivot to the plot's bounds center and raises it so its lowest point sits just above the
    /// plot's top.
    /// </summary>
    void FitBuildingToLand(
        GameObject building,
        Transform land
    )
    {
        Renderer[] buildingRenderers =
            building.GetComponentsInChildren<Renderer>(true);

        if (buildingRenderers.Length == 0)
        {
            Debug.LogWarning(
                "Building Renderer پیدا نشد: " + building.name
            );

            return;
        }

        // Renderer bounds are world-space axis-aligned boxes merged over all child renderers, so
        // after a 90-degree turn width and depth are swapped here.
        Bounds buildingBounds =
            buildingRenderers[0].bounds;

        for (int i = 1; i < buildingRenderers.Length; i++)
        {
            buildingBounds.Encapsulate(
                buildingRenderers[i].bounds
            );
        }

        Renderer landRenderer =
            land.GetComponent<Renderer>();

        // The plot's own renderer is preferred with a child renderer as fallback; with neither,
        // the building keeps its unscaled, unmoved placement.
        if (landRenderer == null)
        {
            landRenderer =
                land.GetComponentInChildren<Renderer>();
        }

        if (landRenderer == null)
        {
            Debug.LogWarning(
                "Renderer زمین پیدا نشد: " + land.name
            );

            return;
        }

        Bounds landBounds = landRenderer.bounds;

        // اندازه زمین موجود
        float maxLandWidth =
            landBounds.size.x * maxGroundUsage;

        float maxLandDepth =
            landBounds.size.z * maxGroundUsage;

        float currentBuildingWidth =
            buildingBounds.size.x;

        float currentBuildingDepth =
            buildingBounds.size.z;

        // Guards the divisions below against zero or negative footprint sizes.
        if (
            currentBuildingWidth <= 0f ||
            currentBuildingDepth <= 0f
        )
        {
            return;
        }

        // محاسبه scale لازم
        float scaleX =
            maxLandWidth / currentBuildingWidth;

        float scaleZ =
            maxLandDepth / currentBuildingDepth;

        // Example: a 20 by 20 plot with usage 0.8 allows 16 by 16; a 32 by 10 building gives
        // scaleX 0.5 and scaleZ 1.6, so 0.5 fits both axes; the cap below then stops small
        // buildings from ever being enlarged.
        float finalScale =
            Mathf.Min(scaleX, scaleZ);

        // جلوگیری از بزرگ شدن
        finalScale = Mathf.Min(
            finalScale,
            1.0f
        );

        // اعمال scale
        building.transform.localScale *= finalScale;

        // محاسبه دوباره bounds
        buildingRenderers =
            building.GetComponentsInChildren<Renderer>(true);

        // Bounds are gathered again because scaling changed them, and the bottom height used below
        // must come from the scaled size.
        buildingBounds =
            buildingRenderers[0].bounds;

        for (int i = 1; i < buildingRenderers.Length; i++)
        {
            buildingBounds.Encapsulate(
                buildingRenderers[i].bounds
            );
        }

        // محاسبه ارتفاع دقیق روی زمین
        Vector3 finalPosition =
            landBounds.center;

        float landTop =
            landBounds.max.y;

        float buildingBottom =
            buildingBounds.min.y;

        float heightDifference =
            landTop - buildingBottom;

        // Shifts by the gap between plot top and building bottom plus a 0.02 lift; with position y
        // 0, bottom -1.2 and plot top 0.5 this gives 0 + 1.7 + 0.02 = 1.72.
        finalPosition.y =
            building.transform.position.y + heightDifference + 0.02f;

        // x and z come from the plot bounds center, so the building's pivot, not its bounds
        // center, is what gets centered.
        building.transform.position =
            finalPosition;
    }

    /// <summary>
    /// Does nothing when createColliderIfMissing is off; otherwise every child mesh gets a
    /// MeshCollider on its own object, and only newly added ones are counted while existing ones
    /// are just re-enabled.
    /// </summary>
    void SetupCollider(
        GameObject building
    )
    {
        if (!createColliderIfMissing)
            return;

        MeshFilter[] meshes =
            building.GetComponentsInChildren<MeshFilter>(true);

        int colliderCount = 0;

        foreach (MeshFilter meshFilter in meshes)
        {
            if (meshFilter.sharedMesh == null)
                continue;

            GameObject child =
                meshFilter.gameObject;

            MeshCollider existing =
                child.GetComponent<MeshCollider>();

            if (existing != null)
            {
                existing.enabled = true;
            }
            else
            {
                MeshCollider col =
                    child.AddComponent<MeshCollider>();

                col.sharedMesh =
                    meshFilter.sharedMesh;

                colliderCount++;
            }
        }

        Debug.Log(
            "Mesh Colliders Added : " + colliderCount + "  |  " + building.name
        );
    }

    void SetBuildingTag(
        GameObject building
    )
    {
        // Unity throws when assigning a tag not defined in the project; the empty catch leaves the
        // building untagged instead of stopping the spawn.
        try
        {
            building.tag = "Building";
        }
        catch
        {
        }
    }
}
