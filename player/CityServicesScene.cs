// The player (does Unity's part): the city's chat, coin balance and wallet.
using UnityEngine;
using static Player.Kit;

namespace Player
{
    public static class CityServicesScene
    {
        /// <summary>CityChatManager, CityCoinManager and the wallet (CityWalletManager, MetaWalletBridge, WalletQRUI).</summary>
        public static void Build(Transform canvas, GameObject player)
        {
        }
    }
}
