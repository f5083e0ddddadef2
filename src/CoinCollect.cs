/*
 * Destroys this pickup the first time a Player-tagged collider enters its trigger, and asks the
 * scene's CityWalletManager to record a collection on the server.
 */
using UnityEngine;

public class CoinCollect : MonoBehaviour
{
    [Header("Coin Value")]
    public int coinValue = 1;

    private bool collected = false;

    private void OnTriggerEnter(Collider other)
    {
        if (collected)
        {
            return;
        }

        if (other.CompareTag("Player"))
        {
            // Set before Destroy, which takes effect at frame end, so a second trigger in the same
            // frame returns early.
            collected = true;

            // The manager is looked up by scene search on each pickup, and the coin is destroyed
            // even if none is found.
            CityWalletManager walletManager =
                FindObjectOfType<CityWalletManager>();

            if (walletManager != null)
            {
                walletManager.CollectCoin();

                Debug.Log("Coin Collected +" + coinValue);
            }
            else
            {
                Debug.LogWarning("CityWalletManager not found");
            }

            Destroy(gameObject);
        }
    }
}
