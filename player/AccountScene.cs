// The player (does Unity's part): the account, profile and avatar parts of the menu and the city.
using UnityEngine;
using static Player.Kit;

namespace Player
{
    public static class AccountScene
    {
        /// <summary>CityAuthManager and its UI in 1_CityMenu, on the panels that the menu's account buttons share.</summary>
        public static void BuildMenu(Transform canvas, Scenes.AuthPanels panels, GameObject mainMenu, OpenAuthMenuButton openAuth)
        {
        }

        /// <summary>CityAuthManager, the player's avatar and my land in the city.</summary>
        public static void BuildCity(Transform canvas, GameObject player)
        {
        }
    }
}
