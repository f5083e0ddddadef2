/*
 * Scatters coinCount prefab copies around the player once at start and names them Coin_1 onward; a
 * missing prefab or player only logs an error, and nothing is spawned.
 */
using UnityEngine;

public class CoinSpawner : MonoBehaviour
{
    public GameObject coinPrefab;
    public Transform player;

    public int coinCount = 100;

    public float spawnRadius = 100f;
    public float coinHeight = 5f;

    void Start()
    {
        Debug.Log("Spawner Started");

        if (coinPrefab == null)
        {
            Debug.LogError("Coin Prefab مشخص نشده!");
            return;
        }

        if (player == null)
        {
            Debug.LogError("Player مشخص نشده!");
            return;
        }

        for (int i = 0; i < coinCount; i++)
        {
            // The random square spans spawnRadius on either side of the player: at radius 100 and
            // player x = 10, x falls between -90 and 110, while y is always the player's y plus
            // coinHeight.
            Vector3 randomOffset = new Vector3(
                Random.Range(-spawnRadius, spawnRadius),
                coinHeight,
                Random.Range(-spawnRadius, spawnRadius)
            );

            Vector3 spawnPos = player.position + randomOffset;

            GameObject coin = Instantiate(
                coinPrefab,
                spawnPos,
                coinPrefab.transform.rotation
            );

            coin.name = "Coin_" + (i + 1);
        }
    }
}
