/*
 * Starts the cinema crossfade when a collider tagged Player enters this trigger and reverses it
 * when that collider leaves.
 */
using UnityEngine;

public class CinemaAudioTrigger : MonoBehaviour
{
    public CinemaAudioController audioController;

    void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player"))
            return;

        audioController.EnterCinema();
    }

    void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag("Player"))
            return;

        audioController.ExitCinema();
    }
}
