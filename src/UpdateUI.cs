/*
 * Shows an update prompt and passes the user's choice on to an UpdateDownloader. ShowUpdate stores
 * the download URL, opens the panel and fills in the version and message. It also resets progress
 * and hides the Later button when the update is mandatory. StartUpdate, meant for the update
 * button, hands the stored URL to the downloader, which then calls SetProgress and CloseUpdate
 * back. Every UI reference is null-checked, so unassigned fields are skipped.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UpdateUI : MonoBehaviour
{
    private string currentDownloadURL;

    [Header("Panel")]
    public GameObject updatePanel;

    [Header("Texts")]
    public TMP_Text titleText;
    public TMP_Text versionText;
    public TMP_Text messageText;
    public TMP_Text progressText;

    [Header("Progress")]
    public Slider progressBar;

    [Header("Buttons")]
    public Button updateButton;
    public Button laterButton;

    public UpdateDownloader downloader;

    /// <summary>
    /// The panel starts hidden until ShowUpdate opens it.
    /// </summary>
    void Start()
    {
        if (updatePanel != null)
        {
            updatePanel.SetActive(false);
        }

        if (progressBar != null)
        {
            progressBar.value = 0f;
        }

        if (progressText != null)
        {
            progressText.text = "";
        }
    }

    public void ShowUpdate(
    string version,
    string message,
    bool mandatory,
    string downloadURL
)
    {
        currentDownloadURL = downloadURL;

        if (updatePanel != null)
        {
            updatePanel.SetActive(true);
        }

        if (versionText != null)
        {
            versionText.text =
                "Version " + version;
        }

        if (messageText != null)
        {
            messageText.text = message;
        }

        if (progressBar != null)
        {
            progressBar.value = 0f;
        }

        if (progressText != null)
        {
            progressText.text = "";
        }

        if (laterButton != null)
        {
            laterButton.gameObject.SetActive(!mandatory);
        }
    }

    public void CloseUpdate()
    {
        if (updatePanel != null)
        {
            updatePanel.SetActive(false);
        }
    }

    /// <summary>
    /// Expects a fraction from 0 to 1: 0.456 sets the bar to 0.456 and the text to 46%.
    /// </summary>
    public void SetProgress(float progress)
    {
        if (progressBar != null)
        {
            progressBar.value = progress;
        }

        if (progressText != null)
        {
            progressText.text =
                Mathf.RoundToInt(progress * 100f).ToString() + "%";
        }
    }

    /// <summary>
    /// Nothing is downloaded until ShowUpdate has stored a non-empty URL.
    /// </summary>
    public void StartUpdate()
    {
        if (downloader == null)
        {
            Debug.LogError("❌ UPDATE DOWNLOADER IS NOT ASSIGNED!");
            return;
        }

        if (string.IsNullOrEmpty(currentDownloadURL))
        {
            Debug.LogError("❌ DOWNLOAD URL IS EMPTY!");
            return;
        }

        downloader.StartDownload(currentDownloadURL);
    }
}
