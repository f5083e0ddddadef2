/*
 * Holds the text shown for one building: ids, name, owner, social link strings and a description.
 * BuildingClickHandler passes it to BuildingInfoUI.
 */
using UnityEngine;

/// <summary>
/// Stores Building Information
/// Used for Click / Popup / Website / Social Links
/// </summary>
public class BuildingInfo : MonoBehaviour
{
    [Header("Building Data")]

    public string buildingId;

    public string blockId;

    public string buildingName;

    public string ownerName;

    [Header("Social Links")]

    public string website;

    public string instagram;

    public string telegram;

    public string whatsapp;

    [Header("Description")]

    [TextArea(3, 10)]
    public string description;

    // =========================
    // Helper
    // =========================

    public void SetData(
        string id,
        string block,
        string name,
        string owner,
        string web,
        string insta,
        string tele,
        string whats,
        string desc
    )
    {
        // SetData overwrites all nine fields at once. Every parameter is a string, so swapping two
        // arguments still compiles and puts the text in the wrong fields.
        buildingId = id;

        blockId = block;

        buildingName = name;

        ownerName = owner;

        website = web;

        instagram = insta;

        telegram = tele;

        whatsapp = whats;

        description = desc;
    }
}
