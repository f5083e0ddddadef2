/*
 * Keeps one persistent manager that carries the player from the city into the game center scene
 * and later sends the game back to the city. EnterGameCenter marks the player to survive the load.
 * A one-shot sceneLoaded handler then moves the player to the object named SpawnPoint and stops
 * its motion. ReturnToCity only loads the city scene and logs when it arrives.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
public class GameSceneManager : MonoBehaviour
{
    public static GameSceneManager Instance;
    [Header("Scenes")]
    public string citySceneName = "SampleScene";
    public string gameCenterSceneName = "GameCenter";
    [Header("Player")]
    public GameObject player;

    void Awake()
    {
        // A newer copy, e.g. from reloading the city scene, replaces the older one and the
        // player that it kept, so only the new scene's player survives.
        if (Instance != null && Instance != this)
        {
            Destroy(Instance.player);
            Destroy(Instance.gameObject);
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }
    public void EnterGameCenter()
    {
        if (player == null)
        {
            Debug.LogError(
                "GAME SCENE MANAGER: Player is NOT assigned!"
            );

            return;
        }
        // Without this the player would be destroyed along with the city scene, and
        // OnGameCenterLoaded would have nothing to move.
        DontDestroyOnLoad(player);

        Debug.Log("PLAYER KEPT FOR GAME CENTER");

        Debug.Log("LOADING GAME CENTER...");

        SceneManager.sceneLoaded += OnGameCenterLoaded;

        SceneManager.LoadScene(gameCenterSceneName);
    }

    private void OnGameCenterLoaded(
        Scene scene,
        LoadSceneMode mode
    )
    {
        // sceneLoaded fires for every load, so other scenes are ignored and the handler stays
        // subscribed until the game center arrives.
        if (scene.name != gameCenterSceneName)
            return;

        SceneManager.sceneLoaded -= OnGameCenterLoaded;

        GameObject spawnPoint =
            GameObject.Find("SpawnPoint");

        // With no SpawnPoint the player keeps the position it had in the city.
        if (spawnPoint == null)
        {
            Debug.LogError(
                "GAME CENTER: SpawnPoint NOT FOUND!"
            );

            return;
        }

        player.transform.position =
            spawnPoint.transform.position;

        player.transform.rotation =
            spawnPoint.transform.rotation;

        Rigidbody rb =
            player.GetComponent<Rigidbody>();

        // Zeroing the velocities stops momentum from before the move from carrying over.
        if (rb != null)
        {
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
        }

        Debug.Log(
            "PLAYER SPAWNED AT GAME CENTER SPAWNPOINT"
        );
    }
    public void ReturnToCity()
    {
        if (player == null)
        {
            Debug.LogError(
                "GAME SCENE MANAGER: Player is NOT available!"
            );

            return;
        }
        // The city scene brings its own player, and its manager replaces this one.
        SceneManager.sceneLoaded += OnCityLoaded;

        SceneManager.LoadScene(citySceneName);
    }
    private void OnCityLoaded(
        Scene scene,
        LoadSceneMode mode
    )
    {
        if (scene.name != citySceneName)
            return;

        SceneManager.sceneLoaded -= OnCityLoaded;

        Debug.Log("PLAYER RETURNED TO CITY");
    }
}
