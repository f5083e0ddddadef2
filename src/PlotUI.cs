/*
 * The single on-screen plot info panel. Awake registers it as the static Instance, which PlotClick
 * uses. Show fills in the four texts and stores the three links used by the open buttons. Show
 * needs the panel and the texts assigned and a non-null data asset.
 */
using UnityEngine;
using TMPro;

public class PlotUI : MonoBehaviour
{
    public static PlotUI Instance;

    public GameObject panel;

    public TextMeshProUGUI titleText;
    public TextMeshProUGUI ownerText;
    public TextMeshProUGUI addressText;
    public TextMeshProUGUI descriptionText;

    string websiteURL;
    string instagramURL;
    string whatsappURL;

    void Awake()
    {
        // If more than one PlotUI wakes up, the last one to run becomes Instance.
        Instance = this;
    }

    public void Show(PlotData data)
    {
        panel.SetActive(true);

        titleText.text = data.plotName;
        ownerText.text = data.owner;
        addressText.text = data.address;
        descriptionText.text = data.description;

        // Each link is kept so the Open buttons use the plot shown last; before any Show, all
        // three are null.
        websiteURL = data.websiteURL;
        instagramURL = data.instagramURL;
        whatsappURL = data.whatsappURL;
    }

    public void OpenWebsite()
    {
        Application.OpenURL(websiteURL);
    }

    public void OpenInstagram()
    {
        Application.OpenURL(instagramURL);
    }

    public void OpenWhatsapp()
    {
        Application.OpenURL(whatsappURL);
    }

    public void ClosePanel()
    {
        panel.SetActive(false);
    }
}
