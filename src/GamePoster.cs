/*
 * Loads gameSceneName when the object is clicked; unlike GamePortal it stores no return position,
 * and an empty name only logs an error.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GamePoster : MonoBehaviour
{
    [Header("Game")]
    public string gameName = "AA";
    public string gameSceneName = "Game_AA";

    void OnMouseDown()
    {
        Debug.Log("GAME POSTER CLICKED: " + gameName);

        if (string.IsNullOrEmpty(gameSceneName))
        {
            Debug.LogError("GAME SCENE NAME IS EMPTY!");
            return;
        }

        SceneManager.LoadScene(gameSceneName);
    }
}
