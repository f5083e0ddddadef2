/*
 * Replaces the current scene with the scene named 2_LandsGallery.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ViewLandsButton : MonoBehaviour
{
    public void OpenLands()
    {
        SceneManager.LoadScene("2_LandsGallery");
    }
}
