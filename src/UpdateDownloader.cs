/*
 * Downloads an update archive over HTTP into a folder beside the game's data folder and reports
 * progress to an UpdateUI. Awake works out the folder and creates it. StartDownload, normally
 * called by UpdateUI, checks the URL and starts the DownloadUpdate coroutine. The coroutine
 * recreates the folder if needed, deletes any previous archive and streams the response straight
 * to disk. It pushes progress each frame, and on success fills the bar and closes the panel.
 * Failures are logged and end the coroutine; the close and final-progress calls run only on
 * success.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public class UpdateDownloader : MonoBehaviour
{
    [Header("Download Settings")]
    public string downloadFolder = "Updates";

    [Header("UI")]
    public UpdateUI updateUI;

    private string downloadPath;

    /// <summary>
    /// Application.dataPath is the game's data folder, so its parent is the install root. For
    /// example, a data folder at C:/Game/Game_Data gives C:/Game/Updates with the default
    /// downloadFolder.
    /// </summary>
    void Awake()
    {
        string gameRoot =
            Path.GetDirectoryName(Application.dataPath);

        downloadPath =
            Path.Combine(gameRoot, downloadFolder);

        // A failure here is only logged; DownloadUpdate tries to create the folder again before
        // each download.
        try
        {
            if (!Directory.Exists(downloadPath))
            {
                Directory.CreateDirectory(downloadPath);
            }

            Debug.Log("====================================");
            Debug.Log("GAME FOLDER:\n" + gameRoot);
            Debug.Log("UPDATE DOWNLOAD FOLDER:\n" + downloadPath);
            Debug.Log("====================================");
        }
        catch (System.Exception ex)
        {
            Debug.LogError(
                "❌ FAILED TO CREATE UPDATE FOLDER\n" + ex.Message
            );
        }
    }

    public void StartDownload(string downloadURL)
    {
        if (string.IsNullOrEmpty(downloadURL))
        {
            Debug.LogError("❌ DOWNLOAD URL IS EMPTY!");
            return;
        }

        StartCoroutine(DownloadUpdate(downloadURL));
    }

    IEnumerator DownloadUpdate(string downloadURL)
    {
        Debug.Log("⬇ STARTING UPDATE DOWNLOAD");

        // Extra safety check
        if (!Directory.Exists(downloadPath))
        {
            try
            {
                Directory.CreateDirectory(downloadPath);
            }
            catch (System.Exception ex)
            {
                Debug.LogError(
                    "❌ CANNOT CREATE UPDATE FOLDER\n" + ex.Message
                );

                yield break;
            }
        }

        // The file name is fixed, so every download replaces the same archive.
        string filePath =
            Path.Combine(downloadPath, "MetaGlobalExpo_v20.zip");

        Debug.Log("SAVE PATH:\n" + filePath);

        // Delete old file
        if (File.Exists(filePath))
        {
            try
            {
                File.Delete(filePath);
            }
            catch (System.Exception ex)
            {
                Debug.LogError(
                    "❌ CANNOT DELETE OLD UPDATE FILE\n" + ex.Message
                );

                yield break;
            }
        }

        // DownloadHandlerFile writes bytes to disk as they arrive instead of holding the whole
        // archive in memory. Disposing the request at the end of the using block also releases the
        // handler.
        using (UnityWebRequest request =
               UnityWebRequest.Get(downloadURL))
        {
            request.downloadHandler =
                new DownloadHandlerFile(filePath);

            UnityWebRequestAsyncOperation operation =
                request.SendWebRequest();

            // Polling once per frame lets downloadProgress, a fraction from 0 to 1, drive the bar
            // while the request runs.
            while (!operation.isDone)
            {
                float progress =
                    request.downloadProgress;

                if (updateUI != null)
                {
                    updateUI.SetProgress(progress);
                }

                yield return null;
            }

            if (request.result !=
                UnityWebRequest.Result.Success)
            {
                Debug.LogError(
                    "❌ UPDATE DOWNLOAD FAILED\n" +
                    request.error
                );

                yield break;
            }

            if (updateUI != null)
            {
                updateUI.SetProgress(1f);
                updateUI.CloseUpdate();
            }

            Debug.Log("====================================");
            Debug.Log("✅ UPDATE DOWNLOAD COMPLETE");
            Debug.Log("FILE:\n" + filePath);

            // Logging the saved size shows that bytes actually reached disk.
            if (File.Exists(filePath))
            {
                FileInfo info =
                    new FileInfo(filePath);

                Debug.Log(
                    "FILE SIZE: " +
                    info.Length +
                    " bytes"
                );
            }

            Debug.Log("====================================");
        }
    }
}
