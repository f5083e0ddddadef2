/*
 * Turns an angle every frame and derives a 24-hour clock from it. The sun light and the moon
 * light, which faces the opposite way, rotate with that angle, and their brightness follows the
 * same 05:00–18:00 day window that GetDayNightString uses.
 */
using UnityEngine;
public class DayNightCycle : MonoBehaviour
{
    [Header("Day/Night Speed")]
    public float daySpeed = 1f;
    [Header("City Time")]
    [Range(0, 24)]
    public float startTime = 8f;   // 08:00 AM
    public float CurrentTime { get; private set; }

    public Light sun;
    public Light moon;
    private float rotation;
    void Start()
    {
        CurrentTime = startTime;
        // The clock and the angle map at 15 degrees per hour: the default 8:00 start gives 120
        // degrees, and at daySpeed 1 a full day lasts 360 seconds.
        rotation = (CurrentTime / 24f) * 360f;
    }
    void Update()
    {
        rotation += daySpeed * Time.deltaTime;
        if (rotation >= 360f)
            rotation -= 360f;
        CurrentTime = (rotation / 360f) * 24f;
        if (sun != null)
        { sun.transform.rotation = Quaternion.Euler(rotation, 0f, 0f); }
        if (moon != null)
        { moon.transform.rotation = Quaternion.Euler(rotation + 180f, 0f, 0f); }

        if (CurrentTime >= 5f && CurrentTime < 18f)
        {
            if (sun != null)
            {
                // Sun intensity follows a half sine over the 13 daylight hours, zero at 05:00 and
                // 18:00 and peaking at 1.2 at 11:30; at 08:00 it is about 0.80.
                sun.intensity = Mathf.Clamp01(Mathf.Sin((CurrentTime - 5f) / 13f * Mathf.PI)) * 1.2f;
            }
            if (moon != null)
            {
                moon.intensity = 0;
            }
        }
        else
        {
            if (sun != null)
            {
                sun.intensity = 0;
            }
            if (moon != null)
            {
                moon.intensity = 0.3f;
            }
        }
    }
    public string GetTimeString()
    {
        // For 14.25 this gives hour 14, minutes 15.0 and seconds 0, so the result is "14:15:00".
        int hour = Mathf.FloorToInt(CurrentTime);

        float currentMinutes = (CurrentTime - hour) * 60f;

        int minute = Mathf.FloorToInt(currentMinutes);
        int second = Mathf.FloorToInt((currentMinutes - minute) * 60f);

        return string.Format("{0:00}:{1:00}:{2:00}", hour, minute, second);
    }
    public string GetDayNightString()
    {
        if (CurrentTime >= 5 && CurrentTime < 18)
            return "DAY";

        return "NIGHT";
    }
}
