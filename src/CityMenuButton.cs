/*
 * Loads the scene named 1_CityMenu, replacing the current scene, when OpenMenu is called.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class CityMenuButton : MonoBehaviour
{
    public void OpenMenu()
    {
        SceneManager.LoadScene("1_CityMenu");
    }
}
