/*
 * Runs a QR-based wallet pairing handshake with a remote bridge service. GetWallet posts to create
 * a session and shows the returned QR URL through WalletQRUI. PollSession then re-queries that
 * session every sessionCheckInterval seconds until it carries a wallet address, which
 * OnWalletReceived passes to CityWalletManager.OnWalletConnected. Three fields are shared by the
 * coroutines: an empty currentSession ends the poll loop, sessionPolling holds the running poll so
 * it can be stopped, and sessionCancelled lets a creation request that finishes after
 * CancelSession drop its result. Start only logs a health check.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class MetaWalletBridge : MonoBehaviour
{
    private const string BASE_URL = "https://expo-portal.example/mp6/walletbridge3";
    private const string HEALTH_URL = "https://expo-portal.example/mp6/walletbridge3/api/health";
    private const string CREATE_SESSION_URL = "https://expo-portal.example/mp6/walletbridge3/api/session/create";
    /// <summary>
    /// Ends with a slash; the escaped session id is appended to form each poll URL.
    /// </summary>
    private const string SESSION_URL = "https://expo-portal.example/mp6/walletbridge3/api/session/";
    [Header("QR UI")]
    public WalletQRUI walletQRUI;

    [Header("Session")]
    public float sessionCheckInterval = 2f;

    [Header("Wallet Manager")]
    public CityWalletManager walletManager;

    private Coroutine sessionPolling;
    private string currentSession = "";
    private bool sessionCancelled;

    private void Start()
    {
        Debug.Log("🔥 WALLET BRIDGE STARTED");

        // The health check only logs its outcome; nothing else waits on it.
        StartCoroutine(TestHealth());
    }

    private IEnumerator TestHealth()
    {
        Debug.Log("🌐 Request:");
        Debug.Log(HEALTH_URL);

        using (UnityWebRequest request = UnityWebRequest.Get(HEALTH_URL))
        {
            // Timeout is in seconds.
            request.timeout = 15;

            yield return request.SendWebRequest();

            Debug.Log("===============================");

            if (request.result == UnityWebRequest.Result.Success)
            {
                Debug.Log("✅ BRIDGE CONNECTION SUCCESS");
                Debug.Log("HTTP STATUS: " + request.responseCode);
                Debug.Log("RESPONSE:");
                Debug.Log(request.downloadHandler.text);
            }
            else
            {
                Debug.LogError("❌ BRIDGE CONNECTION FAILED");
                Debug.LogError("HTTP STATUS: " + request.responseCode);
                Debug.LogError("ERROR: " + request.error);
            }

            Debug.Log("===============================");
        }
    }

    public void GetWallet()
    {
        Debug.Log("🔐 GET_WALLET STARTED");

        // Stopping any earlier poll first keeps at most one poll running per bridge.
        if (sessionPolling != null)
        {
            StopCoroutine(sessionPolling);
            sessionPolling = null;
        }

        // Cleared so the result of the new creation request is not discarded.
        sessionCancelled = false;
        StartCoroutine(CreateWalletSession());
    }

    private IEnumerator CreateWalletSession()
    {
        Debug.Log("🟡 Creating wallet session...");

        // Empty body; the reply is expected to carry the session id and the QR URL.
        using (UnityWebRequest request = UnityWebRequest.Post(CREATE_SESSION_URL, ""))
        {
            request.timeout = 15;
            request.SetRequestHeader("Accept", "application/json");

            yield return request.SendWebRequest();

            // Checked after the await, so a CancelSession during the request drops the response.
            if (sessionCancelled)
            {
                yield break;
            }

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("❌ SESSION CREATE FAILED");
                Debug.LogError("HTTP: " + request.responseCode);
                Debug.LogError(request.error);

                if (walletManager != null)
                {
                    walletManager.OnWalletError("Could not create wallet session");
                }

                yield break;
            }

            string json = request.downloadHandler.text;

            Debug.Log("📦 SESSION RESPONSE:");
            Debug.Log(json);

            SessionResponse response = JsonUtility.FromJson<SessionResponse>(json);

            // An unsuccessful body is only logged: walletManager gets no error and polling does
            // not start.
            if (response == null || !response.success)
            {
                Debug.LogError("❌ Invalid session response");
                yield break;
            }

            currentSession = response.session;

            Debug.Log("✅ SESSION CREATED: " + currentSession);

            Debug.Log("📱 QR URL:");
            Debug.Log(response.qr);

            if (walletQRUI != null)
            {
                walletQRUI.OpenQR();
                // The panel is opened first, then its image is set from the returned URL.
                walletQRUI.SetQRFromURL(response.qr);
            }
            else
            {
                Debug.LogWarning("⚠️ WalletQRUI is not assigned!");
            }

            // Replaces any poll already stored, so only one keeps running.
            if (sessionPolling != null)
            {
                StopCoroutine(sessionPolling);
            }

            sessionPolling = StartCoroutine(PollSession());
        }
    }

    private IEnumerator PollSession()
    {
        Debug.Log("🔄 SESSION POLLING STARTED");

        // OnWalletReceived and CancelSession end this loop by clearing currentSession.
        while (!string.IsNullOrEmpty(currentSession))
        {
            string url = SESSION_URL + UnityWebRequest.EscapeURL(currentSession);

            using (UnityWebRequest request = UnityWebRequest.Get(url))
            {
                request.timeout = 15;
                request.SetRequestHeader("Accept", "application/json");

                yield return request.SendWebRequest();

                // A failed check is logged and retried after the interval, with no cap on
                // attempts.
                if (request.result == UnityWebRequest.Result.Success)
                {
                    string json = request.downloadHandler.text;

                    Debug.Log("📡 SESSION STATUS:");
                    Debug.Log(json);

                    SessionStatusResponse response =
                        JsonUtility.FromJson<SessionStatusResponse>(json);

                    // A successful reply without a wallet keeps the loop polling.
                    if (response != null &&
                        response.success &&
                        !string.IsNullOrEmpty(response.wallet))
                    {
                        Debug.Log("🎉 WALLET RECEIVED!");
                        Debug.Log(response.wallet);

                        // OnWalletReceived stops sessionPolling, which is this coroutine; the
                        // yield break ends it in any case.
                        OnWalletReceived(response.wallet);

                        yield break;
                    }
                }
                else
                {
                    Debug.LogWarning("⚠️ Session check failed: " + request.error);
                }
            }

            yield return new WaitForSeconds(sessionCheckInterval);
        }
    }

    private void OnWalletReceived(string address)
    {
        Debug.Log("================================");
        Debug.Log("🎉 WALLET CONNECTED");
        Debug.Log("ADDRESS: " + address);
        Debug.Log("================================");

        // Clearing the session also makes the poll loop condition false.
        currentSession = "";

        if (sessionPolling != null)
        {
            StopCoroutine(sessionPolling);
            sessionPolling = null;
        }

        if (walletQRUI != null)
        {
            walletQRUI.SetStatus("Wallet connected successfully!");
            walletQRUI.CloseQR();
        }

        if (walletManager != null)
        {
            // CityWalletManager.OnWalletConnected also closes the QR panel and then fetches the
            // balance.
            walletManager.OnWalletConnected(address);
        }
    }

    public void CancelSession()
    {
        Debug.Log("❌ WALLET SESSION CANCELLED");

        // Catches a creation request that is still in flight, which checks this flag once it
        // completes.
        sessionCancelled = true;
        currentSession = "";

        if (sessionPolling != null)
        {
            StopCoroutine(sessionPolling);
            sessionPolling = null;
        }

        if (walletQRUI != null)
        {
            walletQRUI.CloseQR();
        }
    }

    /// <summary>
    /// JsonUtility needs Serializable classes with public fields named like the JSON keys.
    /// </summary>
    [Serializable]
    private class SessionResponse
    {
        public bool success;
        public string session;
        public string qr;
    }

    [Serializable]
    private class SessionStatusResponse
    {
        public bool success;
        public string session;
        public string wallet;
    }
}
