using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Base of the on-screen joysticks. The pointer handlers are left to FixedJoystick and
/// FloatingJoystick; Horizontal and Vertical read inputVector.
/// </summary>
public class Joystick : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
{
    [Header("Options")]
    [Range(0f, 2f)]
    public float handleDistance = 1f;

    public JoystickAxis joystickAxis = JoystickAxis.All;

    [Header("Components")]
    public RectTransform background;
    public RectTransform handle;

    protected Vector2 inputVector = Vector2.zero;

    public float Horizontal
    {
        get { return inputVector.x; }
    }

    public float Vertical
    {
        get { return inputVector.y; }
    }

    public virtual void OnPointerDown(PointerEventData eventData)
    {
    }

    public virtual void OnDrag(PointerEventData eventData)
    {
    }

    public virtual void OnPointerUp(PointerEventData eventData)
    {
    }

    /// <summary>
    /// Zeroes the axis that the joystickAxis setting leaves out.
    /// </summary>
    protected void ClampJoystick()
    {
        if (joystickAxis == JoystickAxis.Horizontal)
        {
            inputVector = new Vector2(inputVector.x, 0f);
        }
        else if (joystickAxis == JoystickAxis.Vertical)
        {
            inputVector = new Vector2(0f, inputVector.y);
        }
    }
}
