// Stand-in for the game's servers (city API, wallet, updates, buildings, multiplayer): not the real server.
using System.Globalization;
using System.Net.WebSockets;
using System.Text.Json;

/// <summary>
/// The multiplayer WebSocket of one app instance: welcome, players, player_joined,
/// player_position and player_left, as CityMultiplayerManager reads them.
/// </summary>
internal sealed class MultiplayerHub
{
    private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions();

    private readonly object gate = new object();
    private readonly Dictionary<string, Player> players = new Dictionary<string, Player>();
    private int lastId;

    private sealed class Player
    {
        public string Id;
        public WebSocket Socket;
        public readonly SemaphoreSlim SendLock = new SemaphoreSlim(1, 1);
        public float X;
        public float Y;
        public float Z;
        public float Rotation;
        public string AvatarId = "";

        public object State()
        {
            return new { id = Id, x = X, y = Y, z = Z, rotation = Rotation, avatar_id = AvatarId };
        }
    }

    public async Task RunAsync(WebSocket socket, CancellationToken token)
    {
        Player me = new Player { Socket = socket };
        List<Player> others;
        object joined;

        // The new player's own sends are held until welcome and players are out, so no
        // broadcast reaches it before them.
        await me.SendLock.WaitAsync();
        try
        {
            object[] roster;
            lock (gate)
            {
                me.Id = (++lastId).ToString(CultureInfo.InvariantCulture);
                players[me.Id] = me;
                roster = players.Values.OrderBy(p => int.Parse(p.Id, CultureInfo.InvariantCulture)).Select(p => p.State()).ToArray();
                others = players.Values.Where(p => p != me).ToList();
                joined = me.State();
            }

            await WriteAsync(me, new { type = "welcome", id = me.Id });
            await WriteAsync(me, new { type = "players", players = roster });
        }
        finally
        {
            me.SendLock.Release();
        }

        await BroadcastAsync(others, new { type = "player_joined", player = joined });

        try
        {
            await ReceiveAsync(me, token);
        }
        catch (Exception e) when (e is WebSocketException || e is OperationCanceledException)
        {
        }
        finally
        {
            lock (gate)
            {
                players.Remove(me.Id);
                others = players.Values.ToList();
            }

            await BroadcastAsync(others, new { type = "player_left", id = me.Id });
        }

        if (socket.State == WebSocketState.CloseReceived)
        {
            try
            {
                await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
            }
            catch (WebSocketException)
            {
            }
        }
    }

    private async Task ReceiveAsync(Player me, CancellationToken token)
    {
        byte[] buffer = new byte[4096];
        using MemoryStream message = new MemoryStream();

        while (me.Socket.State == WebSocketState.Open)
        {
            WebSocketReceiveResult result = await me.Socket.ReceiveAsync(new ArraySegment<byte>(buffer), token);
            if (result.MessageType == WebSocketMessageType.Close)
            {
                return;
            }

            message.Write(buffer, 0, result.Count);
            if (!result.EndOfMessage)
            {
                continue;
            }

            if (result.MessageType == WebSocketMessageType.Text)
            {
                await HandleAsync(me, message.ToArray());
            }

            message.SetLength(0);
        }
    }

    private async Task HandleAsync(Player me, byte[] data)
    {
        object update;
        List<Player> others;

        try
        {
            using JsonDocument document = JsonDocument.Parse(data);
            JsonElement root = document.RootElement;
            if (root.ValueKind != JsonValueKind.Object ||
                !root.TryGetProperty("type", out JsonElement type) ||
                type.ValueKind != JsonValueKind.String ||
                type.GetString() != "position")
            {
                return;
            }

            lock (gate)
            {
                me.X = Number(root, "x", me.X);
                me.Y = Number(root, "y", me.Y);
                me.Z = Number(root, "z", me.Z);
                me.Rotation = Number(root, "rotation", me.Rotation);
                if (root.TryGetProperty("avatar_id", out JsonElement avatar) && avatar.ValueKind == JsonValueKind.String)
                {
                    me.AvatarId = avatar.GetString();
                }

                update = new { type = "player_position", player = me.State() };
                others = players.Values.Where(p => p != me).ToList();
            }
        }
        catch (JsonException)
        {
            return;
        }

        await BroadcastAsync(others, update);
    }

    private static float Number(JsonElement root, string name, float current)
    {
        return root.TryGetProperty(name, out JsonElement value) && value.ValueKind == JsonValueKind.Number && value.TryGetSingle(out float number)
            ? number
            : current;
    }

    private static Task BroadcastAsync(List<Player> targets, object message)
    {
        return Task.WhenAll(targets.Select(p => SendAsync(p, message)));
    }

    private static async Task SendAsync(Player player, object message)
    {
        await player.SendLock.WaitAsync();
        try
        {
            await WriteAsync(player, message);
        }
        finally
        {
            player.SendLock.Release();
        }
    }

    /// <summary>
    /// Sends one text message; the caller holds the player's SendLock. A socket that is gone or
    /// stuck for 5 s is skipped.
    /// </summary>
    private static async Task WriteAsync(Player player, object message)
    {
        byte[] bytes = JsonSerializer.SerializeToUtf8Bytes(message, JsonOptions);
        try
        {
            if (player.Socket.State != WebSocketState.Open)
            {
                return;
            }

            using CancellationTokenSource timeout = new CancellationTokenSource(TimeSpan.FromSeconds(5));
            await player.Socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, timeout.Token);
        }
        catch (Exception e) when (e is WebSocketException || e is OperationCanceledException || e is ObjectDisposedException)
        {
        }
    }
}
