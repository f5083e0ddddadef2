/*
 * Keeps the attached Image and/or Text colored like the main camera's background, copying it again
 * each frame through a coroutine that runs while the component is enabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TalroDor.AA
{
    public class UpdateColorEqualCamColor : MonobehaviourHelper
    {
        Image image;
        Text text;
        Camera cam;

        void Start()
        {
            cam = Camera.main;
            image = GetComponent<Image>();
            text = GetComponent<Text>();
        }

        /// <summary>
        /// OnEnable runs before Start, so the first ChangeColor call finds image and text still
        /// null and does nothing.
        /// </summary>
        private void OnEnable()
        {
            StartCoroutine(CoUpdate());
        }
        private void OnDisable()
        {
            StopAllCoroutines();
        }

        IEnumerator CoUpdate()
        {
            while (true)
            {
                ChangeColor();

                // Yielding 0 waits one frame before the next copy.
                yield return 0;
            }
        }

        void ChangeColor()
        {
            if (image != null)
            {
                image.color = cam.backgroundColor;
            }
            if (text != null)
            {
                text.color = cam.backgroundColor;
            }
        }
    }
}
