// The player (does Unity's part): the city's generators, zones, plots and buildings from the API.
using UnityEngine;
using static Player.Kit;

namespace Player
{
    public static class CityWorldScene
    {
        public static void Build(Transform canvas, GameObject player)
        {
        }
    }
}
