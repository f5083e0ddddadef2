/*
 * A chat panel on the local screen where the player picks a recipient from a list of online-player
 * buttons, and typed messages are added to a text field. LoadOnlinePlayers gets the ids from
 * CityMultiplayerManager and rebuilds both the button list and a text summary. Each button calls
 * SelectUser, which sets the recipient that Send needs. Send only changes messageText and does not
 * call multiplayerManager.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class SimpleChatTest : MonoBehaviour
{
    public TMP_InputField input;
    public TMP_Text messageText;
    public TMP_Text userText;

    public TMP_Text onlinePlayersText;

    public GameObject onlineButtonPrefab;

    public Transform onlineListParent;

    /// <summary>
    /// An empty string means no recipient has been chosen, and Send then only shows a prompt.
    /// </summary>
    private string selectedUser = "";

    public ScrollRect chatScroll;

    public CityMultiplayerManager multiplayerManager;

    public void SelectUser(string user)
    {
        Debug.Log("SELECT USER CLICKED: " + user);

        selectedUser = user;

        if (userText != null)
        {
            userText.text = "Chat with: " + user;
        }

        if (messageText != null)
        {
            messageText.text = "Start conversation with " + user;
        }
    }

    public void Send()
    {
        // Needs input to be assigned; an empty message does nothing.
        if (input.text == "")
            return;

        if (selectedUser == "")
        {
            messageText.text += "\nSelect user first";
            return;
        }

        string msg = input.text;

        messageText.text +=
            "\nYou → " + selectedUser + ": " + msg;

        // Forcing the canvas update and layout rebuild lets the content size include the new line
        // before scrolling, where 0 means the bottom.
        Canvas.ForceUpdateCanvases();

        if (chatScroll != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(
                chatScroll.content
            );

            chatScroll.verticalNormalizedPosition = 0f;
        }

        input.text = "";
        // After clearing the input, adds a line with the recipient's name and an arrow and scrolls
        // to the bottom again.
        messageText.text +=
            "\n" + selectedUser + "→";

        Canvas.ForceUpdateCanvases();

        if (chatScroll != null)
        {
            chatScroll.verticalNormalizedPosition = 0f;
        }
    }
    public void LoadOnlinePlayers()
    {
        if (multiplayerManager == null)
        {
            Debug.LogError(
                "MULTIPLAYER MANAGER NOT CONNECTED"
            );

            return;
        }

        System.Collections.Generic.
        List<string> onlinePlayers =
            multiplayerManager.
            GetOnlinePlayerIds();

        /* =========================
           CLEAR OLD BUTTONS
           ========================= */

        foreach (Transform child in onlineListParent)
        {
            // Destroy is delayed to the end of the frame, so going through the children while
            // destroying them still visits each one.
            Destroy(child.gameObject);
        }

        /* =========================
           CREATE BUTTONS
           ========================= */

        foreach (string playerId in onlinePlayers)
        {
            GameObject buttonObj =
                Instantiate(
                    onlineButtonPrefab,
                    onlineListParent
                );

            OnlinePlayerButton buttonScript =
                buttonObj.
                GetComponent<OnlinePlayerButton>();

            if (buttonScript != null)
            {
                // chatManager is set before Setup, so clicking the new button calls this
                // instance's SelectUser.
                buttonScript.chatManager = this;

                buttonScript.Setup(
                    playerId
                );
            }
        }

        /* =========================
           LEFT PANEL TEXT
           ========================= */

        string playerList =
            "ONLINE PLAYERS\n\n";

        // Each entry is written as "[ONLINE]" followed by the id with no space, for example
        // "[ONLINE]p1".
        foreach (string player in onlinePlayers)
        {
            playerList +=
                "[ONLINE]"
                + player
                + "\n";
        }

        if (onlinePlayersText != null)
        {
            onlinePlayersText.text =
                playerList;
        }

        Debug.Log(
            "ONLINE PLAYERS COUNT: "
            + onlinePlayers.Count
        );
    }
}
