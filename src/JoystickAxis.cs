/*
 * Defines a three-value enum, All, Horizontal or Vertical, for choosing joystick axes.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public enum JoystickAxis
{
    All,
    Horizontal,
    Vertical
}
