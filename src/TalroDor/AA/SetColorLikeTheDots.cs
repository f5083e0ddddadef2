/*
 * On start, tints the attached Image and/or Text once with the dot color from the scene's Constant
 * object. Later changes to that color are not picked up.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TalroDor.AA
{
    public class SetColorLikeTheDots : MonobehaviourHelper
    {
        Image image;
        Text text;

        void Start()
        {
            image = GetComponent<Image>();
            text = GetComponent<Text>();
            ChangeColor();
        }

        void ChangeColor()
        {
            if (image != null)
            {
                image.color = constant.DotColor;
            }
            if (text != null)
            {
                text.color = constant.DotColor;
            }
        }
    }
}
