// The player (does Unity's part): multiplayer and the online players list.
using UnityEngine;
using static Player.Kit;

namespace Player
{
    public static class MultiplayerScene
    {
        public static void Build(Transform canvas, GameObject player)
        {
        }
    }
}
