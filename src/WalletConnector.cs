/*
 * Persistent singleton that records a wallet address and passes it on to WalletManager. The first
 * instance survives scene loads, and later copies destroy themselves. In test mode, ConnectWallet
 * supplies a fixed test address. ReceiveWallet, also reachable from the browser, stores the
 * address and notifies WalletManager if an instance exists.
 */
using UnityEngine;

public class WalletConnector : MonoBehaviour
{
    public static WalletConnector Instance;

    [Header("Wallet Data")]
    public string walletAddress;

    [Header("Test Mode")]
    public bool testMode = true;


    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(this.gameObject);
        }
        else
        {
            Destroy(this.gameObject);
        }
    }

    // ======================
    // Connect
    // ======================
    public void ConnectWallet()
    {
        Debug.Log("Connect Wallet Clicked");

        if (testMode)
        {
            ReceiveWallet("0xTEST_USER_123456");
            return;
        }


    }

    // ======================
    // Called From Browser
    // ======================
    public void ReceiveWallet(string address)
    {
        walletAddress = address;

        Debug.Log("Wallet Connected : " +
                  walletAddress);

        if (WalletManager.Instance != null)
        {
            WalletManager.Instance.OnWalletConnected(walletAddress);
        }
    }
}
