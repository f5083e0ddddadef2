/*
 * Tracks the connected wallet address and its server-side coin count, and mirrors both into two
 * text labels and a pair of connect/disconnect buttons. Connecting only opens the QR panel; the
 * address arrives later through OnWalletConnected, which MetaWalletBridge calls once pairing
 * succeeds. That call swaps the buttons, closes the panel and starts a balance fetch. Balance
 * fetches and coin-collect posts are coroutines against apiBaseUrl that parse one shared response
 * shape, and on success they overwrite the stored coin count with the server's figure. An empty
 * walletAddress means "not connected": GetWalletBalance, RefreshBalance and CollectCoin do nothing
 * while it is empty, and DisconnectWallet resets it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using TMPro;

public class CityWalletManager : MonoBehaviour
{
    [Header("Bridge")]
    public MetaWalletBridge walletBridge;
    [Header("QR UI")]
    public WalletQRUI walletQRUI;

    [Header("WordPress")]
    [SerializeField] private string apiBaseUrl = "https://expo-portal.example/wp-json/metapage/v1/";

    [Header("UI")]
    public TMP_Text walletStatus;
    public TMP_Text coinBalance;

    [Header("Buttons")]
    public GameObject connectWalletButton;
    public GameObject disconnectWalletButton;

    /// <summary>
    /// Empty string is the not-connected state checked by every server call in this class.
    /// </summary>
    private string walletAddress = "";
    /// <summary>
    /// Only ever replaced by a server-reported total; it is never incremented locally.
    /// </summary>
    private int coins = 0;

    void Start()
    {
        // Start puts the labels into the disconnected state, but the connect button's visibility
        // is left as set in the scene.
        SetWalletStatus("Wallet: Not Connected");
        SetCoins(0);

        if (disconnectWalletButton != null)
        {
            disconnectWalletButton.SetActive(false);
        }
    }

    // Connect Wallet Button
    public void ConnectWallet()
    {
        Debug.Log("🔐 CONNECT WALLET CLICKED");

        if (walletQRUI == null)
        {
            Debug.LogError("❌ WalletQRUI is not assigned!");
            return;
        }

        // This status text stays until OnWalletConnected or OnWalletError overwrites it.
        SetWalletStatus("Creating secure wallet session...");

        walletQRUI.OpenQR();
    }
    public void OnWalletConnected(string address)
    {
        // A null or empty address is reported as an error, and the stored address and buttons stay
        // as they were.
        if (string.IsNullOrEmpty(address))
        {
            OnWalletError("Empty wallet address");
            return;
        }

        walletAddress = address;

        Debug.Log("✅ TRON Wallet Connected: " + walletAddress);

        SetWalletStatus("Wallet: " + ShortenAddress(walletAddress));

        if (connectWalletButton != null)
        {
            connectWalletButton.SetActive(false);
        }

        if (disconnectWalletButton != null)
        {
            disconnectWalletButton.SetActive(true);
        }

        // ✅ Close QR Panel
        if (walletQRUI != null)
        {
            walletQRUI.CloseQR();
        }

        // Started only after walletAddress is assigned, because GetWalletBalance exits immediately
        // when it is empty.
        StartCoroutine(GetWalletBalance());
    }

    public void OnWalletError(string error)
    {
        Debug.LogError("❌ Wallet Error: " + error);

        // Only the status label changes; the address, buttons and coin count are untouched.
        SetWalletStatus("Wallet Error");
    }

    // GET BALANCE
    IEnumerator GetWalletBalance()
    {
        if (string.IsNullOrEmpty(walletAddress))
        {
            yield break;
        }

        // EscapeURL percent-encodes the address so characters such as & or + cannot break the
        // query string.
        string url =
            apiBaseUrl +
            "wallet/balance?wallet=" +
            UnityWebRequest.EscapeURL(walletAddress);

        Debug.Log("🌐 Getting wallet balance:");
        Debug.Log(url);

        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            request.SetRequestHeader("Accept", "application/json");

            yield return request.SendWebRequest();

            // On a transport or HTTP failure, the displayed coin count is left as it was.
            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("❌ Balance Error: " + request.error);
                yield break;
            }

            string json = request.downloadHandler.text;

            Debug.Log("Wallet API Response: " + json);

            WalletBalanceResponse response =
                JsonUtility.FromJson<WalletBalanceResponse>(json);

            if (response != null && response.success)
            {
                coins = response.coins;

                SetCoins(coins);

                Debug.Log("💰 Coins: " + coins);
            }
            else
            {
                // Only the label is zeroed here; the coins field keeps its previous value.
                SetCoins(0);
            }
        }
    }

    public void RefreshBalance()
    {
        if (!string.IsNullOrEmpty(walletAddress))
        {
            StartCoroutine(GetWalletBalance());
        }
    }

    public void DisconnectWallet()
    {
        // Clearing the address first turns later CollectCoin and RefreshBalance calls into no-ops.
        walletAddress = "";
        coins = 0;

        SetWalletStatus("Wallet: Not Connected");
        SetCoins(0);

        if (connectWalletButton != null)
        {
            connectWalletButton.SetActive(true);
        }

        if (disconnectWalletButton != null)
        {
            disconnectWalletButton.SetActive(false);
        }

        if (walletQRUI != null)
        {
            walletQRUI.CloseQR();
        }

        Debug.Log("🔌 Wallet disconnected");
    }

    void SetWalletStatus(string text)
    {
        if (walletStatus != null)
        {
            walletStatus.text = text;
        }
    }

    void SetCoins(int value)
    {
        if (coinBalance != null)
        {
            coinBalance.text = "Coins: " + value;
        }
    }

    /// <summary>
    /// A 20-character address keeps its first 6 and last 4 characters, giving 6 + "..." + 4 = 13
    /// characters; anything under 12 characters is returned whole.
    /// </summary>
    string ShortenAddress(string address)
    {
        if (address.Length < 12)
        {
            return address;
        }

        return address.Substring(0, 6) + "..." + address.Substring(address.Length - 4);
    }

    public void CollectCoin()
    {
        if (string.IsNullOrEmpty(walletAddress))
        {
            Debug.LogWarning("⚠️ Wallet not connected");
            return;
        }

        // The request carries only the wallet; the server decides the new total, and its reply
        // replaces coins.
        StartCoroutine(SendCoinToServer());
    }

    IEnumerator SendCoinToServer()
    {
        string url = apiBaseUrl + "coins/collect";

        WWWForm form = new WWWForm();
        // WWWForm sends the wallet as a form-url-encoded field named "wallet".
        form.AddField("wallet", walletAddress);

        using (UnityWebRequest request = UnityWebRequest.Post(url, form))
        {
            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("❌ Coin Error: " + request.error);
                yield break;
            }

            string json = request.downloadHandler.text;

            Debug.Log("Coin Collect Response: " + json);

            WalletBalanceResponse response =
                JsonUtility.FromJson<WalletBalanceResponse>(json);

            // An unsuccessful reply changes nothing here, whereas the balance fetch zeroes the
            // label in that case.
            if (response != null && response.success)
            {
                coins = response.coins;

                SetCoins(coins);

                Debug.Log("💰 New Coins: " + coins);
            }
        }
    }

    /// <summary>
    /// JsonUtility fills these public fields by matching JSON keys; wallet is parsed but not read.
    /// </summary>
    [System.Serializable]
    private class WalletBalanceResponse
    {
        public bool success;
        public string wallet;
        public int coins;
    }
}
