/*
 * Drives an in-game chat panel against a REST API. OpenChat reads the saved login token, shows the
 * user list and fetches users. SelectUser opens a conversation on the server, and SendMessage
 * posts a message and then reloads the thread. Each request sends the token as a Bearer header
 * inside a coroutine that logs the raw response, stops on a network or HTTP error and parses JSON
 * with JsonUtility. Three fields link the steps: authToken (set only by OpenChat), selectedUserId
 * (set by SelectUser) and currentConversationId (set once the server returns a conversation). The
 * user and message lists are rebuilt from scratch on every load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using TMPro;
using System.Text;

public class CityChatManager : MonoBehaviour
{
    [Header("API")]
    [SerializeField] private string apiBaseUrl = "https://city.example/wp-json/metacity/v1/";

    /// <summary>
    /// Empty until OpenChat runs. While it is empty LoadUsers returns at once, but SelectUser and
    /// LoadMessages send it as it is.
    /// </summary>
    private string authToken = "";

    [Header("Chat Panels")]
    public GameObject chatPanel;
    public GameObject userListPanel;
    public GameObject conversationPanel;

    [Header("User List")]
    public Transform userListContent;
    public GameObject userItemPrefab;

    [Header("Conversation")]
    public TMP_Text conversationUserName;
    public Transform messagesContent;
    public TMP_InputField messageInput;
    public Button sendButton;
    public GameObject messageItemPrefab;

    /// <summary>
    /// Both start at zero, which SendMessage and LoadMessages treat as nothing selected. Neither is
    /// reset when the chat is closed or reopened.
    /// </summary>
    private int currentConversationId;
    private int selectedUserId;

    /// <summary>
    /// The send button's listener is added in code here, so if SendMessage were also wired to the
    /// button in the Inspector, each click would send twice.
    /// </summary>
    private void Start()
    {
        if (sendButton != null)
            sendButton.onClick.AddListener(SendMessage);

        if (chatPanel != null)
            chatPanel.SetActive(false);
    }

    public void OpenChat()
    {
        Debug.Log("CHAT BUTTON WORKED");
        Debug.Log("CHAT: OpenChat() CALLED");

        // The token is re-read from PlayerPrefs on every open, so a login made after Start is
        // picked up here.
        authToken = PlayerPrefs.GetString("CityAuthToken", "");

        if (string.IsNullOrEmpty(authToken))
        {
            Debug.LogWarning("CHAT: User is not logged in.");
            return;
        }

        if (chatPanel != null)
            chatPanel.SetActive(true);

        if (userListPanel != null)
            userListPanel.SetActive(true);

        // Every open starts on the user list with the conversation view hidden, whatever was
        // showing before.
        if (conversationPanel != null)
            conversationPanel.SetActive(false);

        LoadUsers();
    }

    public void CloseChat()
    {
        if (chatPanel != null)
            chatPanel.SetActive(false);
    }

    public void LoadUsers()
    {
        if (string.IsNullOrEmpty(authToken))
            return;

        StartCoroutine(LoadUsersCoroutine());
    }

    private IEnumerator LoadUsersCoroutine()
    {
        string url = apiBaseUrl + "chat/users";

        UnityWebRequest request = UnityWebRequest.Get(url);

        request.SetRequestHeader("Authorization", "Bearer " + authToken);
        request.SetRequestHeader("Accept", "application/json");

        yield return request.SendWebRequest();

        // The body is logged before the result check, so error responses also show up in the
        // console.
        Debug.Log("CHAT USERS RESPONSE: " + request.downloadHandler.text);

        if (request.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError("CHAT USERS ERROR: " + request.error);
            request.Dispose();
            yield break;
        }

        ChatUsersResponse response = null;

        try
        {
            response = JsonUtility.FromJson<ChatUsersResponse>(request.downloadHandler.text);
        }
        catch (Exception e)
        {
            Debug.LogError("CHAT USERS JSON ERROR: " + e.Message);
            request.Dispose();
            yield break;
        }

        request.Dispose();

        // Clearing happens only after this check, so a missing users list leaves the old list on
        // screen.
        if (response == null || response.users == null)
        {
            Debug.LogWarning("CHAT: No users received.");
            yield break;
        }

        // Destroy is deferred, so old items stay under the parent until the end of the frame, and
        // new items are appended after them.
        ClearUserList();

        foreach (ChatUserData user in response.users)
        {
            int userId;

            // Users whose id is not an integer are skipped, so the count logged below is the
            // number received, not the number of items created.
            if (int.TryParse(user.id, out userId))
            {
                CreateUserItem(user, userId);
            }
        }

        Debug.Log("CHAT: Users created = " + response.users.Count);
    }

    private void ClearUserList()
    {
        if (userListContent == null)
            return;

        for (int i = userListContent.childCount - 1; i >= 0; i--)
        {
            Destroy(userListContent.GetChild(i).gameObject);
        }
    }

    private void CreateUserItem(ChatUserData user, int userId)
    {
        if (userItemPrefab == null)
        {
            Debug.LogError("CHAT: User Item Prefab is not assigned.");
            return;
        }

        if (userListContent == null)
        {
            Debug.LogError("CHAT: User List Content is not assigned.");
            return;
        }

        GameObject item = Instantiate(userItemPrefab, userListContent);

        ChatUserItem itemScript = item.GetComponent<ChatUserItem>();

        if (itemScript == null)
        {
            // A prefab without ChatUserItem is destroyed at once so that no inert row stays in the
            // list.
            Debug.LogError("CHAT: ChatUserItem component missing.");
            Destroy(item);
            return;
        }

        // An empty display_name falls back to username, and an empty status falls back to Online.
        // The case-insensitive compare then decides online: ONLINE gives true, away gives false.
        string displayName = user.display_name;

        if (string.IsNullOrEmpty(displayName))
            displayName = user.username;

        string status = user.status;

        if (string.IsNullOrEmpty(status))
            status = "Online";

        bool isOnline = status.Equals("online", StringComparison.OrdinalIgnoreCase);

        itemScript.Setup(
            userId,
            displayName,
            status,
            isOnline
        );
    }

    /// <summary>
    /// The guards run in order: token, selected user, open conversation, assigned input, then
    /// non-empty trimmed text. A message of only spaces is rejected.
    /// </summary>
    public void SendMessage()
    {
        Debug.Log("CHAT: SEND BUTTON CLICKED");

        if (string.IsNullOrEmpty(authToken))
        {
            Debug.LogWarning("CHAT: No auth token.");
            return;
        }

        if (selectedUserId <= 0)
        {
            Debug.LogWarning("CHAT: No user selected.");
            return;
        }

        if (currentConversationId <= 0)
        {
            Debug.LogWarning("CHAT: No conversation selected.");
            return;
        }

        if (messageInput == null)
        {
            Debug.LogError("CHAT: MessageInput is not assigned.");
            return;
        }

        string message = messageInput.text.Trim();

        if (string.IsNullOrEmpty(message))
        {
            Debug.LogWarning("CHAT: Empty message.");
            return;
        }

        Debug.Log("CHAT: Sending message: " + message);

        StartCoroutine(SendMessageCoroutine(message));
    }

    private IEnumerator SendMessageCoroutine(string message)
    {
        string url = apiBaseUrl + "chat/send";

        WWWForm form = new WWWForm();
        // Sent as WWWForm fields rather than JSON. The recipient is implied by the conversation
        // ID, so selectedUserId is not sent.
        form.AddField("conversation_id", currentConversationId);
        form.AddField("message", message);

        UnityWebRequest request = UnityWebRequest.Post(url, form);

        request.SetRequestHeader("Authorization", "Bearer " + authToken);
        request.SetRequestHeader("Accept", "application/json");

        yield return request.SendWebRequest();

        Debug.Log("CHAT SEND RESPONSE: " + request.downloadHandler.text);

        if (request.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError("CHAT SEND ERROR: " + request.error);
            request.Dispose();
            yield break;
        }

        request.Dispose();

        Debug.Log("CHAT: Message sent successfully.");

        // The input is cleared only after a successful send, so a failed message stays in the
        // field.
        if (messageInput != null)
            messageInput.text = "";

        // Reloads the whole thread instead of appending the sent text, so the list shows what the
        // server returned.
        LoadMessages();
    }

    public void LoadMessages()
    {
        if (currentConversationId <= 0)
            return;

        StartCoroutine(LoadMessagesCoroutine());
    }

    private IEnumerator LoadMessagesCoroutine()
    {
        // The conversation ID is an int, so it goes into the query string without escaping.
        string url = apiBaseUrl + "chat/messages?conversation_id=" + currentConversationId;

        UnityWebRequest request = UnityWebRequest.Get(url);

        request.SetRequestHeader("Authorization", "Bearer " + authToken);
        request.SetRequestHeader("Accept", "application/json");

        yield return request.SendWebRequest();

        Debug.Log("CHAT MESSAGES RESPONSE: " + request.downloadHandler.text);

        if (request.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError("CHAT MESSAGES ERROR: " + request.error);
            request.Dispose();
            yield break;
        }

        ChatMessagesResponse response = null;

        try
        {
            response = JsonUtility.FromJson<ChatMessagesResponse>(request.downloadHandler.text);
        }
        catch (Exception e)
        {
            Debug.LogError("CHAT MESSAGES JSON ERROR: " + e.Message);
            request.Dispose();
            yield break;
        }

        request.Dispose();

        // The success flag is not checked; any response with a messages list replaces what is
        // shown.
        if (response == null || response.messages == null)
        {
            Debug.LogWarning("CHAT: No messages found.");
            yield break;
        }

        ClearMessages();

        foreach (ChatMessageData msg in response.messages)
        {
            CreateMessageItem(msg);
        }

        Debug.Log("CHAT: Messages created = " + response.messages.Count);
    }

    /// <summary>
    /// selectedUserId changes at once, but currentConversationId keeps its previous value until the
    /// server answers. The panels switch only after that answer.
    /// </summary>
    public void SelectUser(int userId, string username)
    {
        selectedUserId = userId;

        Debug.Log("CHAT: User selected. ID = " + userId + " | Name = " + username);

        if (conversationUserName != null)
            conversationUserName.text = username;

        StartCoroutine(OpenConversationCoroutine(userId));
    }

    private IEnumerator OpenConversationCoroutine(int userId)
    {
        string url = apiBaseUrl + "chat/conversation";

        WWWForm form = new WWWForm();
        // Only the other user's ID is posted. The answer supplies the conversation ID used by all
        // later send and load calls.
        form.AddField("user_id", userId);

        UnityWebRequest request = UnityWebRequest.Post(url, form);

        request.SetRequestHeader("Authorization", "Bearer " + authToken);
        request.SetRequestHeader("Accept", "application/json");

        yield return request.SendWebRequest();

        Debug.Log("CHAT CONVERSATION RESPONSE: " + request.downloadHandler.text);

        if (request.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError("CHAT CONVERSATION ERROR: " + request.error);
            request.Dispose();
            yield break;
        }

        string json = request.downloadHandler.text;
        request.Dispose();

        ChatConversationResponse response = null;

        try
        {
            response = JsonUtility.FromJson<ChatConversationResponse>(json);
        }
        catch (Exception e)
        {
            Debug.LogError("CHAT CONVERSATION JSON ERROR: " + e.Message);
            yield break;
        }

        if (response == null || !response.success)
        {
            Debug.LogError("CHAT: Conversation creation failed.");
            yield break;
        }

        int conversationId;

        // conversation_id arrives as a string and must parse as an int. If parsing fails, the
        // previous conversation ID stays in place and the panels do not switch.
        if (!int.TryParse(response.conversation_id, out conversationId))
        {
            Debug.LogError("CHAT: Invalid conversation ID.");
            yield break;
        }

        currentConversationId = conversationId;

        Debug.Log("CHAT: Conversation ID = " + currentConversationId);

        if (userListPanel != null)
            userListPanel.SetActive(false);

        if (conversationPanel != null)
            conversationPanel.SetActive(true);

        LoadMessages();
    }

    private void ClearMessages()
    {
        if (messagesContent == null)
            return;

        for (int i = messagesContent.childCount - 1; i >= 0; i--)
        {
            Destroy(messagesContent.GetChild(i).gameObject);
        }
    }

    private void CreateMessageItem(ChatMessageData message)
    {
        if (messageItemPrefab == null)
        {
            Debug.LogError("CHAT: Message Item Prefab is not assigned.");
            return;
        }

        if (messagesContent == null)
        {
            Debug.LogError("CHAT: Messages Content is not assigned.");
            return;
        }

        GameObject item = Instantiate(messageItemPrefab, messagesContent);

        ChatMessageItem itemScript = item.GetComponent<ChatMessageItem>();

        if (itemScript == null)
        {
            Debug.LogError("CHAT: ChatMessageItem component missing.");
            Destroy(item);
            return;
        }

        // Only the message text reaches the item; sender_id, created_at and is_read are parsed but
        // not passed on.
        itemScript.Setup(message.message);
    }

    /// <summary>
    /// These private types mirror the API's JSON keys by field name. IDs arrive as strings and are
    /// parsed with int.TryParse where they are used.
    /// </summary>
    [Serializable]
    private class ChatUsersResponse
    {
        public bool success;
        public List<ChatUserData> users;
    }

    [Serializable]
    private class ChatUserData
    {
        public string id;
        public string username;
        public string display_name;
        public string gender;
        public string age;
        public string country;
        public string city;
        public string avatar_url;
        public string bio;
        public string status;
        public string last_seen;
    }

    [Serializable]
    private class ChatConversationResponse
    {
        public bool success;
        public string conversation_id;
    }

    [Serializable]
    private class ChatMessagesResponse
    {
        public bool success;
        public List<ChatMessageData> messages;
    }

    [Serializable]
    private class ChatMessageData
    {
        public string id;
        public string sender_id;
        public string message;
        public string created_at;
        public string is_read;
    }
}
