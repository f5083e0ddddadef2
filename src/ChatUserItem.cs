/*
 * Shows one chat user's name, status and online dot and remembers the user's id. Setup must run
 * first; a click then passes that id and the displayed name to CityChatManager.SelectUser, looking
 * the manager up again if it was not found earlier.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class ChatUserItem : MonoBehaviour
{
    [Header("UI")]
    public TMP_Text usernameText;
    public TMP_Text statusText;
    public Image onlineDot;

    private int userId;
    private CityChatManager chatManager;

    public void Setup(int id, string username, string status, bool isOnline)
    {
        userId = id;

        if (usernameText != null)
            usernameText.text = username;

        if (statusText != null)
            statusText.text = status;

        if (onlineDot != null)
            onlineDot.gameObject.SetActive(isOnline);

        chatManager = FindObjectOfType<CityChatManager>();
    }

    public void OnUserClicked()
    {
        if (chatManager == null)
        {
            chatManager = FindObjectOfType<CityChatManager>();
        }

        if (chatManager == null)
        {
            Debug.LogError("CHAT: CityChatManager not found.");
            return;
        }

        Debug.Log("CHAT: User clicked. ID = " + userId);
        // The name sent is whatever usernameText currently shows, not a separately stored value.
        chatManager.SelectUser(userId, usernameText.text);
    }

    public int GetUserId()
    {
        return userId;
    }
}
