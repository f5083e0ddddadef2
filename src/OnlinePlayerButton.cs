/*
 * A list entry for one online player. Setup stores and shows the player id, and a click passes
 * that id to the chat manager's SelectUser. SimpleChatTest.LoadOnlinePlayers creates these
 * entries, sets chatManager and then calls Setup.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class OnlinePlayerButton : MonoBehaviour
{
    public SimpleChatTest chatManager;

    public TMP_Text playerNameText;

    private string playerId;

    void Awake()
    {
        Button button =
            GetComponent<Button>();

        // The listener is added only when a Button sits on the same object; otherwise Click must
        // be wired up elsewhere.
        if (button != null)
        {
            button.onClick.AddListener(
                Click
            );
        }
    }

    public void Setup(
        string id
    )
    {
        playerId = id;

        Debug.Log(
            "BUTTON CREATED FOR: " + id
        );

        if (playerNameText != null)
        {
            playerNameText.text = id;
        }
    }

    /// <summary>
    /// If this runs before Setup, playerId is null and null is passed to SelectUser.
    /// </summary>
    public void Click()
    {
        Debug.Log(
            "CHAT SELECTED PLAYER: "
            + playerId
        );

        if (chatManager != null)
        {
            chatManager.SelectUser(
                playerId
            );
        }
        else
        {
            Debug.LogError(
                "CHAT MANAGER NOT CONNECTED"
            );
        }
    }
}
