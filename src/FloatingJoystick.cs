/*
 * A joystick whose base appears where the touch starts. Pressing shows the hidden base under the
 * pointer and makes that point the center, and dragging measures from it, scaled by the base
 * radius. Releasing hides the base and zeroes input.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class FloatingJoystick : Joystick
{
    Vector2 joystickCenter = Vector2.zero;

    void Start()
    {
        background.gameObject.SetActive(false);
    }

    public override void OnDrag(PointerEventData eventData)
    {
        Vector2 direction =
            eventData.position - joystickCenter;

        inputVector =
            (direction.magnitude >
             background.sizeDelta.x / 2f)

            ? direction.normalized

            : direction /
              (background.sizeDelta.x / 2f);

        ClampJoystick();

        handle.anchoredPosition =
            inputVector *
            background.sizeDelta.x / 2f *
            handleDistance;
    }

    public override void OnPointerDown(
        PointerEventData eventData)
    {
        background.gameObject.SetActive(true);

        background.position =
            eventData.position;

        handle.anchoredPosition = Vector2.zero;

        // Drags are measured from this stored press point in screen pixels.
        joystickCenter =
            eventData.position;
    }

    public override void OnPointerUp(
        PointerEventData eventData)
    {
        // The handle is not recentered here; the next press resets it when the base is shown
        // again.
        background.gameObject
            .SetActive(false);

        inputVector = Vector2.zero;
    }
}
