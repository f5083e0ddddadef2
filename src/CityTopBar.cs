/*
 * Refreshes top-bar labels every frame with the day-night time strings, the player's X and Z
 * position and the zone reported by CityZoneLoader. Each block runs only when its source reference
 * is set; the labels themselves are not checked.
 */
using UnityEngine;
using TMPro;

public class CityTopBar : MonoBehaviour
{
    [Header("References")]
    public DayNightCycle dayNight;
    public Transform player;
    public CityZoneLoader zoneLoader;

    [Header("UI")]
    public TextMeshProUGUI cityTimeText;
    public TextMeshProUGUI dayNightText;
    public TextMeshProUGUI zoneText;
    public TextMeshProUGUI positionText;

    void Update()
    {
        if (dayNight != null)
        {
            cityTimeText.text =
                dayNight.GetTimeString();

            dayNightText.text =
                dayNight.GetDayNightString();
        }

        if (player != null)
        {
            // F1 keeps one decimal, so 12.345 shows as 12.3.
            positionText.text =
                "X: " +
                player.position.x.ToString("F1") +
                "   Z: " +
                player.position.z.ToString("F1");
        }

        if (zoneLoader != null)
        {
            zoneText.text =
                "ZONE: " +
                zoneLoader.GetCurrentZone();
        }
    }
}
