/*
 * Waits for the signed-in user's land data from CityAuthManager and places one marker prefab on
 * that land. Start finds the auth manager and schedules CheckMyLand. CheckMyLand schedules itself
 * again while the user is signed out or has no land; once the data arrives it passes it to
 * CreateLandMarker. CreateLandMarker replaces any earlier marker and sizes its LandAreaVisualizer.
 */
using UnityEngine;

public class MyLandManager : MonoBehaviour
{
    [Header("References")]
    public CityAuthManager authManager;

    [Header("Land Marker")]
    public GameObject landMarkerPrefab;

    private GameObject currentLandMarker;

    void Start()
    {
        Debug.Log("MY LAND MANAGER STARTED");

        if (authManager == null)
        {
            authManager = FindObjectOfType<CityAuthManager>();
        }

        if (authManager == null)
        {
            Debug.LogError("MY LAND MANAGER: CityAuthManager NOT FOUND");
            return;
        }

        // Checks every 2 seconds until the user is logged in and the land data has arrived.
        Invoke("CheckMyLand", 2f);
    }

    /// <summary>
    /// Invoke finds this method by its string name, so renaming it breaks the scheduled calls.
    /// Checking stops for good when the auth manager is null or the land data is null, because
    /// those branches do not schedule another call.
    /// </summary>
    void CheckMyLand()
    {
        if (authManager == null)
        {
            Debug.LogError("MY LAND: AUTH MANAGER IS NULL");
            return;
        }

        if (!authManager.IsLoggedIn())
        {
            Debug.LogWarning("MY LAND: USER IS NOT LOGGED IN");
            Invoke("CheckMyLand", 2f);
            return;
        }

        if (!authManager.HasLand())
        {
            Debug.Log("MY LAND: USER DOES NOT HAVE LAND");
            Invoke("CheckMyLand", 2f);
            return;
        }

        CityAuthManager.LandData myLand = authManager.GetMyLandData();

        if (myLand == null)
        {
            Debug.LogError("MY LAND: LAND DATA IS NULL");
            return;
        }

        Debug.Log("=================================");
        Debug.Log("MY LAND FOUND");
        Debug.Log("LAND ID: " + myLand.land_id);
        Debug.Log("BLOCK ID: " + myLand.block_id);
        Debug.Log("STATUS: " + myLand.status);
        Debug.Log("POSITION: " + myLand.pos_x + ", " + myLand.pos_y + ", " + myLand.pos_z);
        Debug.Log("SIZE LIMIT: " + myLand.size_limit);
        Debug.Log("=================================");

        CreateLandMarker(myLand);
    }

    void CreateLandMarker(CityAuthManager.LandData land)
    {
        // The land's stored coordinates are used directly as the world position.
        Vector3 landPosition = new Vector3(
            land.pos_x,
            land.pos_y,
            land.pos_z
        );

        Debug.Log("CREATING LAND MARKER AT: " + landPosition);

        // Without a prefab, only the position is logged and no marker is created.
        if (landMarkerPrefab == null)
        {
            Debug.LogWarning("LAND MARKER PREFAB IS NOT ASSIGNED");
            Debug.Log("LAND POSITION TEST SUCCESS: " + landPosition);
            return;
        }

        // Destroying the previous marker keeps at most one MyLand marker in the scene.
        if (currentLandMarker != null)
        {
            Destroy(currentLandMarker);
        }

        currentLandMarker = Instantiate(
            landMarkerPrefab,
            landPosition,
            Quaternion.identity
        );

        currentLandMarker.name = "MyLand_" + land.land_id;

        LandAreaVisualizer visualizer =
            currentLandMarker.GetComponentInChildren<LandAreaVisualizer>();

        if (visualizer != null)
        {
            // size_limit sets the plot's X and Z scale; SetLandSize turns a value of zero or less
            // into 50.
            visualizer.SetLandSize(land.size_limit);
        }
        else
        {
            Debug.LogWarning("LAND AREA VISUALIZER NOT FOUND");
        }

        Debug.Log("MY LAND MARKER CREATED: " + currentLandMarker.name);
    }
}
