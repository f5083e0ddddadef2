using UnityEngine;

/// <summary>
/// Shows the assigned UI on Awake on a mobile platform and hides it elsewhere.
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

        mobileJoystickUI.SetActive(Application.isMobilePlatform);
    }
}
