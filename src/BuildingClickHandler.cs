/*
 * Opens the building popup when this object's collider is clicked. The BuildingInfo can be handed
 * over through Setup; if none was given, the first click looks for one on this object or a parent
 * and keeps it. The data then goes to the shared BuildingInfoUI instance, and the click stops with
 * a logged error if either the data or the UI is missing.
 */
using UnityEngine;

public class BuildingClickHandler : MonoBehaviour
{
    private BuildingInfo buildingInfo;

    // =========================
    // Setup
    // =========================

    public void Setup(BuildingInfo info)
    {
        // A null info is stored as well, which leaves the click to search the hierarchy later.
        buildingInfo = info;

        if (buildingInfo == null)
        {
            Debug.LogWarning(
                "⚠️ SETUP: BuildingInfo NULL on " +
                gameObject.name
            );

            return;
        }

        Debug.Log(
            "✅ CLICK HANDLER SETUP: " +
            gameObject.name +
            " → " +
            buildingInfo.buildingId
        );
    }

    // =========================
    // Mouse Click
    // =========================

    void OnMouseDown()
    {
        Debug.Log(
            "🖱️ MOUSE DOWN: " +
            gameObject.name
        );

        // try local
        if (buildingInfo == null)
        {
            // GetComponentInParent checks this object first and then its ancestors, and the result
            // is cached for later clicks.
            buildingInfo =
                GetComponentInParent
                <BuildingInfo>();
        }

        // NO DATA
        if (buildingInfo == null)
        {
            Debug.LogError(
                "❌ BUILDING INFO NOT FOUND!\n" +
                "Clicked Object: " +
                gameObject.name
            );

            return;
        }

        Debug.Log(
            "🏢 BUILDING INFO FOUND: " +
            buildingInfo.buildingId +
            " | " +
            buildingInfo.buildingName
        );

        // UI MISSING
        if (BuildingInfoUI.Instance == null)
        {
            Debug.LogError(
                "❌ BuildingInfoUI.Instance NOT FOUND!"
            );

            return;
        }

        Debug.Log(
            "✅ BuildingInfoUI FOUND"
        );

        BuildingInfoUI.Instance
            .ShowBuilding(
                buildingInfo
            );

        Debug.Log(
            "📋 SHOW BUILDING CALLED: " +
            buildingInfo.buildingId
        );
    }
}
