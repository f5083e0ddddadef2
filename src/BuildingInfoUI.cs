/*
 * Fills a single info panel with the fields of a BuildingInfo and shows or hides it. Awake
 * publishes the component through the static Instance so other scripts can call ShowBuilding
 * without a reference, and Start hides the panel so it begins closed. Every UI reference is
 * null-checked, so any text or button can be left unassigned.
 */
using UnityEngine;
using TMPro;

public class BuildingInfoUI : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; if several copies exist, the one whose Awake runs last is the one kept.
    /// </summary>
    public static BuildingInfoUI Instance;

    [Header("Main Panel")]
    public GameObject panel;

    [Header("Texts")]
    public TMP_Text titleText;
    public TMP_Text buildingIDText;
    public TMP_Text blockText;
    public TMP_Text ownerText;
    public TMP_Text descriptionText;

    [Header("Buttons")]
    public GameObject websiteButton;
    public GameObject instagramButton;
    public GameObject telegramButton;
    public GameObject whatsappButton;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        Hide();
    }

    public void ShowBuilding(BuildingInfo info)
    {
        // A null info only logs a warning and leaves the panel in whatever state it was already
        // in.
        if (info == null)
        {
            Debug.LogWarning("❌ BuildingInfo is NULL");
            return;
        }

        if (panel != null)
        {
            panel.SetActive(true);
        }

        // ۱ عنوان
        if (titleText != null)
        {
            titleText.text = info.buildingName;
        }

        // ۲ ID
        if (buildingIDText != null)
        {
            buildingIDText.text = "Building ID: " + info.buildingId;
        }

        // ۳ بلوک
        if (blockText != null)
        {
            blockText.text = "Block: " + info.blockId;
        }

        // ۴ Owner
        if (ownerText != null)
        {
            // An empty or null owner shows as "Owner: -" rather than a bare label.
            ownerText.text =
                "Owner: " +
                (string.IsNullOrEmpty(info.ownerName)
                ? "-"
                : info.ownerName);
        }

        // ۵ Description
        if (descriptionText != null)
        {
            descriptionText.text =
                string.IsNullOrEmpty(info.description)
                ? ""
                : info.description;
        }

        // ۶ Website
        if (websiteButton != null)
        {
            // Each link button is shown only when its matching link string is non-empty and hidden
            // otherwise, so buttons from a previously shown building do not linger.
            websiteButton.SetActive(
                !string.IsNullOrEmpty(info.website));
        }

        // ۷ Instagram
        if (instagramButton != null)
        {
            instagramButton.SetActive(
                !string.IsNullOrEmpty(info.instagram));
        }

        // ۸ Telegram
        if (telegramButton != null)
        {
            telegramButton.SetActive(
                !string.IsNullOrEmpty(info.telegram));
        }

        // ۹ WhatsApp
        if (whatsappButton != null)
        {
            whatsappButton.SetActive(
                !string.IsNullOrEmpty(info.whatsapp));
        }

        Debug.Log("📋 BUILDING INFO OPENED: " + info.buildingId);
    }

    public void Hide()
    {
        if (panel != null)
        {
            panel.SetActive(false);
        }
    }
}
