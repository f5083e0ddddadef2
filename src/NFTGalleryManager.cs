/*
 * Lists the player's NFT token ids as buttons and stores the tapped one in
 * PlayerData.SelectedToken. Selecting an id reveals the build and teleport buttons, which load
 * other scenes by name.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class NFTGalleryManager : MonoBehaviour
{
    public Transform contentParent;     // الـ Content في Scroll View
    public GameObject nftButtonPrefab;  // الزر اللي هيتكرر

    public Button buildButton;
    public Button teleportButton;

    private string selectedTokenId;

    void Start()
    {
        LoadNFTs();
    }

    void LoadNFTs()
    {
        foreach (string tokenId in PlayerData.NFTs)
        {
            GameObject go = Instantiate(nftButtonPrefab, contentParent);

            Text label = go.GetComponentInChildren<Text>();
            label.text = "Land #" + tokenId;

            // The foreach variable is new in each iteration, so every button's lambda captures its
            // own tokenId.
            go.GetComponent<Button>().onClick.AddListener(() => {
                SelectNFT(tokenId);
            });
        }
    }

    void SelectNFT(string tokenId)
    {
        selectedTokenId = tokenId;
        // Also stored on PlayerData so that scenes loaded afterwards can read the selection.
        PlayerData.SelectedToken = tokenId;

        buildButton.gameObject.SetActive(true);
        teleportButton.gameObject.SetActive(true);

        Debug.Log("Selected NFT: " + tokenId);
    }

    public void OnBuild()
    {
        Debug.Log("Build on Land " + selectedTokenId);
        // Scene names must match scenes included in the build settings.
        SceneManager.LoadScene("3_BuildScene");
    }

    public void OnTeleport()
    {
        Debug.Log("Teleport to Land " + selectedTokenId);
        SceneManager.LoadScene("2_CityExplore");
    }
}
