/*
 * Hooks a button that shows and hides the cinema menu; the menu starts hidden and each click flips
 * its state.
 */
using UnityEngine;
using UnityEngine.UI;

public class CinemaMenuToggle : MonoBehaviour
{
    public GameObject cinemaMenu;
    public Button toggleButton;

    private bool menuOpen = false;

    void Start()
    {
        menuOpen = false;

        cinemaMenu.SetActive(false);

        toggleButton.onClick.AddListener(ToggleMenu);
    }

    public void ToggleMenu()
    {
        menuOpen = !menuOpen;

        cinemaMenu.SetActive(menuOpen);
    }
}
