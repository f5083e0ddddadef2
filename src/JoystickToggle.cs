/*
 * Shows and hides a mobile UI object with a button and keeps the button's label in step. The flag
 * starts true, which assumes the UI is visible at start, and it only flips when mobileUI is
 * assigned.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class JoystickToggle : MonoBehaviour
{
    public GameObject mobileUI;
    public Button toggleButton;
    public TMP_Text toggleLabel;

    private bool isVisible = true;

    void Start()
    {
        if (toggleButton != null)
        {
            toggleButton.onClick.AddListener(ToggleJoystick);
        }

        UpdateLabel();
    }

    void ToggleJoystick()
    {
        if (mobileUI != null)
        {
            isVisible = !isVisible;

            mobileUI.SetActive(isVisible);
        }

        UpdateLabel();
    }

    void UpdateLabel()
    {
        if (toggleLabel != null)
        {
            toggleLabel.text = isVisible ? "Hide Joystick" : "Show Joystick";
        }
    }
}
