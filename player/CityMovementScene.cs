// The player (does Unity's part): moving in the city (player controllers, vehicle, train, teleports, NPCs, cinema, day and night, ocean, coins on the ground).
using UnityEngine;
using static Player.Kit;

namespace Player
{
    public static class CityMovementScene
    {
        public static void Build(Transform canvas, GameObject player)
        {
        }
    }
}
