/*
 * Lets two sliders set the city music and cinema audio volumes directly. The sliders are set from
 * the current volumes before listeners are added, so that initial sync does not call the setters.
 */
using UnityEngine;
using UnityEngine.UI;

public class CinemaVolumeUI : MonoBehaviour
{
    public AudioSource cityMusic;
    public AudioSource cinemaAudio;

    public Slider citySlider;
    public Slider cinemaSlider;

    void Start()
    {
        citySlider.value = cityMusic.volume;
        cinemaSlider.value = cinemaAudio.volume;

        citySlider.onValueChanged.AddListener(SetCityVolume);
        cinemaSlider.onValueChanged.AddListener(SetCinemaVolume);
    }

    public void SetCityVolume(float value)
    {
        cityMusic.volume = value;
    }

    public void SetCinemaVolume(float value)
    {
        cinemaAudio.volume = value;
    }
}
