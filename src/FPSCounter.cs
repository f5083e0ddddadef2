/*
 * Draws a smoothed FPS readout in the top-left corner.
 */
using UnityEngine;
public class FPSCounter : MonoBehaviour
{
    float deltaTime = 0.0f;

    void Update()
    {
        // Moves the average 10% toward each unscaled frame time: an average of 0.02 s and a frame
        // of 0.03 s give 0.021 s, shown as 48 FPS.
        deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
    }

    void OnGUI()
    {  
        GUIStyle style = new GUIStyle();
        style.fontSize = 30;
        int fps = Mathf.RoundToInt(1.0f / deltaTime);
        GUI.Label(new Rect(20, 20, 200, 50), "FPS: " + fps, style);
    }
}
