/*
 * Connects a graphics options menu to Unity's quality settings and saves each choice in
 * PlayerPrefs. Start first restores saved values into the sliders and toggles without firing their
 * events and applies them to the engine. Only then does it subscribe the Set methods, so each
 * later user change is applied, shown in its label and saved at once. The label wording is shared
 * between the Set methods and the UpdateQualityText and UpdateResolutionText helpers. Update
 * counts frames to refresh an FPS readout about once per second, and PerformanceMode writes a
 * fixed low-cost preset through the same engine calls and keys.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GraphicsSettingsManager : MonoBehaviour
{
    [Header("Quality")]
    public Slider qualitySlider;
    public TMP_Text qualityText;

    [Header("Resolution Scale")]
    public Slider resolutionSlider;
    public TMP_Text resolutionText;

    [Header("Options")]
    public Toggle shadowsToggle;
    public Toggle postProcessingToggle;
    public Toggle vSyncToggle;

    [Header("FPS")]
    public TMP_Text fpsText;

    /// <summary>
    /// Frames and unscaled seconds counted since the FPS text was last refreshed; UpdateFPS resets
    /// both together.
    /// </summary>
    private float fpsTimer;
    private int fpsFrames;

    /// <summary>
    /// PlayerPrefs keys shared by LoadSettings, the Set methods and PerformanceMode; they must stay
    /// identical or saved values are not found on the next run.
    /// </summary>
    private readonly string QualityKey = "Graphics_Quality";
    private readonly string ResolutionKey = "Graphics_Resolution";
    private readonly string ShadowsKey = "Graphics_Shadows";
    private readonly string PostProcessingKey = "Graphics_PostProcessing";
    private readonly string VSyncKey = "Graphics_VSync";

    void Start()
    {
        LoadSettings();

        // Listeners are added after LoadSettings, which sets values without notify, so restoring
        // the saved state does not call back into these setters.
        qualitySlider.onValueChanged.AddListener(SetQuality);
        resolutionSlider.onValueChanged.AddListener(SetResolutionScale);

        shadowsToggle.onValueChanged.AddListener(SetShadows);
        postProcessingToggle.onValueChanged.AddListener(SetPostProcessing);
        vSyncToggle.onValueChanged.AddListener(SetVSync);
    }

    void Update()
    {
        UpdateFPS();
    }

    public void SetQuality(float value)
    {
        // LoadSettings gives the slider whole numbers from 0 to 3, so rounding only guards
        // fractional values; for example 2.6 becomes 3 and is labelled "High".
        int quality = Mathf.RoundToInt(value);

        QualitySettings.SetQualityLevel(quality, true);

        string[] names =
        {
            "Very Low",
            "Low",
            "Medium",
            "High"
        };

        if (qualityText != null)
        {
            // The clamp keeps the array index in 0..3 even if the level lies outside the four
            // names.
            qualityText.text = "Quality: " + names[Mathf.Clamp(quality, 0, 3)];
        }

        PlayerPrefs.SetInt(QualityKey, quality);
        PlayerPrefs.Save();
    }

    public void SetResolutionScale(float value)
    {
        // Limits the render scale to 50%..100%, the same range LoadSettings gives the slider.
        value = Mathf.Clamp(value, 0.5f, 1.0f);

        ScalableBufferManager.ResizeBuffers(value, value);

        // Example: 0.8 becomes 80 and shows "Resolution: 80%".
        int percent = Mathf.RoundToInt(value * 100);

        if (resolutionText != null)
        {
            resolutionText.text = "Resolution: " + percent + "%";
        }

        PlayerPrefs.SetFloat(ResolutionKey, value);
        PlayerPrefs.Save();
    }

    public void SetShadows(bool enabled)
    {
        QualitySettings.shadows = enabled
            ? ShadowQuality.All
            : ShadowQuality.Disable;

        PlayerPrefs.SetInt(ShadowsKey, enabled ? 1 : 0);
        PlayerPrefs.Save();
    }

    public void SetPostProcessing(bool enabled)
    {
        PlayerPrefs.SetInt(PostProcessingKey, enabled ? 1 : 0);
        PlayerPrefs.Save();
    }

    public void SetVSync(bool enabled)
    {
        // 1 waits for one vertical blank per frame; 0 turns vertical sync off.
        QualitySettings.vSyncCount = enabled ? 1 : 0;

        PlayerPrefs.SetInt(VSyncKey, enabled ? 1 : 0);
        PlayerPrefs.Save();
    }

    void LoadSettings()
    {
        // Defaults used on first run or when a key is missing: quality 2 ("Medium"), render scale
        // 0.8, shadows on, vertical sync off.
        int quality = PlayerPrefs.GetInt(QualityKey, 2);
        float resolution = PlayerPrefs.GetFloat(ResolutionKey, 0.8f);
        bool shadows = PlayerPrefs.GetInt(ShadowsKey, 1) == 1;
        bool postProcessing = PlayerPrefs.GetInt(PostProcessingKey, 1) == 1;
        bool vSync = PlayerPrefs.GetInt(VSyncKey, 0) == 1;

        qualitySlider.minValue = 0;
        qualitySlider.maxValue = 3;
        qualitySlider.wholeNumbers = true;

        qualitySlider.SetValueWithoutNotify(quality);

        resolutionSlider.minValue = 0.5f;
        resolutionSlider.maxValue = 1.0f;

        resolutionSlider.SetValueWithoutNotify(resolution);

        shadowsToggle.SetIsOnWithoutNotify(shadows);
        postProcessingToggle.SetIsOnWithoutNotify(postProcessing);
        vSyncToggle.SetIsOnWithoutNotify(vSync);

        // The controls were set without notify, so the saved values are applied to the engine here
        // directly, as each setter would do, without saving again.
        QualitySettings.SetQualityLevel(quality, true);

        ScalableBufferManager.ResizeBuffers(resolution, resolution);

        QualitySettings.shadows =
            shadows ? ShadowQuality.All : ShadowQuality.Disable;

        QualitySettings.vSyncCount = vSync ? 1 : 0;

        UpdateQualityText(quality);
        UpdateResolutionText(resolution);
    }

    void UpdateQualityText(int quality)
    {
        string[] names =
        {
            "Very Low",
            "Low",
            "Medium",
            "High"
        };

        if (qualityText != null)
        {
            qualityText.text =
                "Quality: " +
                names[Mathf.Clamp(quality, 0, 3)];
        }
    }

    void UpdateResolutionText(float value)
    {
        if (resolutionText != null)
        {
            int percent = Mathf.RoundToInt(value * 100);

            resolutionText.text =
                "Resolution: " + percent + "%";
        }
    }

    void UpdateFPS()
    {
        fpsFrames++;

        // Unscaled time keeps the readout correct when Time.timeScale changes, for example during
        // a pause.
        fpsTimer += Time.unscaledDeltaTime;

        if (fpsTimer >= 1f)
        {
            // Averages over the whole window instead of using one frame: 58 frames in 1.02 s gives
            // 56.9, shown as 57.
            float fps = fpsFrames / fpsTimer;

            if (fpsText != null)
            {
                fpsText.text = "FPS: " + Mathf.RoundToInt(fps);
            }

            fpsFrames = 0;
            fpsTimer = 0;
        }
    }

    public void PerformanceMode()
    {
        // Sets the controls without notify so the individual setters do not run; the preset is
        // applied and saved below with a single Save.
        qualitySlider.SetValueWithoutNotify(0);
        resolutionSlider.SetValueWithoutNotify(0.6f);

        shadowsToggle.SetIsOnWithoutNotify(false);
        postProcessingToggle.SetIsOnWithoutNotify(false);
        vSyncToggle.SetIsOnWithoutNotify(false);

        QualitySettings.SetQualityLevel(0, true);

        ScalableBufferManager.ResizeBuffers(0.6f, 0.6f);

        QualitySettings.shadows = ShadowQuality.Disable;
        QualitySettings.vSyncCount = 0;

        PlayerPrefs.SetInt(QualityKey, 0);
        PlayerPrefs.SetFloat(ResolutionKey, 0.6f);
        PlayerPrefs.SetInt(ShadowsKey, 0);
        PlayerPrefs.SetInt(PostProcessingKey, 0);
        PlayerPrefs.SetInt(VSyncKey, 0);

        PlayerPrefs.Save();

        UpdateQualityText(0);
        UpdateResolutionText(0.6f);
    }
}
