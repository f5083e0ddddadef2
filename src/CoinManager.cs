/*
 * Holds a coin total in the most recently awakened instance, reachable through the static
 * Instance, and shows it with a leading space on each AddCoin.
 */
using TMPro;
using UnityEngine;

public class CoinManager : MonoBehaviour
{
    public static CoinManager Instance;
    public int coins = 0;
    public TMP_Text coinText;
    void Awake()
    {
        Instance = this;
    }
    public void AddCoin(int amount)
    {
        coins += amount;
        coinText.text = " " + coins;
    }
}
