/*
 * An editor-made asset that holds a plot's display text and three links, which PlotUI.Show reads.
 */
using UnityEngine;

[CreateAssetMenu(
    fileName = "PlotData",
    menuName = "Metaverse/Plot Data"
)]
public class PlotData : ScriptableObject
{
    public string plotName;
    public string owner;
    public string address;

    [TextArea]
    public string description;

    public string websiteURL;
    public string instagramURL;
    public string whatsappURL;
}
