/*
 * Spins and bobs a coin, and when an object tagged Player touches it asks CityCoinManager.Instance
 * to collect it; the coin destroys itself only if the callback reports success.
 */
using UnityEngine;
public class Coin : MonoBehaviour
{
    public int value = 1;
    private Vector3 startPos;
    private bool collecting;
    void Start()
    {
        startPos = transform.position;
    }
    void Update()
    {
        transform.Rotate(0, -90 * Time.deltaTime, 0);
        // The offset swings between -0.25 and +0.25 around the spawn height, one cycle every π
        // seconds, and since every coin reads Time.time they all bob in step.
        float y = Mathf.Sin(Time.time * 2f) * 0.25f;
        transform.position = startPos + new Vector3(0, y, 0);
    }
    private void OnTriggerEnter(Collider other)
    {
        if (collecting)
            return;

        if (!other.CompareTag("Player"))
            return;

        CityCoinManager manager = CityCoinManager.Instance;

        if (manager == null)
        {
            Debug.LogError("CITY COIN: CityCoinManager not found!");
            return;
        }

        // Set before the request so further contacts are ignored until OnCoinCollectResult runs; a
        // failure clears it, so a later touch can try again.
        collecting = true;
        Debug.Log("CITY COIN: Player touched coin.");

        manager.CollectCoin(OnCoinCollectResult);
    }

    private void OnCoinCollectResult(bool success)
    {
        if (success)
        {
            Debug.Log("CITY COIN: Coin successfully registered on server.");
            Destroy(gameObject);
            return;
        }

        Debug.LogWarning("CITY COIN: Server failed to register coin. Coin will remain.");
        collecting = false;
    }
}
