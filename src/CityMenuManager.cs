/*
 * Each ToggleMenu call flips the assigned canvas between shown and hidden and logs the click.
 */
using UnityEngine;

public class CityMenuManager : MonoBehaviour
{
    public GameObject menuCanvas;

    public void ToggleMenu()
    {
        Debug.Log("MENU CLICKED");

        menuCanvas.SetActive(
            !menuCanvas.activeSelf
        );
    }
}
