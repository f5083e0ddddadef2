/*
 * Exposes a public OnClicked handler that opens a fixed web page through Application.OpenURL.
 */
using UnityEngine;

namespace TalroDor.XXXXXXXXXX
{
    public class OpenMoreGames : MonoBehaviour
    {
        public void OnClicked()
        {
            Application.OpenURL("http://u3d.as/9cs");
        }
    }
}
