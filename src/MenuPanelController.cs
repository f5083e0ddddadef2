/*
 * Slides a menu panel in from the left while fading it in, and back out while fading it out. Awake
 * records the panel's authored position as the shown position, then parks the panel off-screen and
 * transparent. OpenMenu and CloseMenu each stop any running animation before starting a new
 * coroutine, so only one animation drives the panel at a time. isOpen changes when a call starts,
 * not when its animation ends.
 */
using System.Collections;
using UnityEngine;

public class MenuPanelController : MonoBehaviour
{
    [Header("Menu Panel")]
    public GameObject menuPanel;

    [Header("Animation")]
    public float animationDuration = 0.7f;

    [Header("Slide Settings")]
    public float extraDistance = 100f;

    private RectTransform rectTransform;
    private CanvasGroup canvasGroup;

    private Vector2 hiddenPosition;
    private Vector2 shownPosition;

    private bool isOpen = false;

    public bool IsOpen => isOpen;

    private Coroutine animationCoroutine;

    private void Awake()
    {
        if (menuPanel == null)
        {
            Debug.LogError("❌ MENU PANEL IS NOT ASSIGNED!");
            return;
        }

        rectTransform = menuPanel.GetComponent<RectTransform>();

        if (rectTransform == null)
        {
            Debug.LogError("❌ MenuPanel needs a RectTransform!");
            return;
        }

        // The alpha fade needs a CanvasGroup; one is added at runtime if the panel lacks it.
        canvasGroup = menuPanel.GetComponent<CanvasGroup>();

        if (canvasGroup == null)
        {
            canvasGroup = menuPanel.AddComponent<CanvasGroup>();
        }

        // النهاية
        shownPosition = rectTransform.anchoredPosition;

        // Shifts the panel left by the full screen width plus a margin: with a 1080-pixel screen
        // and the default 100, a panel shown at (0, 0) hides at (-1180, 0). Screen.width is read
        // only here, so a later resize keeps the old offset.
        hiddenPosition = shownPosition +
            new Vector2(-Screen.width - extraDistance, 0);

        // البداية
        rectTransform.anchoredPosition = hiddenPosition;

        canvasGroup.alpha = 0;

        isOpen = false;

        Debug.Log("✅ MenuPanelController initialized");
    }

    public void OpenMenu()
    {
        if (menuPanel == null)
            return;

        if (animationCoroutine != null)
        {
            StopCoroutine(animationCoroutine);
        }

        menuPanel.SetActive(true);

        // Always starts from the hidden position with alpha 0, so an open that interrupts a close
        // restarts from off-screen.
        animationCoroutine = StartCoroutine(
            AnimateMenu(
                hiddenPosition,
                shownPosition,
                0,
                1
            )
        );

        isOpen = true;

        Debug.Log("📂 MENU OPEN");
    }

    public void CloseMenu()
    {
        if (menuPanel == null)
            return;

        // Does nothing when the menu is already closed, so repeated calls do not restart the
        // slide-out.
        if (!isOpen)
            return;

        if (animationCoroutine != null)
        {
            StopCoroutine(animationCoroutine);
        }

        animationCoroutine = StartCoroutine(CloseMenuAnimation());

        isOpen = false;

        Debug.Log("📁 MENU CLOSE");
    }

    private IEnumerator AnimateMenu(
        Vector2 startPosition,
        Vector2 endPosition,
        float startAlpha,
        float endAlpha
    )
    {
        float time = 0;

        // Uses scaled Time.deltaTime, so the animation moves at the speed of Time.timeScale.
        while (time < animationDuration)
        {
            time += Time.deltaTime;

            // Progress from 0 to 1, then eased as 1 - (1 - t)^3, which starts fast and slows near
            // the end; at t = 0.5 the panel has already covered 87.5% of the distance.
            float t = Mathf.Clamp01(time / animationDuration);

            // easing
            t = 1 - Mathf.Pow(1 - t, 3);

            rectTransform.anchoredPosition =
                Vector2.Lerp(startPosition, endPosition, t);

            canvasGroup.alpha =
                Mathf.Lerp(startAlpha, endAlpha, t);

            yield return null;
        }

        // Sets the end values exactly, which also covers an animationDuration of zero or less,
        // where the loop never runs.
        rectTransform.anchoredPosition = endPosition;
        canvasGroup.alpha = endAlpha;
    }

    private IEnumerator CloseMenuAnimation()
    {
        // Starts from the panel's current position and alpha, so a close that interrupts an
        // opening animation carries on smoothly from that point.
        Vector2 startPosition = rectTransform.anchoredPosition;
        float startAlpha = canvasGroup.alpha;

        float time = 0;

        while (time < animationDuration)
        {
            time += Time.deltaTime;

            float t = Mathf.Clamp01(time / animationDuration);

            // easing
            t = 1 - Mathf.Pow(1 - t, 3);

            rectTransform.anchoredPosition =
                Vector2.Lerp(startPosition, hiddenPosition, t);

            canvasGroup.alpha =
                Mathf.Lerp(startAlpha, 0, t);

            yield return null;
        }

        rectTransform.anchoredPosition = hiddenPosition;
        canvasGroup.alpha = 0;

        // Deactivates the panel only after the slide-out finishes; OpenMenu activates it again.
        menuPanel.SetActive(false);
    }
}
