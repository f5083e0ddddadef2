// The player (does Unity's part): the city's chat, coin balance and wallet.
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Player.Kit;

namespace Player
{
    public static class CityServicesScene
    {
        /// <summary>CityChatManager, CityCoinManager and the wallet (CityWalletManager, MetaWalletBridge, WalletQRUI).</summary>
        public static void Build(Transform canvas, GameObject player)
        {
            // The chat part is built first. The coin panel and the wallet follow, each with its
            // own panel on the canvas.
            Chat(canvas);
            GameObject coins = UI("CoinPanel", canvas);
            // The coin manager writes to the label on CoinPanel, and the refresh button reloads it
            // through LoadBalance.
            CityCoinManager coinManager = Add<CityCoinManager>(Obj("CityCoinManager"), "coinText", Label("CoinText", coins.transform));
            Button("RefreshCoinsButton", coins.transform, "Refresh", coinManager.LoadBalance);
            Wallet(canvas);
        }

        private static void Chat(Transform canvas)
        {
            // The prefab for one chat user row, with a name, a status and an online dot.
            GameObject userItem = Prefab(() =>
            {
                GameObject go = UI("ChatUserItem");
                go.AddComponent<Image>();
                ChatUserItem item = Add<ChatUserItem>(go, "usernameText", Label("UsernameText", go.transform),
                    "statusText", Label("StatusText", go.transform), "onlineDot", UI("OnlineDot", go.transform).AddComponent<Image>());
                // The row's click is bound by method name to OnUserClicked on that same row's
                // ChatUserItem.
                go.AddComponent<Button>().onClick.AddPersistentListener(item, nameof(ChatUserItem.OnUserClicked));
                return go;
            });
            GameObject messageItem = Prefab(() =>
            {
                GameObject go = UI("ChatMessageItem");
                Add<ChatMessageItem>(go, "messageText", Label("MessageText", go.transform));
                return go;
            });

            GameObject panel = UI("ChatPanel", canvas);
            GameObject users = UI("UserListPanel", panel.transform);
            GameObject conversation = UI("ConversationPanel", panel.transform, false);
            Transform c = conversation.transform;
            CityChatManager chat = Add<CityChatManager>(Obj("CityChatManager"), "chatPanel", panel, "userListPanel", users,
                "conversationPanel", conversation, "userListContent", UI("Content", users.transform).transform, "userItemPrefab", userItem,
                "conversationUserName", Label("UserName", c), "messagesContent", UI("Messages", c).transform,
                "messageInput", Input("MessageInput", c), "sendButton", Button("SendButton", c, "Send"), "messageItemPrefab", messageItem);
            // Close and open both call the chat manager. The open button sits on the canvas,
            // outside the chat panel it opens.
            Button("CloseButton", panel.transform, "Close", chat.CloseChat);
            Button("ChatButton", canvas, "Chat", chat.OpenChat);
        }

        private static void Wallet(Transform canvas)
        {
            GameObject qrPanel = UI("WalletQRPanel", canvas);
            Transform q = qrPanel.transform;
            // The QR panel comes first because both the bridge and the wallet manager take this
            // WalletQRUI.
            WalletQRUI qr = Add<WalletQRUI>(Obj("WalletQRUI"), "qrPanel", qrPanel, "qrImage", UI("QRImage", q).AddComponent<RawImage>(),
                "titleText", Label("TitleText", q), "statusText", Label("StatusText", q), "closeButton", Button("CloseButton", q, "Close"));

            GameObject panel = UI("WalletPanel", canvas);
            Transform w = panel.transform;
            // The manager's object is made here but gets its component only after the bridge
            // exists, because the manager needs the bridge.
            GameObject managerObject = Obj("CityWalletManager");
            MetaWalletBridge bridge = Add<MetaWalletBridge>(Obj("MetaWalletBridge"), "walletQRUI", qr);
            Button connect = Button("ConnectWalletButton", w, "Connect Wallet");
            Button disconnect = Button("DisconnectWalletButton", w, "Disconnect");
            CityWalletManager manager = Add<CityWalletManager>(managerObject, "walletBridge", bridge, "walletQRUI", qr,
                "walletStatus", Label("WalletStatus", w), "coinBalance", Label("CoinBalance", w),
                "connectWalletButton", connect, "disconnectWalletButton", disconnect);
            // This closes the cycle: the bridge was built before the manager existed, so its
            // walletManager is set afterwards.
            Set(bridge, "walletManager", manager);
            connect.onClick.AddListener(manager.ConnectWallet);
            // A connect click runs ConnectWallet and then GetWallet, in the order the listeners
            // were added.
            connect.onClick.AddListener(bridge.GetWallet);
            disconnect.onClick.AddListener(manager.DisconnectWallet);
            Button("RefreshBalanceButton", w, "Refresh", manager.RefreshBalance);
            // The cancel button sits on the QR panel and ends the bridge's session.
            Button("CancelButton", q, "Cancel", bridge.CancelSession);
        }
    }
}
