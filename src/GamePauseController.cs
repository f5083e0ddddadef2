/*
 * Checks every frame whether any listed menu is active in the hierarchy and flips a paused flag,
 * showing or hiding the overlay only when that state changes. Pausing leaves Time.timeScale
 * untouched; the state is exposed through IsPaused and IsCityPaused.
 */
using UnityEngine;

public class GamePauseController : MonoBehaviour
{
    public static GamePauseController Instance;

    [Header("Menus That Pause The City")]
    public GameObject[] menusThatPauseCity;

    [Header("Pause Overlay")]
    public GameObject pauseOverlay;
    public bool IsPaused { get; private set; }

    void Awake()
    {
        Instance = this;

        if (pauseOverlay != null)
            pauseOverlay.SetActive(false);
    }

    void Update()
    {
        CheckMenus();
    }

    void CheckMenus()
    {
        bool shouldPause = false;

        if (menusThatPauseCity != null)
        {
            foreach (GameObject menu in menusThatPauseCity)
            {
                // Because activeInHierarchy is used, a menu whose parent is inactive counts as
                // closed; null entries and a null or empty array never cause a pause.
                if (menu != null && menu.activeInHierarchy)
                {
                    shouldPause = true;
                    break;
                }
            }
        }

        if (shouldPause && !IsPaused)
            PauseCity();

        else if (!shouldPause && IsPaused)
            ResumeCity();
    }

    void PauseCity()
    {
        IsPaused = true;

        if (pauseOverlay != null)
            pauseOverlay.SetActive(true);

        Debug.Log("⏸ CITY PAUSED");
    }

    void ResumeCity()
    {
        IsPaused = false;

        if (pauseOverlay != null)
            pauseOverlay.SetActive(false);

        Debug.Log("▶ CITY RESUMED");
    }

    public bool IsCityPaused()
    {
        return IsPaused;
    }
}
