/*
 * Mirrors other players in the city over a WebSocket. Start finds the local player and avatar id,
 * attaches the socket handlers and connects; Update pumps the socket's message queue and, while
 * the socket is open, sends the local position, yaw and avatar id every sendInterval seconds.
 * Incoming JSON is split by type into welcome, players, player_joined, player_position and
 * player_left, which create, move, reskin or remove remote avatars kept in three dictionaries
 * keyed by server player id. Shutdown, from OnDestroy or OnApplicationQuit, sets a flag that every
 * handler checks, clears the remotes and closes the socket once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using TMPro;

using NativeWebSocket;

public class CityMultiplayerManager : MonoBehaviour
{
    [Header("Server")]
    public string serverUrl = "wss://multiplayer-server.example/multiplayer/";

    [Header("Debug UI")]
    public TMP_Text onlinePlayersText;

    [Header("Multiplayer Status UI")]
    public TMP_Text statusText;
    public SimpleChatTest chatTest;

    [Header("Local Player")]
    public Transform player;

    [Header("Remote Player")]
    public GameObject remotePlayerPrefab;

    [Header("Send Settings")]
    public float sendInterval = 0.1f;

    private WebSocket websocket;

    /// <summary>
    /// Server id for this client, set by the welcome message and cleared on shutdown; remote
    /// handlers skip any entry carrying it.
    /// </summary>
    private string myPlayerId = "";
    /// <summary>
    /// Avatar id sent with each position; refreshed from PlayerAvatarManager in Start, in Update
    /// and in each send, and an empty value there leaves the previous id in place.
    /// </summary>
    private string myAvatarId = "";

    /// <summary>
    /// Keys are server player ids; remotePlayerAvatars holds the avatar id each object was built
    /// for, which a placeholder keeps too (empty, or an id not found here).
    /// </summary>
    private Dictionary<string, GameObject> remotePlayers = new Dictionary<string, GameObject>();

    private Dictionary<string, string> remotePlayerAvatars = new Dictionary<string, string>();

    /// <summary>
    /// The model's own rotation (its definition's playerRotation) that each update applies under
    /// the server yaw.
    /// </summary>
    private Dictionary<string, Quaternion> remotePlayerModelRotations = new Dictionary<string, Quaternion>();

    private float sendTimer = 0f;

    /// <summary>
    /// Latest connection or message status text, overwritten at each socket event, send failure and
    /// connect attempt.
    /// </summary>
    private string debugMessage = "";

    /// <summary>
    /// Filled by JsonUtility, so field names must match the server's JSON keys; an absent position
    /// reads as 0,0,0, which the handlers treat as a player not yet placed.
    /// </summary>
    [Serializable]
    public class PlayerData
    {
        public string id;
        public float x;
        public float y;
        public float z;
        public float rotation;
        public string avatar_id;
    }

    /// <summary>
    /// One envelope for every message type: type picks the branch, id is read by welcome and
    /// player_left, player by join and position updates, players by the full player list.
    /// </summary>
    [Serializable]
    public class ServerMessage
    {
        public string type;
        public string id;

        public PlayerData player;

        public PlayerData[] players;
    }

    /// <summary>
    /// Set by CloseMultiplayerConnection and reset only in Start; the socket callbacks and the
    /// remote handlers return early once it is set.
    /// </summary>
    private bool isShuttingDown = false;

    /// <summary>
    /// Runs synchronously up to the await on Connect; the handlers are attached before connecting
    /// so no event from the new socket is missed.
    /// </summary>
    async void Start()
    {
        isShuttingDown = false;

        Debug.Log("🔥 MULTIPLAYER STARTED");

        if (player == null)
        {
            // Falls back to the first object tagged Player when none is assigned in the inspector.
            GameObject foundPlayer = GameObject.FindWithTag("Player");

            if (foundPlayer != null)
            {
                player = foundPlayer.transform;
            }
        }

        if (player == null)
        {
            Debug.LogWarning("⚠ MULTIPLAYER: Local Player NOT FOUND!");
        }

        PlayerAvatarManager avatarManager =
            FindObjectOfType<PlayerAvatarManager>();

        if (avatarManager != null)
        {
            Debug.Log("🔥 MULTIPLAYER: PlayerAvatarManager FOUND");

            // An empty id here leaves myAvatarId unset; Update picks the id up later once the
            // avatar manager reports one.
            if (!string.IsNullOrEmpty(avatarManager.CurrentAvatarId))
            {
                myAvatarId = avatarManager.CurrentAvatarId;

                Debug.Log("🔥 MULTIPLAYER INITIAL AVATAR = " + myAvatarId);
            }
        }
        else
        {
            Debug.LogWarning("⚠ MULTIPLAYER: PlayerAvatarManager NOT FOUND!");
        }

        if (statusText == null)
        {
            Debug.LogWarning("MULTIPLAYER STATUS TEXT NOT ASSIGNED!");
        }
        else
        {
            statusText.text = "CONNECTING...";
        }

        debugMessage = "MULTIPLAYER STARTED";

        Debug.Log("MULTIPLAYER: Connecting...");

        // A new socket per Start; the previous one, if any, is not reused.
        websocket = new WebSocket(serverUrl);

        websocket.OnOpen += () =>
        {
            if (isShuttingDown)
                return;

            Debug.Log("MULTIPLAYER: CONNECTED");

            UpdateStatusUI("🟢 CONNECTED");

            debugMessage = "ONLINE";
        };

        websocket.OnError += (errorMsg) =>
        {
            if (isShuttingDown)
                return;

            Debug.LogError(
                "MULTIPLAYER ERROR: " + errorMsg
            );

            UpdateStatusUI(
                "🔴 ERROR\n\n" + errorMsg
            );

            debugMessage =
                "WEBSOCKET ERROR\n\n" +
                errorMsg;
        };

        // Runs even during shutdown so the close is logged; only a close outside shutdown clears
        // the remotes and refreshes the chat list, since shutdown has already cleared them.
        websocket.OnClose += (closeCode) =>
        {
            Debug.Log(
                "MULTIPLAYER CLOSED: " +
                closeCode.ToString()
            );

            if (!isShuttingDown)
            {
                UpdateStatusUI("⚠ DISCONNECTED");

                debugMessage =
                    "WEBSOCKET CLOSED";

                ClearAllRemotePlayers();
                NotifyChatOnlinePlayersChanged();
            }
        };

        // Messages are queued by the library and handed to this handler when Update calls
        // DispatchMessageQueue.
        websocket.OnMessage += (bytes) =>
        {
            if (isShuttingDown)
                return;

            // Frames are decoded as UTF-8 text before JSON parsing.
            string message =
                System.Text.Encoding.UTF8.GetString(
                    bytes
                );

            Debug.Log(
                "MULTIPLAYER SERVER: " +
                message
            );

            debugMessage =
                "SERVER MESSAGE RECEIVED\n\n" +
                message;

            HandleServerMessage(message);
        };

        try
        {
            debugMessage =
                "CONNECTING...";

            // Any exception from connecting is caught below and only logged; no retry is made
            // here.
            await websocket.Connect();

            if (isShuttingDown)
                return;

            debugMessage =
                "CONNECT FINISHED\n\n" +
                "STATE: " +
                websocket.State.ToString();
        }
        catch (Exception e)
        {
            if (isShuttingDown)
                return;

            Debug.LogError(
                "MULTIPLAYER CONNECT EXCEPTION:\n" +
                e
            );

            debugMessage =
                "CONNECT EXCEPTION\n\n" +
                e.Message;
        }
    }

    void Update()
    {
        // The queue is pumped before the shutdown check, so queued messages still arrive during
        // shutdown but their handler returns at once.
        if (websocket != null)
        {
            websocket.DispatchMessageQueue();
        }

        if (isShuttingDown)
            return;

        if (websocket == null)
            return;

        if (websocket.State != WebSocketState.Open)
            return;

        if (player == null)
            return;

        // Looked up every frame, so an avatar change reaches the next send without waiting for a
        // restart.
        PlayerAvatarManager avatarManager =
            FindObjectOfType<PlayerAvatarManager>();

        if (avatarManager != null)
        {
            if (
                !string.IsNullOrEmpty(
                    avatarManager.CurrentAvatarId
                )
                &&
                myAvatarId !=
                avatarManager.CurrentAvatarId
            )
            {
                myAvatarId =
                    avatarManager.CurrentAvatarId;

                Debug.Log(
                    "🔥 MULTIPLAYER AVATAR UPDATED = " +
                    myAvatarId
                );
            }
        }

        sendTimer += Time.deltaTime;

        if (sendTimer >= sendInterval)
        {
            // The timer is reset to zero rather than reduced by the interval: with 0.1 s interval
            // and 0.03 s frames, three frames give 0.09, the fourth reaches 0.12 and sends, so
            // sends are 0.12 s apart.
            sendTimer = 0f;

            SendPlayerPosition();
        }
    }

    /// <summary>
    /// Fired from Update without waiting; each call repeats the open-socket and player checks, and
    /// a failed send only sets debugMessage.
    /// </summary>
    async void SendPlayerPosition()
    {
        if (isShuttingDown)
            return;

        if (websocket == null)
            return;

        if (websocket.State != WebSocketState.Open)
            return;

        if (player == null)
            return;

        Vector3 pos = player.position;

        // Only yaw is sent; the local player's pitch and roll are dropped.
        float rot = player.eulerAngles.y;

        PlayerAvatarManager avatarManager =
    FindObjectOfType<PlayerAvatarManager>();

        if (avatarManager != null)
        {
            if (!string.IsNullOrEmpty(
                    avatarManager.CurrentAvatarId
                ))
            {
                myAvatarId =
                    avatarManager.CurrentAvatarId;
            }
        }

        // An empty id is still sent, and receivers then build a placeholder for this player.
        if (string.IsNullOrEmpty(myAvatarId))
        {
            Debug.LogWarning(
                "⚠ MULTIPLAYER: MY AVATAR ID IS EMPTY!"
            );
        }

        // Numbers are written with invariant culture so decimals use a dot whatever the system
        // locale: x of 12.5 is sent as 12.5, never 12,5.
        string json =
            "{" +
            "\"type\":\"position\"," +
            "\"x\":" + pos.x.ToString(CultureInfo.InvariantCulture) + "," +
            "\"y\":" + pos.y.ToString(CultureInfo.InvariantCulture) + "," +
            "\"z\":" + pos.z.ToString(CultureInfo.InvariantCulture) + "," +
            "\"rotation\":" + rot.ToString(CultureInfo.InvariantCulture) + "," +
            "\"avatar_id\":\"" + myAvatarId + "\"" +
            "}";

        Debug.Log(
            "📤 MULTIPLAYER SEND\n" +
            "AVATAR: " + myAvatarId +
            "\nPOSITION: " + pos
        );

        try
        {
            await websocket.SendText(json);
        }
        catch (Exception e)
        {
            if (!isShuttingDown)
            {
                debugMessage =
                    "SEND ERROR\n\n" +
                    e.Message;
            }
        }
    }

    /// <summary>
    /// Parses with JsonUtility and dispatches on type; each branch returns, so only unknown types
    /// reach the warning at the end, and any exception while parsing or handling is logged together
    /// with the raw message.
    /// </summary>
    void HandleServerMessage(string message)
    {
        if (isShuttingDown)
            return;

        try
        {
            ServerMessage data =
                JsonUtility.FromJson<ServerMessage>(
                    message
                );

            if (data == null ||
                string.IsNullOrEmpty(data.type))
            {
                Debug.LogWarning(
                    "MULTIPLAYER: Invalid server message:\n" +
                    message
                );

                return;
            }

            // ==========================================
            // WELCOME
            // ==========================================
            if (data.type == "welcome")
            {
                // Stored so later lists and updates that describe this client are skipped rather
                // than building a copy of the local player.
                myPlayerId = data.id;

                Debug.Log(
                    "MULTIPLAYER: MY PLAYER ID = " +
                    myPlayerId
                );

                return;
            }

            // ==========================================
            // EXISTING PLAYERS
            // ==========================================
            if (data.type == "players")
            {
                if (data.players == null)
                    return;

                Debug.Log(
                    "MULTIPLAYER: RECEIVED PLAYERS = " +
                    data.players.Length
                );

                foreach (PlayerData p in data.players)
                {
                    if (p == null)
                        continue;

                    if (p.id == myPlayerId)
                        continue;

                    Debug.Log(
                        "MULTIPLAYER: EXISTING PLAYER → " +
                        p.id
                    );

     // A player still at exactly 0,0,0 has reported no position yet and is skipped; its first
     // player_position message then creates it.
     if (
    p.x == 0 &&
    p.y == 0 &&
    p.z == 0
)
{
    Debug.Log(
        "⏳ WAITING FOR PLAYER POSITION → " +
        p.id
    );

    continue;
}

                    CreateOrUpdateRemotePlayer(p);
                }
                // The debug list is refreshed once after the whole list, besides the refresh each
                // creation does.
                UpdateOnlinePlayersUI();

                return;
            }

            // ==========================================
            // PLAYER JOINED
            // ==========================================
            if (data.type == "player_joined")
            {
                if (data.player == null)
                    return;

                if (data.player.id == myPlayerId)
                    return;

                Debug.Log(
                    "MULTIPLAYER: NEW PLAYER JOINED → " +
                    data.player.id +
                    " AVATAR = " +
                    data.player.avatar_id
                );

                // Same rule as the player list: a join at the origin waits for the first position
                // update.
                if (
                    data.player.x == 0 &&
                    data.player.y == 0 &&
                    data.player.z == 0
                )
                {
                    Debug.Log(
                        "⏳ NEW PLAYER WAITING FOR POSITION → " +
                        data.player.id
                    );

                    return;
                }

                CreateOrUpdateRemotePlayer(
                    data.player
                );

                return;
            }

            // ==========================================
            // PLAYER POSITION
            // ==========================================
            if (data.type == "player_position")
            {
                if (data.player == null)
                    return;

                if (data.player.id == myPlayerId)
                    return;

                Debug.Log(
                    "📥 REMOTE POSITION\n" +
                    "ID: " + data.player.id +
                    "\nAVATAR: " + data.player.avatar_id +
                    "\nPOS: " +
                    data.player.x + ", " +
                    data.player.y + ", " +
                    data.player.z
                );

                // Position updates also create unknown players, so one skipped at 0,0,0 or missed
                // when joining appears on its first update.
                CreateOrUpdateRemotePlayer(
                    data.player
                );

                return;
            }

            // ==========================================
            // PLAYER LEFT
            // ==========================================
            if (data.type == "player_left")
            {
                if (string.IsNullOrEmpty(data.id))
                    return;

                Debug.Log(
                    "MULTIPLAYER: PLAYER LEFT → " +
                    data.id
                );

                // Removal also refreshes the debug list and the chat's player list.
                RemoveRemotePlayer(data.id);

                return;
            }

            Debug.LogWarning(
                "MULTIPLAYER: UNKNOWN MESSAGE TYPE → " +
                data.type
            );
        }
        catch (Exception e)
        {
            Debug.LogError(
                "MULTIPLAYER PARSE ERROR:\n" +
                e.Message +
                "\nMESSAGE:\n" +
                message
            );
        }
    }

    /// <summary>
    /// Moves a known remote, swapping its model when avatar_id changed, or builds a new one; an
    /// entry whose object was destroyed elsewhere is dropped and rebuilt.
    /// </summary>
    void CreateOrUpdateRemotePlayer(PlayerData data)
    {
        if (isShuttingDown)
            return;

        if (data == null)
            return;

        if (string.IsNullOrEmpty(data.id))
            return;

        if (
            !string.IsNullOrEmpty(myPlayerId) &&
            data.id == myPlayerId
        )
        {
            return;
        }

        // ==========================================
        // EXISTING REMOTE
        // ==========================================
        if (remotePlayers.ContainsKey(data.id))
        {
            GameObject existing =
                remotePlayers[data.id];

            // A destroyed GameObject compares equal to null in Unity, so this also catches objects
            // removed outside this class.
            if (existing != null)
            {
                UpdateRemoteTransform(
                    existing,
                    data
                );

                // An empty avatar_id in an update keeps the current model instead of reverting to
                // a placeholder.
                if (
                    !string.IsNullOrEmpty(
                        data.avatar_id
                    )
                )
                {
                    TryUpdateRemoteAvatar(data);
                }

                UpdateOnlinePlayersUI();

                return;
            }

            // destroyed remote
            remotePlayers.Remove(data.id);

            // The stale avatar id is dropped too so the rebuild records a fresh one; the model
            // rotation entry is overwritten by CreateRemotePlayer.
            if (
                remotePlayerAvatars.ContainsKey(
                    data.id
                )
            )
            {
                remotePlayerAvatars.Remove(
                    data.id
                );
            }
        }

        // ==========================================
        // CREATE NEW
        // ==========================================
        CreateRemotePlayer(data);
    }

    /// <summary>
    /// Builds a remote from its avatar definition when avatar_id matches one, otherwise from a
    /// placeholder; then registers it, records its model rotation, places it and refreshes the
    /// debug list and the chat list.
    /// </summary>
    void CreateRemotePlayer(PlayerData data)
    {
        if (isShuttingDown)
            return;

        if (data == null)
            return;

        if (string.IsNullOrEmpty(data.id))
            return;

        if (
            !string.IsNullOrEmpty(myPlayerId) &&
            data.id == myPlayerId
        )
        {
            return;
        }

        // Refuses ids already present, so callers must remove an entry first; otherwise Add below
        // would throw on the duplicate key.
        if (
            remotePlayers.ContainsKey(data.id)
        )
        {
            return;
        }

        GameObject remote = null;

        // ==========================================
        // CREATE FROM AVATAR DEFINITION
        // ==========================================
        if (
            !string.IsNullOrEmpty(
                data.avatar_id
            )
        )
        {
            // Returns null when the auth manager, the definition list, a matching definition or
            // its prefab is missing.
            remote =
                CreateAvatarFromDefinition(
                    data
                );
        }

        if (remote == null)
        {
            Debug.Log(
                "⚠ REMOTE AVATAR ID EMPTY - CREATING PLACEHOLDER → " +
                data.id
            );

            remote =
                CreateRemotePlaceholder(
                    data
                );

            // Storing the id that was asked for (empty or not found) makes only a later different
            // avatar_id trigger a swap, so an unknown id keeps the placeholder.
            remotePlayerAvatars[data.id] = data.avatar_id;
        }
        else
        {
            remotePlayerAvatars[data.id] =
                data.avatar_id;
        }

        if (remote == null)
        {
            Debug.LogError(
                "❌ REMOTE PLAYER CREATION FAILED → " +
                data.id
            );

            return;
        }

        remote.name =
            "RemotePlayer_" +
            data.id;

        // Registered before the rotation is stored and applied; for a definition avatar
        // Inverse(yaw) * yaw * Euler(playerRotation) leaves Euler(playerRotation), and for the
        // empty placeholder it leaves identity.
        remotePlayers.Add(
            data.id,
            remote
        );

        // The creation rotation is the server yaw times the model's own rotation; the model part
        // is kept for every update.
        remotePlayerModelRotations[data.id] =
            Quaternion.Inverse(
                Quaternion.Euler(
                    0f,
                    data.rotation,
                    0f
                )
            )
            *
            remote.transform.rotation;

        // Applies the 0.3 downward offset right away.
        UpdateRemoteTransform(
            remote,
            data
        );

        Debug.Log(
            "🔥 REMOTE PLAYER CREATED → " +
            data.id +
            "\nAVATAR = " +
            data.avatar_id
        );

        // Both lists change only when a remote is added, not on each position update.
        UpdateOnlinePlayersUI();
        NotifyChatOnlinePlayersChanged();
    }

    /// <summary>
    /// Finds the definition whose id equals avatar_id in the auth manager's list and instantiates
    /// its prefab at the reported position; any missing piece yields null so the caller falls back
    /// to a placeholder.
    /// </summary>
    GameObject CreateAvatarFromDefinition(
    PlayerData data
)
    {
        if (isShuttingDown)
            return null;

        // ==========================================
        // FIND AUTH MANAGER
        // ==========================================
        CityAuthManager auth =
            FindObjectOfType<CityAuthManager>();

        if (auth == null)
        {
            Debug.LogWarning(
                "REMOTE AVATAR: CityAuthManager NOT FOUND!"
            );

            return null;
        }

        if (auth.availableAvatars == null)
        {
            Debug.LogWarning(
                "REMOTE AVATAR: availableAvatars is NULL!"
            );

            return null;
        }

        // ==========================================
        // FIND AVATAR DEFINITION
        // ==========================================
        AvatarDefinition def = null;

        // The first non-null definition with an exactly equal id wins; null entries are skipped.
        foreach (AvatarDefinition a in auth.availableAvatars)
        {
            if (a == null)
                continue;

            if (a.id == data.avatar_id)
            {
                def = a;
                break;
            }
        }

        if (def == null)
        {
            Debug.LogWarning(
                "REMOTE AVATAR NOT FOUND → " +
                data.avatar_id
            );

            return null;
        }

        if (def.prefab == null)
        {
            Debug.LogWarning(
                "REMOTE AVATAR PREFAB NULL → " +
                data.avatar_id
            );

            return null;
        }

        // ==========================================
        // CREATE MODEL
        // ==========================================
        Vector3 pos = new Vector3(
            data.x,
            data.y,
            data.z
        );

        // Yaw is applied on top of the definition's playerRotation: yaw 90 with playerRotation (0,
        // 180, 0) leaves the model at yaw 270.
        Quaternion rotation =
            Quaternion.Euler(
                0f,
                data.rotation,
                0f
            )
            *
            Quaternion.Euler(
                def.playerRotation
            );

        GameObject remote =
            Instantiate(
                def.prefab,
                pos,
                rotation
            );

        remote.name =
            "RemotePlayer_" + data.id;

        // Set to half size whatever the prefab's own scale.
        remote.transform.localScale =
            Vector3.one * 0.5f;

        // Passing true includes inactive children, so colliders on hidden parts are switched off
        // too and the remote takes part in no physics contacts or raycasts.
        Collider[] cols =
    remote.GetComponentsInChildren<Collider>(true);

        foreach (Collider c in cols)
        {
            c.enabled = false;
        }

        Debug.Log(
            "🔥 REMOTE AVATAR CREATED = " +
            data.avatar_id + " | SCALE = 0.5"
        );

        return remote;
    }

    /// <summary>
    /// Fallback model: the male_03 definition when present, built like a regular avatar at half
    /// size without colliders; otherwise an empty object placed at the reported position and yaw.
    /// </summary>
    GameObject CreateRemotePlaceholder(
        PlayerData data
    )
    {
        if (isShuttingDown)
            return null;

        CityAuthManager auth =
            FindObjectOfType<CityAuthManager>();

        if (
            auth != null &&
            auth.availableAvatars != null
        )
        {
            foreach (AvatarDefinition a in auth.availableAvatars)
            {
                if (a == null)
                    continue;

                // Only the fixed id male_03 is used, whatever avatar the remote asked for.
                if (a.id != "male_03")
                    continue;

                if (a.prefab == null)
                    continue;

                Quaternion rotation =
                    Quaternion.Euler(
                        0f,
                        data.rotation,
                        0f
                    )
                    *
                    Quaternion.Euler(
                        a.playerRotation
                    );

                GameObject temp =
                    Instantiate(
                        a.prefab,
                        new Vector3(
                            data.x,
                            data.y,
                            data.z
                        ),
                        rotation
                    );

                temp.name =
                    "RemotePlayer_" + data.id;

                temp.transform.localScale =
                    Vector3.one * 0.5f;

                foreach (
                    Collider c in
                    temp.GetComponentsInChildren<Collider>(true)
                )
                {
                    c.enabled = false;
                }

                Debug.Log(
                    "🔥 TEMP REMOTE AVATAR CREATED = male_03"
                );

                return temp;
            }
        }

        // The empty object has no renderer, so this remote is tracked and listed but not visible.
        GameObject empty =
            new GameObject(
                "RemotePlayer_" + data.id
            );

        empty.transform.position =
            new Vector3(
                data.x,
                data.y,
                data.z
            );

        empty.transform.rotation =
            Quaternion.Euler(
                0f,
                data.rotation,
                0f
            );

        Debug.LogWarning(
            "⚠ male_03 NOT FOUND - Invisible Remote created"
        );

        return empty;
    }

    /// <summary>
    /// Rebuilds the remote when the reported avatar id differs from the recorded one; the old
    /// object and both map entries are removed first, since CreateRemotePlayer refuses ids already
    /// present.
    /// </summary>
    void TryUpdateRemoteAvatar(PlayerData data)
    {
        if (isShuttingDown)
            return;

        if (string.IsNullOrEmpty(data.avatar_id))
            return;

        if (!remotePlayers.ContainsKey(data.id))
            return;

        // With no recorded avatar the old id counts as empty, so any non-empty new id triggers a
        // rebuild.
        string oldAvatar = "";

        if (
            remotePlayerAvatars.ContainsKey(
                data.id
            )
        )
        {
            oldAvatar =
                remotePlayerAvatars[data.id];
        }

        if (oldAvatar == data.avatar_id)
            return;

        Debug.Log(
            "🔄 REMOTE AVATAR CHANGED\n" +
            "PLAYER: " + data.id +
            "\nOLD: " + oldAvatar +
            "\nNEW: " + data.avatar_id
        );

        GameObject oldRemote =
            remotePlayers[data.id];

        if (oldRemote != null)
        {
            // Destroy is deferred to the end of the frame, so the old and new objects both exist
            // until then.
            Destroy(oldRemote);
        }

        remotePlayers.Remove(data.id);

        remotePlayerAvatars.Remove(data.id);

        // CreateRemotePlayer stores the new model rotation and applies the current position.
        CreateRemotePlayer(data);
    }

    /// <summary>
    /// Places the remote 0.3 below the reported height: a report at y 1.0 puts the object at y 0.7.
    /// </summary>
    void UpdateRemoteTransform(
        GameObject remote,
        PlayerData data)
    {
        if (remote == null)
            return;

        remote.transform.position =
            new Vector3(
                data.x,
                data.y - 0.3f,
                data.z
            );

        // The server yaw is applied after the model's own rotation, as at creation.
        remote.transform.rotation =
            Quaternion.Euler(
                0f,
                data.rotation,
                0f
            )
            *
            remotePlayerModelRotations[data.id];
    }

    /// <summary>
    /// Destroys and forgets one remote; the log and both list refreshes run even when the id is
    /// unknown.
    /// </summary>
    void RemoveRemotePlayer(string id)
    {
        if (string.IsNullOrEmpty(id))
            return;

        if (remotePlayers.ContainsKey(id))
        {
            GameObject remote =
                remotePlayers[id];

            if (remote != null)
            {
                Destroy(remote);
            }

            remotePlayers.Remove(id);

            remotePlayerModelRotations.Remove(id);
        }
        // Checked outside the block above, so a leftover avatar entry is cleared even when no
        // object is registered for the id.
        if (
            remotePlayerAvatars.ContainsKey(id)
        )
        {
            remotePlayerAvatars.Remove(id);
        }

        Debug.Log(
            "MULTIPLAYER: REMOTE PLAYER REMOVED → " +
            id
        );

        UpdateOnlinePlayersUI();
        NotifyChatOnlinePlayersChanged();
    }

    /// <summary>
    /// Destroys every remote and empties all three maps; the chat is not notified here, so callers
    /// that need it call NotifyChatOnlinePlayersChanged themselves, as OnClose does.
    /// </summary>
    void ClearAllRemotePlayers()
    {
        Debug.Log(
            "🧹 MULTIPLAYER: CLEARING ALL REMOTE PLAYERS"
        );

        foreach (
            KeyValuePair<string, GameObject>
            pair in remotePlayers
        )
        {
            if (pair.Value != null)
            {
                Destroy(pair.Value);
            }
        }

        remotePlayers.Clear();

        remotePlayerAvatars.Clear();

        remotePlayerModelRotations.Clear();

        UpdateOnlinePlayersUI();
    }

    /// <summary>
    /// Runs once: the flag set first turns later calls and the socket callbacks into early returns.
    /// It clears the remotes and status, closes the socket only if it is open, then drops the
    /// socket and both ids.
    /// </summary>
    async void CloseMultiplayerConnection()
    {
        if (isShuttingDown)
            return;

        isShuttingDown = true;

        Debug.Log(
            "🛑 MULTIPLAYER: SHUTTING DOWN"
        );

        ClearAllRemotePlayers();

        if (statusText != null)
        {
            statusText.text =
                "DISCONNECTED";
        }

        if (websocket == null)
            return;

        try
        {
            // A socket that is still connecting or already closed is dropped without a close call.
            if (
                websocket.State ==
                WebSocketState.Open
            )
            {
                Debug.Log(
                    "🛑 MULTIPLAYER: CLOSING WEBSOCKET..."
                );

                await websocket.Close();
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning(
                "MULTIPLAYER CLOSE ERROR: " +
                e.Message
            );
        }

        // With the socket gone, Update no longer pumps its queue or sends.
        websocket = null;

        myPlayerId = "";
        myAvatarId = "";

        Debug.Log(
            "✅ MULTIPLAYER: CONNECTION CLOSED"
        );
    }

    /// <summary>
    /// Quit and destroy both call close; whichever comes second returns at once on the flag.
    /// </summary>
    void OnDestroy()
    {
        Debug.Log(
            "🧹 MULTIPLAYER MANAGER DESTROYED"
        );

        CloseMultiplayerConnection();
    }

    void OnApplicationQuit()
    {
        Debug.Log(
            "🛑 MULTIPLAYER APPLICATION QUIT"
        );

        CloseMultiplayerConnection();
    }

    /// <summary>
    /// Rebuilds the debug text from scratch, listing each live remote with its recorded avatar id,
    /// or Unknown when empty, and its position to two decimals.
    /// </summary>
    void UpdateOnlinePlayersUI()
    {
        if (onlinePlayersText == null)
            return;

        string text =
            "ONLINE PLAYERS\n\n";

        foreach (
            KeyValuePair<string, GameObject>
            remote in remotePlayers
        )
        {
            GameObject remotePlayer =
                remote.Value;

            // Destroyed objects compare equal to null and are left out of the text while still
            // kept in the map.
            if (remotePlayer == null)
                continue;

            Vector3 pos =
                remotePlayer.transform.position;

            string avatarName = "";

            if (
                remotePlayerAvatars.ContainsKey(
                    remote.Key
                )
            )
            {
                avatarName =
                    remotePlayerAvatars[
                        remote.Key
                    ];
            }

            if (string.IsNullOrEmpty(
                    avatarName
                ))
            {
                avatarName = "Unknown";
            }

            text +=
                "ID: " + remote.Key +
                "\nAVATAR: " + avatarName +
                "\nPOS: " +
                pos.ToString("F2") +
                "\n\n";
        }

        onlinePlayersText.text = text;
    }

    void UpdateStatusUI(string text)
    {
        if (statusText != null)
        {
            statusText.text = text;
        }
    }
    /// <summary>
    /// Does nothing when no chat panel is assigned.
    /// </summary>
    public void NotifyChatOnlinePlayersChanged()
    {
        if (chatTest != null)
        {
            chatTest.LoadOnlinePlayers();
        }
    }
    /// <summary>
    /// Returns a new list of remote ids on each call, never including this client; ids whose
    /// objects were destroyed elsewhere stay in it until their entry is removed.
    /// </summary>
    public List<string> GetOnlinePlayerIds()
    {
        List<string> ids =
    new List<string>();

        foreach (
            KeyValuePair<string, GameObject> p
            in remotePlayers
        )
        {
            ids.Add(p.Key);
        }

        return ids;
    }

    Vector3 GetLocalAvatarScale()
    {
        PlayerAvatarManager avatarManager =
            FindObjectOfType<PlayerAvatarManager>();

        if (avatarManager != null)
        {
            return avatarManager.transform.localScale;
        }

        return Vector3.one;
    }
}
