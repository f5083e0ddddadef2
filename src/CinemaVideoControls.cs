/*
 * Wires play, pause, stop, 10-second skips and a progress slider to a VideoPlayer and shows
 * elapsed and total time. Update moves the slider to the playback fraction each frame while the
 * video is prepared, and StartDragging and EndDragging mark when the user holds the slider so the
 * two directions do not fight.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using TMPro;

public class CinemaVideoControls : MonoBehaviour
{
    public VideoPlayer videoPlayer;

    public Button playButton;
    public Button pauseButton;
    public Button stopButton;
    public Button backwardButton;
    public Button forwardButton;

    public Slider progressSlider;

    public TMP_Text timeText;

    private bool draggingSlider = false;

    void Start()
    {
        playButton.onClick.AddListener(Play);
        pauseButton.onClick.AddListener(Pause);
        stopButton.onClick.AddListener(Stop);
        backwardButton.onClick.AddListener(Backward);
        forwardButton.onClick.AddListener(Forward);

        progressSlider.onValueChanged.AddListener(SetProgress);
    }

    void Update()
    {
        if (videoPlayer == null ||
            !videoPlayer.isPrepared)
            return;

        if (!draggingSlider &&
            videoPlayer.length > 0)
        {
            // Example: at 30 s of a 120 s video the slider shows 0.25.
            progressSlider.value =
                (float)(
                    videoPlayer.time /
                    videoPlayer.length
                );
        }

        UpdateTimeText();
    }

    public void Play()
    {
        videoPlayer.Play();
    }

    public void Pause()
    {
        videoPlayer.Pause();
    }

    public void Stop()
    {
        videoPlayer.Stop();
    }

    public void Backward()
    {
        videoPlayer.time =
            Mathf.Max(
                0f,
                (float)videoPlayer.time - 10f
            );
    }

    public void Forward()
    {
        // Clamped so a skip never seeks past the end, just as Backward never goes below 0.
        videoPlayer.time =
            Mathf.Min(
                (float)videoPlayer.length,
                (float)videoPlayer.time + 10f
            );
    }

    public void SetProgress(float value)
    {
        // Update's own slider writes also raise onValueChanged; this guard ignores them so only a
        // user drag seeks.
        if (!draggingSlider)
            return;

        videoPlayer.time =
            value * videoPlayer.length;
    }

    public void StartDragging()
    {
        draggingSlider = true;
    }

    public void EndDragging()
    {
        draggingSlider = false;
    }

    void UpdateTimeText()
    {
        int current =
            Mathf.FloorToInt(
                (float)videoPlayer.time
            );

        int total =
            Mathf.FloorToInt(
                (float)videoPlayer.length
            );

        timeText.text =
            FormatTime(current) +
            " / " +
            FormatTime(total);
    }

    string FormatTime(int seconds)
    {
        // Example: 125 seconds gives 2 and 5, shown as 02:05; minutes are not wrapped into hours.
        int min = seconds / 60;
        int sec = seconds % 60;

        return
            min.ToString("00") +
            ":" +
            sec.ToString("00");
    }
}
