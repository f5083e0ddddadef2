/*
 * Sends the player back to the city scene named in citySceneName when ExitGame is called, at most
 * once per instance.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class AAGameManager : MonoBehaviour
{
    private bool isExiting = false;
    [Header("Game Settings")]
    public string citySceneName = "SampleScene";

    // =========================
    // BACK TO CITY
    // =========================

    public void ExitGame()
    {
        // Repeated clicks return here, so the load is requested once.
        if (isExiting)
            return;

        isExiting = true;

        Debug.Log("AA GAME: Returning to MetaGlobal City...");

        SceneManager.LoadScene(citySceneName);
    }
}
