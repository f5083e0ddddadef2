/*
 * Keeps the player's coin balance in step with a server and shows it in a text field. One instance
 * survives scene loads as the static Instance. It reads the login token from PlayerPrefs, loads
 * the balance once a token appears, and posts collect requests that return the new balance. The
 * server's number replaces the local coins value rather than being added to it. A collecting flag
 * allows only one collect request at a time, and every collect path reports its outcome through
 * the optional callback.
 */
using System;
using System.Text;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using TMPro;

public class CityCoinManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake. Later copies destroy their own GameObject, so this field
    /// always points at the surviving instance.
    /// </summary>
    public static CityCoinManager Instance;

    [SerializeField]
    [Header("API")]
    private string apiBaseUrl = "https://city.example/wp-json/metacity/v1/";

    private string authToken = "";

    [Header("UI")]
    public TMP_Text coinText;

    [Header("Current Balance")]
    public int coins;

    /// <summary>
    /// True while a collect coroutine runs. It is cleared on each exit path before the callback is
    /// invoked.
    /// </summary>
    private bool collecting;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        Debug.Log("=================================");
        Debug.Log("CITY COIN MANAGER STARTED");
        Debug.Log("=================================");

        RefreshAuthToken();
    }

    private void Start()
    {
        StartCoroutine(WaitForLoginAndLoadCoins());
    }

    /// <summary>
    /// Waits one second and checks once, then polls once a second. Elapsed counts loop passes, so
    /// 30 checks after the first span about 31 seconds of scaled game time before the warning. When
    /// a token appears it starts one balance load and stops.
    /// </summary>
    private IEnumerator WaitForLoginAndLoadCoins()
    {
        yield return new WaitForSeconds(1f);

        RefreshAuthToken();

        if (!string.IsNullOrEmpty(authToken))
        {
            Debug.Log("CITY COIN: Token found. Loading balance...");
            StartCoroutine(LoadCoinBalance());
            yield break;
        }

        Debug.Log("CITY COIN: Waiting for CityAuthToken...");

        float timeout = 30f;
        float elapsed = 0f;

        while (elapsed < timeout)
        {
            RefreshAuthToken();

            if (!string.IsNullOrEmpty(authToken))
            {
                Debug.Log("CITY COIN: Login token detected!");
                StartCoroutine(LoadCoinBalance());
                yield break;
            }

            yield return new WaitForSeconds(1f);
            elapsed += 1f;
        }

        Debug.LogWarning("CITY COIN: No CityAuthToken detected after 30 seconds.");
    }

    /// <summary>
    /// Only whether a token exists is logged, never the token itself.
    /// </summary>
    private void RefreshAuthToken()
    {
        authToken = PlayerPrefs.GetString("CityAuthToken", "");

        Debug.Log(
            "CITY COIN: Auth Token Exists = " +
            (!string.IsNullOrEmpty(authToken)).ToString()
        );
    }

    /// <summary>
    /// Public entry point for reloading the balance. The token is checked here and again in
    /// LoadCoinBalance, so a token removed between the two still stops the request.
    /// </summary>
    public void LoadBalance()
    {
        RefreshAuthToken();

        if (string.IsNullOrEmpty(authToken))
        {
            Debug.LogWarning("CITY COIN: Cannot load balance. No CityAuthToken.");
            return;
        }

        StartCoroutine(LoadCoinBalance());
    }

    private IEnumerator LoadCoinBalance()
    {
        RefreshAuthToken();

        if (string.IsNullOrEmpty(authToken))
        {
            yield break;
        }

        string url = apiBaseUrl + "coins/balance";

        Debug.Log("CITY COIN BALANCE REQUEST: " + url);

        // The using block disposes the request on every exit, including each yield break inside
        // it.
        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            request.SetRequestHeader("Authorization", "Bearer " + authToken);
            request.SetRequestHeader("Accept", "application/json");

            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError(
                    "CITY COIN BALANCE ERROR: " +
                    request.error +
                    " | HTTP: " +
                    request.responseCode
                );

                Debug.LogError(
                    "CITY COIN BALANCE RESPONSE: " +
                    request.downloadHandler.text
                );

                yield break;
            }

            string json = request.downloadHandler.text;

            Debug.Log("CITY COIN BALANCE RESPONSE: " + json);

            CoinBalanceResponse response = null;

            try
            {
                response = JsonUtility.FromJson<CoinBalanceResponse>(json);
            }
            catch (Exception e)
            {
                Debug.LogError("CITY COIN BALANCE JSON ERROR: " + e.Message);
                yield break;
            }

            if (response != null && response.success)
            {
                // A success response with no coins key leaves coins at JsonUtility's default of 0.
                coins = response.coins;
                UpdateCoinUI();

                Debug.Log("CITY COIN BALANCE LOADED: " + coins);
            }
            else
            {
                Debug.LogWarning("CITY COIN: Balance response was not successful.");
            }
        }
    }

    /// <summary>
    /// The callback receives false without any request when there is no token or a collect is
    /// already running. Otherwise it is called when the request finishes.
    /// </summary>
    public void CollectCoin(Action<bool> resultCallback = null)
    {
        RefreshAuthToken();

        if (string.IsNullOrEmpty(authToken))
        {
            Debug.LogWarning("CITY COIN: Cannot collect. No CityAuthToken.");
            resultCallback?.Invoke(false);
            return;
        }

        if (collecting)
        {
            Debug.LogWarning("CITY COIN: Collection request already running.");
            resultCallback?.Invoke(false);
            return;
        }

        StartCoroutine(CollectCoinRequest(resultCallback));
    }

    private IEnumerator CollectCoinRequest(Action<bool> resultCallback)
    {
        // StartCoroutine runs this body up to its first yield at once, so a second CollectCoin in
        // the same frame already sees the flag set.
        collecting = true;

        string url = apiBaseUrl + "coins/collect";

        Debug.Log("CITY COIN COLLECT REQUEST: " + url);

        using (UnityWebRequest request = new UnityWebRequest(url, "POST"))
        {
            // An empty JSON object is the whole body; the Bearer header is the only
            // caller-specific data in this request.
            byte[] bodyRaw = Encoding.UTF8.GetBytes("{}");

            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();

            request.SetRequestHeader("Authorization", "Bearer " + authToken);
            request.SetRequestHeader("Content-Type", "application/json");
            request.SetRequestHeader("Accept", "application/json");

            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError(
                    "CITY COIN COLLECT ERROR: " +
                    request.error +
                    " | HTTP: " +
                    request.responseCode
                );

                Debug.LogError(
                    "CITY COIN COLLECT RESPONSE: " +
                    request.downloadHandler.text
                );

                collecting = false;
                resultCallback?.Invoke(false);
                yield break;
            }

            string json = request.downloadHandler.text;

            Debug.Log("CITY COIN COLLECT RESPONSE: " + json);

            CoinCollectResponse response = null;

            try
            {
                response = JsonUtility.FromJson<CoinCollectResponse>(json);
            }
            catch (Exception e)
            {
                Debug.LogError("CITY COIN COLLECT JSON ERROR: " + e.Message);
                collecting = false;
                resultCallback?.Invoke(false);
                yield break;
            }

            if (response != null && response.success)
            {
                coins = response.coins;
                UpdateCoinUI();

                Debug.Log("=================================");
                Debug.Log("CITY COIN COLLECT SUCCESS!");
                Debug.Log("NEW BALANCE: " + coins);
                Debug.Log("=================================");
            }
            else
            {
                Debug.LogWarning("CITY COIN: Server did not confirm collection.");
            }

            collecting = false;
            // Reports true only for a parsed response with success set. An unconfirmed collection
            // reports false even though the HTTP call succeeded.
            resultCallback?.Invoke(response != null && response.success);
        }
    }

    private void UpdateCoinUI()
    {
        if (coinText != null)
        {
            // A space is added before the number, so 42 shows as " 42".
            coinText.text = " " + coins.ToString();
        }
    }

    /// <summary>
    /// Fields map to JSON keys by name; user_id is parsed but not read here.
    /// </summary>
    [Serializable]
    private class CoinBalanceResponse
    {
        public bool success;
        public int user_id;
        public int coins;
    }

    [Serializable]
    private class CoinCollectResponse
    {
        public bool success;
        public string message;
        public int user_id;
        public int coins;
    }
}
