/*
 * Switches an account menu between login, register, profile and edit-profile panels, and can hide
 * the outer account panel. Each Show method first hides all four panels and then activates its
 * own, so after any Show call only that one of the four stays active.
 */
using UnityEngine;

public class AccountMenuController : MonoBehaviour
{
	[Header("Account Panels")]
	public GameObject loginPanel;
	public GameObject registerPanel;
	public GameObject profilePanel;
	public GameObject editProfilePanel;

    [Header("Account Main Panel")]
public GameObject accountPanel;


	void Start()
	{

	}

	public void ShowLoginTab()
	{
		HideAllPanels();

		if (loginPanel != null)
		{
			loginPanel.SetActive(true);
		}
	}

	public void ShowRegisterTab()
	{
		HideAllPanels();

		if (registerPanel != null)
		{
			registerPanel.SetActive(true);
		}
	}

	public void ShowProfileTab()
	{
		HideAllPanels();

		if (profilePanel != null)
		{
			profilePanel.SetActive(true);
		}
	}

	public void ShowEditProfileTab()
	{
		HideAllPanels();

		if (editProfilePanel != null)
		{
			editProfilePanel.SetActive(true);
		}
	}

	/// <summary>
	/// Null checks let any panel be left unassigned in the Inspector without errors.
	/// </summary>
	void HideAllPanels()
	{
		if (loginPanel != null)
			loginPanel.SetActive(false);

		if (registerPanel != null)
			registerPanel.SetActive(false);

		if (profilePanel != null)
			profilePanel.SetActive(false);

		if (editProfilePanel != null)
			editProfilePanel.SetActive(false);
	}


	/// <summary>
	/// The four inner panels keep whatever active state they had.
	/// </summary>
	public void CloseAccountPanel()
{
    if (accountPanel != null)
    {
        accountPanel.SetActive(false);
    }
}

}
