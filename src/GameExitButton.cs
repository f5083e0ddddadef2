/*
 * Returns from a game scene to the city scene and puts the player back where GamePortal saved
 * them. ExitGame subscribes OnCityLoaded to sceneLoaded before loading. Once the city is the
 * loaded scene, that handler unsubscribes and restores the position and yaw from the GameReturn_
 * PlayerPrefs keys.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameExitButton : MonoBehaviour
{
    [Header("Return Scene")]
    public string citySceneName = "SampleScene";

    /// <summary>
    /// Stops a second press from loading the city again and adding a second handler.
    /// </summary>
    private bool isReturning = false;

    public void ExitGame()
    {
        if (isReturning)
            return;

        isReturning = true;
        Debug.Log("GAME EXIT: Returning to city...");
        SceneManager.sceneLoaded += OnCityLoaded;
        SceneManager.LoadScene(citySceneName);
    }
    private void OnCityLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name != citySceneName)
            return;

        SceneManager.sceneLoaded -= OnCityLoaded;

        RestorePlayerPosition();
    }

    private void RestorePlayerPosition()
    {
        // Only a flag of 1, written by GamePortal, counts as a saved position; it is reset to 0
        // after use so a later city load does not reuse an old spot.
        if (PlayerPrefs.GetInt("GameReturn_Valid", 0) != 1)
        {
            Debug.LogWarning("NO SAVED GAME RETURN POSITION!");
            return;
        }

        GameObject player = GameObject.FindGameObjectWithTag("Player");

        if (player == null)
        {
            Debug.LogError("GAME EXIT: Player NOT FOUND IN CITY!");
            return;
        }

        float x = PlayerPrefs.GetFloat("GameReturn_PosX");
        float y = PlayerPrefs.GetFloat("GameReturn_PosY");
        float z = PlayerPrefs.GetFloat("GameReturn_PosZ");

        float rotY = PlayerPrefs.GetFloat("GameReturn_RotY");

        player.transform.position = new Vector3(x, y, z);
        player.transform.rotation = Quaternion.Euler(0, rotY, 0);
        Rigidbody rb = player.GetComponent<Rigidbody>();
        if (rb != null)
        {
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
        }

        Debug.Log(
            "PLAYER RETURNED TO PREVIOUS POSITION: " +
            player.transform.position
        );

        PlayerPrefs.SetInt("GameReturn_Valid", 0);
        PlayerPrefs.Save();
    }
}
