/*
 * An empty component whose Start and Update do nothing, so it adds no behavior.
 */
using UnityEngine;

namespace TalroDor.AA
{
    public class Utils : MonoBehaviour
    {
        void Start()
        {

        }

        void Update()
        {

        }
    }
}
