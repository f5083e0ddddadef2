/*
 * Switches the UI from the main menu to the login screens and back. OpenAuthMenu hides the main
 * menu, shows the login panel and hides the register and logged-in panels. CloseAuthMenu hides all
 * three login panels but does not show the main menu again. Any panel left unassigned is skipped.
 */
using UnityEngine;

public class OpenAuthMenuButton : MonoBehaviour
{
    [Header("Main Menu")]
    public GameObject mainMenu;

    [Header("Auth Panels")]
    public GameObject loginPanel;
    public GameObject registerPanel;
    public GameObject loggedInAuthPanel;

    [Header("Auth Manager")]
    public CityAuthManager authManager;

    public void OpenAuthMenu()
    {
        if (mainMenu != null)
        {
            mainMenu.SetActive(false);
        }

        // Login is the only login panel made active, so a register or logged-in panel left open
        // earlier is reset here.
        if (loginPanel != null)
        {
            loginPanel.SetActive(true);
        }

        if (registerPanel != null)
        {
            registerPanel.SetActive(false);
        }

        if (loggedInAuthPanel != null)
        {
            loggedInAuthPanel.SetActive(false);
        }

        Debug.Log("MAIN MENU CLOSED → LOGIN PANEL OPENED");
    }

    public void CloseAuthMenu()
    {
        if (loginPanel != null)
        {
            loginPanel.SetActive(false);
        }

        if (registerPanel != null)
        {
            registerPanel.SetActive(false);
        }

        if (loggedInAuthPanel != null)
        {
            loggedInAuthPanel.SetActive(false);
        }
    }
}
