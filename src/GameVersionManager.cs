/*
 * Checks once at startup whether a newer build exists. It downloads a JSON file from versionUrl,
 * reads it into UpdateInfo and compares the server version numerically with currentVersion. For a
 * newer version it logs the details and passes them to the assigned UpdateUI. A failed request or
 * a null parse only logs a warning, and an equal or older server version counts as up to date.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class GameVersionManager : MonoBehaviour
{
    [Header("Current Game Version")]
    public string currentVersion = "19.0.0";

    [Header("Update Server")]
    public string versionUrl =
        "https://updates.example/updates/windows/version.json";
        
    public UpdateUI updateUI;

    /// <summary>
    /// JsonUtility fills fields by matching names, so the JSON keys must be exactly version,
    /// download_url, mandatory and message; missing keys leave the defaults of null or false.
    /// </summary>
    [System.Serializable]
    public class UpdateInfo
    {
        public string version;
        public string download_url;
        public bool mandatory;
        public string message;
    }

    void Start()
    {
        Debug.Log("GAME VERSION = " + currentVersion);

        StartCoroutine(CheckForUpdate());
    }

    IEnumerator CheckForUpdate()
    {
        Debug.Log("🔎 CHECKING FOR GAME UPDATE...");

        // The using block disposes the request on every exit, including the yield break paths,
        // because leaving an iterator runs its finally blocks.
        using (UnityWebRequest request =
               UnityWebRequest.Get(versionUrl))
        {
            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogWarning(
                    "⚠ UPDATE CHECK FAILED\n" +
                    request.error
                );

                yield break;
            }

            string json = request.downloadHandler.text;

            Debug.Log(
                "📥 UPDATE SERVER RESPONSE:\n" + json
            );

            UpdateInfo updateInfo =
                JsonUtility.FromJson<UpdateInfo>(json);

            if (updateInfo == null)
            {
                Debug.LogWarning(
                    "⚠ INVALID UPDATE JSON"
                );

                yield break;
            }

            Debug.Log(
                "CURRENT VERSION: " +
                currentVersion +
                "\nSERVER VERSION: " +
                updateInfo.version
            );

            if (IsNewerVersion(
                    updateInfo.version,
                    currentVersion))
            {
                Debug.Log(
                    "🚀 NEW UPDATE AVAILABLE!\nVERSION: " +
                    updateInfo.version
                );

                OnUpdateAvailable(updateInfo);
            }
            else
            {
                Debug.Log(
                    "✅ GAME IS UP TO DATE"
                );
            }
        }
    }

    /// <summary>
    /// System.Version compares each dot-separated part as a number, so 19.0.10 is newer than 19.0.9
    /// although a string comparison would say otherwise; equal versions return false.
    /// </summary>
    bool IsNewerVersion(
        string serverVersion,
        string localVersion)
    {
        System.Version server =
            new System.Version(serverVersion);

        System.Version local =
            new System.Version(localVersion);

        return server > local;
    }

    void OnUpdateAvailable(UpdateInfo updateInfo)
    {
        Debug.Log("====================================");
        Debug.Log("🔥 UPDATE AVAILABLE");

        Debug.Log("NEW VERSION: " + updateInfo.version);
        Debug.Log("DOWNLOAD URL: " + updateInfo.download_url);
        Debug.Log("MANDATORY: " + updateInfo.mandatory);
        Debug.Log("MESSAGE: " + updateInfo.message);

        Debug.Log("====================================");
        // Without an UpdateUI the update is only logged; ShowUpdate takes the version, message,
        // mandatory flag and URL in that order.
        if (updateUI != null)
        {
            updateUI.ShowUpdate(
                updateInfo.version,
                updateInfo.message,
                updateInfo.mandatory,
                updateInfo.download_url
            );
        }

        Debug.Log("====================================");
        Debug.Log("🔥 UPDATE AVAILABLE");

        Debug.Log(
            "NEW VERSION: " +
            updateInfo.version
        );

        Debug.Log(
            "DOWNLOAD URL: " +
            updateInfo.download_url
        );

        Debug.Log(
            "MANDATORY: " +
            updateInfo.mandatory
        );

        Debug.Log(
            "MESSAGE: " +
            updateInfo.message
        );

        Debug.Log("====================================");
    }
}
