using UnityEngine;

namespace TalroDor.AA
{
    /// <summary>
    /// Scene singleton holding the game's colours: the camera background and the dots.
    /// </summary>
    public class Constant : MonoBehaviour
    {
        public Color BackgroundColor;
        public Color DotColor;
    }
}
