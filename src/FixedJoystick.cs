/*
 * A joystick with a fixed base. Input is the pointer's offset from the base's screen position,
 * scaled so the base radius maps to length 1; any offset farther out becomes a unit vector.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class FixedJoystick : Joystick
{
    Vector2 joystickPosition = Vector2.zero;

    Camera cam = new Camera();

    void Start()
    {
        joystickPosition = RectTransformUtility.WorldToScreenPoint(
            cam,
            background.position
        );
    }

    public override void OnDrag(PointerEventData eventData)
    {
        Vector2 direction =
            eventData.position - joystickPosition;

        // With a base 200 pixels wide the radius is 100, so a 50-pixel offset gives length 0.5 and
        // a 150-pixel offset gives the unit direction.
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
        OnDrag(eventData);
    }

    public override void OnPointerUp(
        PointerEventData eventData)
    {
        inputVector = Vector2.zero;

        handle.anchoredPosition = Vector2.zero;
    }
}
