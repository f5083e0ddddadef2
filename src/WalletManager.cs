/*
 * Persistent singleton holding the connected wallet, an NFT contract field and a coin count; it
 * also picks the next scene from NFT ownership. The first instance survives scene loads, and later
 * copies destroy themselves. OnWalletConnected, called by WalletConnector, stores the address,
 * hides the connect button and sets the contract field. It then runs LoadUserCoins followed by
 * CheckUserNFTs. OnNFTsChecked takes a comma-separated token list: a null or empty list loads
 * 2_CityExplore. Otherwise the split tokens go into PlayerData.NFTs and 1_NFTGallery loads.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class WalletManager : MonoBehaviour
{
    public static WalletManager Instance;

    [Header("Runtime Data")]
    public string connectedWallet;
    public string currentNFTContract;

    [Header("User Data")]
    public int userCoins;

    [Header("UI")]
    public GameObject connectButtonGO;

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

    // ============================
    // Connect Wallet
    // ============================
    public void Connect()
    {
        Debug.Log("Wallet connection works only in WebGL build");
    }

    // ============================
    // Called From Browser
    // ============================
    public void OnWalletConnected(string address)
    {
        connectedWallet = address;

        Debug.Log("Wallet Connected : " + connectedWallet);

        if (connectButtonGO != null)
        {
            connectButtonGO.SetActive(false);
        }

        currentNFTContract =
            "0xNFT_CONTRACT_ADDRESS_HERE";

        LoadUserCoins();
        CheckUserNFTs();
    }

    // ============================
    // Wallet Error
    // ============================
    public void OnWalletError(string error)
    {
        Debug.LogError("Wallet Error : " + error);
    }

    // ============================
    // CHECK USER NFTs
    // ============================
    public void CheckUserNFTs()
    {
    }

    // ============================
    // CALLED FROM JS
    // ============================
    public void OnNFTsChecked(string tokenIds)
    {
        Debug.Log(
            "NFTs Owned RAW : " + tokenIds
        );

        // NO NFT
        if (string.IsNullOrEmpty(tokenIds))
        {
            Debug.Log("Visitor mode - No NFT");

            SceneManager.LoadScene(
                "2_CityExplore"
            );

            return;
        }

        // HAS NFT
        PlayerData.NFTs =
            tokenIds.Split(',');

        // PlayerData.NFTs is set before the scene loads. Split does no trimming, so "12, 7" stores
        // "12" and " 7".
        SceneManager.LoadScene(
            "1_NFTGallery"
        );
    }

    // ============================
    // Add Coins
    // ============================
    public void AddCoins(int amount)
    {
        // Any int is added, and negative values lower the total: from 0, adding 50 then -20 gives
        // 30. SaveUserCoins runs after every change.
        userCoins += amount;

        Debug.Log(
            "Coins Added : " +
            amount +
            " Total : " +
            userCoins
        );

        SaveUserCoins();
    }

    // ============================
    // Load Coins
    // ============================
    public void LoadUserCoins()
    {
        // Returns early with a log when no wallet is set, which is the case if this runs before
        // OnWalletConnected.
        if (string.IsNullOrEmpty(connectedWallet))
        {
            Debug.Log("Wallet not connected");
            return;
        }

        Debug.Log(
            "Loading coins for wallet : " +
            connectedWallet
        );
    }

    // ============================
    // Save Coins
    // ============================
    public void SaveUserCoins()
    {
        // Like LoadUserCoins, this stops at the empty-wallet check; otherwise it logs the total
        // together with the wallet.
        if (string.IsNullOrEmpty(connectedWallet))
        {
            Debug.Log("No wallet - coins not saved");
            return;
        }

        Debug.Log(
            "Saving Coins : " +
            userCoins +
            " Wallet : " +
            connectedWallet
        );
    }
}
