/*
 * Shows or hides the one assigned panel; both methods need panel to be set.
 */
using UnityEngine;

public class PanelController : MonoBehaviour
{
    public GameObject panel;

    public void OpenPanel()
    {
        panel.SetActive(true);
    }

    public void ClosePanel()
    {
        panel.SetActive(false);
    }
}
