/*
 * When this object's collider is clicked, stores the player's position and yaw in PlayerPrefs,
 * marks them valid for GameExitButton and loads gameSceneName.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GamePortal : MonoBehaviour
{
    [Header("Game Information")]
    public string gameID = "AA_001";
    public string gameName = "AA";

    public string gameSceneName = "Game_AA";

    void OnMouseDown()
    {
        Debug.Log("GAME POSTER CLICKED: " + gameName);

        GameObject player =
            GameObject.FindGameObjectWithTag("Player");

        if (player == null)
        {
            Debug.LogError("GAME PORTAL: Player NOT FOUND!");
            return;
        }

        PlayerPrefs.SetFloat(
            "GameReturn_PosX",
            player.transform.position.x
        );

        PlayerPrefs.SetFloat(
            "GameReturn_PosY",
            player.transform.position.y
        );

        PlayerPrefs.SetFloat(
            "GameReturn_PosZ",
            player.transform.position.z
        );

        // Only the yaw is stored, so the player comes back upright with pitch and roll at zero.
        PlayerPrefs.SetFloat(
            "GameReturn_RotY",
            player.transform.eulerAngles.y
        );

        PlayerPrefs.SetInt("GameReturn_Valid", 1);

        PlayerPrefs.Save();

        Debug.Log(
            "PLAYER POSITION SAVED: " +
            player.transform.position
        );

        // The position is saved before this check, so an empty scene name leaves a valid return
        // position behind but loads nothing.
        if (string.IsNullOrEmpty(gameSceneName))
        {
            Debug.LogError("GAME SCENE NAME IS EMPTY!");
            return;
        }

        SceneManager.LoadScene(gameSceneName);
    }
}
