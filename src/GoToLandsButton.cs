/*
 * Loads the scene named 1_NFTGallery in place of the current one when GoToLands is called.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GoToLandsButton : MonoBehaviour
{
    public void GoToLands()
    {
        SceneManager.LoadScene("1_NFTGallery");
    }
}
