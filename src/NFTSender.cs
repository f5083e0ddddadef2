/*
 * Passes a token id string to a JavaScript function named receiveNFTs in the hosting web page.
 */
using UnityEngine;

public class NFTSender : MonoBehaviour
{
    public void SendNFTsToJS(string tokenIds)
    {
        Debug.Log("Sending NFTs to JS: " + tokenIds);

        Application.ExternalCall("receiveNFTs", tokenIds);
    }
}
