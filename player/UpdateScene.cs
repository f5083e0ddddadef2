// The player (does Unity's part): the update check of 1_CityMenu.
using UnityEngine;
using static Player.Kit;

namespace Player
{
    public static class UpdateScene
    {
        /// <summary>GameVersionManager with UpdateUI and UpdateDownloader.</summary>
        public static void Build(Transform canvas)
        {
        }
    }
}
