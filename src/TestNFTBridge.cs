/*
 * Calls the page's JavaScript receiveNFTs function with a fixed comma-separated list of four
 * tokens.
 */
using UnityEngine;

public class TestNFTBridge : MonoBehaviour
{
    public void TestSendNFTs()
    {
        Application.ExternalCall(
            "receiveNFTs",
            "NFT1,NFT2,NFT3,NFT4"
        );
    }
}
