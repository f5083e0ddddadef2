// The player (does Unity's part): multiplayer and the online players list.
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Player.Kit;

namespace Player
{
    public static class MultiplayerScene
    {
        /// <summary>CityMultiplayerManager and its local chat test (SimpleChatTest) in the city.</summary>
        public static void Build(Transform canvas, GameObject player)
        {
            GameObject chatPanel = UI("ChatTest", canvas);
            Transform c = chatPanel.transform;
            GameObject scroll = UI("ChatScroll", c);
            ScrollRect chatScroll = scroll.AddComponent<ScrollRect>();
            chatScroll.content = (RectTransform)UI("Content", scroll.transform).transform;
            TMP_Text messageText = Label("MessageText", chatScroll.content);
            GameObject onlineButton = Prefab(() =>
            {
                GameObject go = UI("OnlinePlayerButton");
                go.AddComponent<Image>();
                go.AddComponent<Button>();
                return Add<OnlinePlayerButton>(go, "playerNameText", Label("Name", go.transform)).gameObject;
            });
            SimpleChatTest chat = Add<SimpleChatTest>(chatPanel, "input", Input("Input", c), "messageText", messageText,
                "userText", Label("ChatWithText", c), "onlinePlayersText", Label("OnlinePlayersText", c),
                "onlineButtonPrefab", onlineButton, "onlineListParent", UI("OnlineList", c).transform, "chatScroll", chatScroll);
            Button("SendButton", c, "Send", chat.Send);
            Button("LoadPlayersButton", c, "Online Players", chat.LoadOnlinePlayers);

            GameObject remote = Prefab(() => Cube("RemotePlayer"));
            CityMultiplayerManager manager = Add<CityMultiplayerManager>(Obj("Multiplayer"), "player", player.transform,
                "remotePlayerPrefab", remote, "statusText", Label("MultiplayerStatus", canvas),
                "onlinePlayersText", Label("OnlinePlayersDebug", canvas), "chatTest", chat);
            Set(chat, "multiplayerManager", manager);
        }
    }
}
