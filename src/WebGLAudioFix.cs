/*
 * Starts bgm on the first touch or left click, since browsers hold back audio until a user
 * gesture. If bgm is unassigned, isStarted stays false and input keeps being checked.
 */
using UnityEngine;

public class WebGLAudioFix : MonoBehaviour
{
    public AudioSource bgm;

    private bool isStarted = false;

    void Update()
    {
        if (!isStarted)
        {
            if (Input.touchCount > 0)
            {
                StartBGM();
            }

            if (Input.GetMouseButtonDown(0))
            {
                StartBGM();
            }
        }
    }

    void StartBGM()
    {
        if (bgm != null)
        {
            bgm.Play();
            isStarted = true;
        }
    }
}
