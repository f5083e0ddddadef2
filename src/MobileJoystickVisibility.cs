using UnityEngine;

/// <summary>
/// Always hides the assigned UI on Awake; there is no platform check here.
/// </summary>
public class MobileJoystickVisibility : MonoBehaviour
{
    [Header("UI shown only on Android")]
    [SerializeField] private GameObject mobileJoystickUI;

    private void Awake()
    {
        if (mobileJoystickUI == null)
        {
            Debug.LogWarning("Mobile Joystick UI is not assigned!");
            return;
        }

        mobileJoystickUI.SetActive(false);
    }
}
