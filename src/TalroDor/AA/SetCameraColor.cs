/*
 * On start, sets the attached camera's background to the background color from the scene's
 * Constant object.
 */
using UnityEngine;

namespace TalroDor.AA
{
    public class SetCameraColor : MonobehaviourHelper
    {
        void Start()
        {
            GetComponent<Camera>().backgroundColor = constant.BackgroundColor;
        }
    }
}
