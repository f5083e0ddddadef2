/*
 * Crossfades between city music and cinema audio when entering or leaving the cinema. Both entry
 * points start from the sources' current volumes, so a fade interrupted halfway continues smoothly
 * from where it stopped, and StartFade stops any running fade first so only one coroutine writes
 * the volumes.
 */
using System.Collections;
using UnityEngine;

public class CinemaAudioController : MonoBehaviour
{
    [Header("Audio Sources")]
    public AudioSource cityMusic;
    public AudioSource cinemaAudio;

    [Header("Volumes")]
    [Range(0f, 1f)]
    public float cityInsideVolume = 0.1f;

    [Range(0f, 1f)]
    public float cinemaInsideVolume = 1f;

    [Header("Fade")]
    public float fadeDuration = 1f;

    private Coroutine fadeCoroutine;

    public void EnterCinema()
    {
        StartFade(
            cityMusic.volume,
            cityInsideVolume,
            cinemaAudio.volume,
            cinemaInsideVolume
        );
    }

    public void ExitCinema()
    {
        StartFade(
            cityMusic.volume,
            1f,
            cinemaAudio.volume,
            0f
        );
    }

    void StartFade(
        float cityStart,
        float cityTarget,
        float cinemaStart,
        float cinemaTarget)
    {
        if (fadeCoroutine != null)
            StopCoroutine(fadeCoroutine);

        fadeCoroutine =
            StartCoroutine(
                FadeAudio(
                    cityStart,
                    cityTarget,
                    cinemaStart,
                    cinemaTarget
                )
            );
    }

    IEnumerator FadeAudio(
        float cityStart,
        float cityTarget,
        float cinemaStart,
        float cinemaTarget)
    {
        float time = 0f;

        while (time < fadeDuration)
        {
            time += Time.deltaTime;

            // Example: with fadeDuration 1, after 0.25 s t is 0.25, so city music fading from 1 to
            // 0.1 sits at 0.775.
            float t =
                Mathf.Clamp01(time / fadeDuration);

            cityMusic.volume =
                Mathf.Lerp(
                    cityStart,
                    cityTarget,
                    t
                );

            cinemaAudio.volume =
                Mathf.Lerp(
                    cinemaStart,
                    cinemaTarget,
                    t
                );

            yield return null;
        }

        // Setting the targets after the loop lands the volumes exactly on them, and with
        // fadeDuration 0 or less the loop is skipped so the volumes jump at once.
        cityMusic.volume =
            cityTarget;

        cinemaAudio.volume =
            cinemaTarget;
    }
}
