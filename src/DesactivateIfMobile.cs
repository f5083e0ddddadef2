/*
 * Deactivates its GameObject whenever it is enabled on a mobile platform.
 */
using UnityEngine;

public class DesactivateIfMobile : MonoBehaviour
{

	private void OnEnable()
	{

		if (Application.isMobilePlatform)
		{
			gameObject.SetActive(false);
		}

	}

}
