/*
 * Loads a video from a typed URL into a VideoPlayer when the load button is pressed, playing it
 * once preparation completes and logging any player error.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Video;

public class CinemaURLLoader : MonoBehaviour
{
    public VideoPlayer videoPlayer;

    public TMP_InputField urlInput;

    public Button loadButton;

    void Start()
    {
        loadButton.onClick.AddListener(LoadVideo);
    }

    public void LoadVideo()
    {
        string url = urlInput.text.Trim();

        if (string.IsNullOrEmpty(url))
        {
            Debug.LogWarning("Video URL is empty.");
            return;
        }

        videoPlayer.Stop();

        videoPlayer.source =
            VideoSource.Url;

        videoPlayer.url = url;

        videoPlayer.Prepare();

        // Removing each handler before adding it keeps one subscription however many times
        // LoadVideo runs, so a video is not played or an error logged twice.
        videoPlayer.prepareCompleted -=
            OnVideoPrepared;

        videoPlayer.prepareCompleted +=
            OnVideoPrepared;

        videoPlayer.errorReceived -=
            OnVideoError;

        videoPlayer.errorReceived +=
            OnVideoError;
    }

    void OnVideoPrepared(VideoPlayer player)
    {
        Debug.Log("Video prepared successfully.");

        player.Play();
    }

    void OnVideoError(
        VideoPlayer player,
        string message)
    {
        Debug.LogError(
            "Video Error: " + message
        );
    }
}
