// Stand-in for the game's servers (city API, wallet, updates, buildings, multiplayer): not the real server.
using System.Globalization;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.StaticFiles;
using QRCoder;

/// <summary>
/// Builds the stand-in server: every endpoint of GAMESERVER.md over in-memory state that belongs
/// to one app instance, and the data files in AppContext.BaseDirectory/data.
/// </summary>
public static class GameServerApp
{
    private static readonly FileExtensionContentTypeProvider ContentTypes = new FileExtensionContentTypeProvider();

    public static WebApplication Create(string[] args)
    {
        return Create(args, false);
    }

    /// <summary>
    /// Starts a fresh server on a free loopback port and returns it with its base URL; it logs
    /// nothing.
    /// </summary>
    public static async Task<(WebApplication App, string Url)> StartAsync()
    {
        WebApplication app = Create(new[] { "--urls", "http://127.0.0.1:0" }, true);
        await app.StartAsync();
        IServerAddressesFeature addresses = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>();
        return (app, addresses.Addresses.First().TrimEnd('/'));
    }

    private static WebApplication Create(string[] args, bool quiet)
    {
        WebApplicationBuilder builder = WebApplication.CreateBuilder(args);

        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
        {
            builder.WebHost.UseUrls("http://127.0.0.1:5080");
        }

        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.Logging.AddFilter("Microsoft.Hosting.Lifetime", quiet ? LogLevel.Warning : LogLevel.Information);
        builder.Services.ConfigureHttpJsonOptions(options =>
        {
            options.SerializerOptions.PropertyNamingPolicy = null;
            options.SerializerOptions.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull;
            options.SerializerOptions.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping;
        });

        WebApplication app = builder.Build();
        string dataDir = Path.Combine(AppContext.BaseDirectory, "data");
        CityState city = new CityState(dataDir);
        MultiplayerHub hub = new MultiplayerHub();

        app.UseWebSockets();
        MapCityApi(app, city);
        MapWallet(app, city);
        MapServices(app, city, dataDir);

        app.Map("/multiplayer", async (HttpContext context) =>
        {
            if (!context.WebSockets.IsWebSocketRequest)
            {
                context.Response.StatusCode = 400;
                return;
            }

            using WebSocket socket = await context.WebSockets.AcceptWebSocketAsync();
            using CancellationTokenSource stop = CancellationTokenSource.CreateLinkedTokenSource(
                context.RequestAborted, app.Lifetime.ApplicationStopping);
            await hub.RunAsync(socket, stop.Token);
        });

        return app;
    }

    private static void MapCityApi(WebApplication app, CityState city)
    {
        RouteGroupBuilder api = app.MapGroup("/wp-json/metacity/v1");

        api.MapPost("/register", async (HttpRequest request) =>
        {
            Dictionary<string, string> fields = await ReadFieldsAsync(request);
            if (fields == null)
            {
                return BadBody();
            }

            string email = Field(fields, "email").Trim();
            string password = Field(fields, "password");
            string username = Field(fields, "username").Trim();
            string displayName = Field(fields, "display_name").Trim();

            lock (city.Gate)
            {
                if (city.Users.Any(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase)))
                {
                    return Fail("This email is already registered.");
                }

                if (city.Users.Any(u => string.Equals(u.Username, username, StringComparison.OrdinalIgnoreCase)))
                {
                    return Fail("This username is already taken.");
                }

                string now = CityState.Now();
                User user = new User
                {
                    Id = city.Users.Count + 1,
                    Email = email,
                    PasswordHash = CityState.Hash(password),
                    Username = username,
                    DisplayName = displayName.Length > 0 ? displayName : username,
                    LastSeen = now,
                    CreatedAt = now,
                    UpdatedAt = now
                };
                city.Users.Add(user);
                return Results.Json(new { success = true, message = "Account created. You can log in now.", user = city.UserJson(user) });
            }
        });

        api.MapPost("/login", async (HttpRequest request) =>
        {
            Dictionary<string, string> fields = await ReadFieldsAsync(request);
            if (fields == null)
            {
                return BadBody();
            }

            string email = Field(fields, "email").Trim();
            string password = Field(fields, "password");

            if (email.Length == 0 || password.Length == 0)
            {
                return Fail("Email and password are required.");
            }

            lock (city.Gate)
            {
                User user = city.Users.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));
                if (user == null || user.PasswordHash != CityState.Hash(password))
                {
                    return Fail("Invalid email or password.");
                }

                string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
                city.Tokens[token] = user.Id;
                user.LastSeen = CityState.Now();
                return Results.Json(new
                {
                    success = true,
                    message = "Login successful.",
                    token,
                    expires_at = DateTime.UtcNow.AddDays(7).ToString(CityState.TimeFormat, CultureInfo.InvariantCulture),
                    user = city.UserJson(user)
                });
            }
        });

        api.MapGet("/me", (HttpRequest request) =>
        {
            User user = city.Authenticate(request);
            if (user == null)
            {
                return Unauthorized();
            }

            lock (city.Gate)
            {
                return Results.Json(new { success = true, user = city.UserJson(user) });
            }
        });

        api.MapGet("/my-land", (HttpRequest request) =>
        {
            User user = city.Authenticate(request);
            if (user == null)
            {
                return Unauthorized();
            }

            JsonNode land = null;
            JsonNode rental = null;

            if (city.Lands.TryGetValue(user.Username, out JsonElement entry))
            {
                land = Child(entry, "land");
                rental = Child(entry, "rental");
            }

            if (land != null)
            {
                land["user_id"] = user.Id;
            }

            return Results.Json(new
            {
                success = true,
                has_land = land != null,
                message = land != null ? "Land found." : "No land is assigned to this user yet.",
                land,
                rental
            });
        });

        api.MapPost("/profile/update", (HttpRequest request) => ForUserAsync(city, request, (user, fields) =>
        {
            lock (city.Gate)
            {
                void Set(string key, Action<string> apply)
                {
                    if (fields.TryGetValue(key, out string value))
                    {
                        apply((value ?? "").Trim());
                    }
                }

                Set("gender", v => user.Gender = v);
                Set("age", v => user.Age = v);
                Set("country", v => user.Country = v);
                Set("city", v => user.City = v);
                Set("bio", v => user.Bio = v);
                Set("avatar_id", v => user.AvatarId = v);
                Set("instagram", v => user.Instagram = v);
                Set("telegram", v => user.Telegram = v);
                Set("whatsapp", v => user.Whatsapp = v);
                Set("website", v => user.Website = v);
                user.UpdatedAt = CityState.Now();
                return Results.Json(new { success = true, user = city.UserJson(user) });
            }
        }));

        api.MapGet("/chat/users", (HttpRequest request) =>
        {
            User user = city.Authenticate(request);
            if (user == null)
            {
                return Unauthorized();
            }

            lock (city.Gate)
            {
                var users = city.Users.Where(u => u.Id != user.Id).Select(u => new
                {
                    id = u.Id.ToString(CultureInfo.InvariantCulture),
                    username = u.Username,
                    display_name = u.DisplayName,
                    gender = u.Gender,
                    age = u.Age,
                    country = u.Country,
                    city = u.City,
                    avatar_url = u.AvatarUrl,
                    bio = u.Bio,
                    status = city.Status(u),
                    last_seen = u.LastSeen
                }).ToList();
                return Results.Json(new { success = true, users });
            }
        });

        api.MapPost("/chat/conversation", (HttpRequest request) => ForUserAsync(city, request, (user, fields) =>
        {
            lock (city.Gate)
            {
                if (!int.TryParse(Field(fields, "user_id"), out int otherId) || otherId == user.Id || city.FindUser(otherId) == null)
                {
                    return Fail("User not found.");
                }

                Conversation conversation = city.Conversations.Values.FirstOrDefault(c => c.Has(user.Id) && c.Has(otherId));
                if (conversation == null)
                {
                    conversation = new Conversation { Id = city.Conversations.Count + 1, UserA = user.Id, UserB = otherId };
                    city.Conversations[conversation.Id] = conversation;
                }

                return Results.Json(new { success = true, conversation_id = conversation.Id.ToString(CultureInfo.InvariantCulture) });
            }
        }));

        api.MapPost("/chat/send", (HttpRequest request) => ForUserAsync(city, request, (user, fields) =>
        {
            string text = Field(fields, "message").Trim();

            lock (city.Gate)
            {
                IResult refusal = city.CheckConversation(Field(fields, "conversation_id"), user, out Conversation conversation);
                if (refusal != null)
                {
                    return refusal;
                }

                if (text.Length == 0)
                {
                    return Fail("Message is empty.");
                }

                ChatMessage message = new ChatMessage { Id = ++city.LastMessageId, SenderId = user.Id, Text = text, CreatedAt = CityState.Now() };
                conversation.Messages.Add(message);
                return Results.Json(new { success = true, message_id = message.Id.ToString(CultureInfo.InvariantCulture) });
            }
        }));

        api.MapGet("/chat/messages", (HttpRequest request) =>
        {
            User user = city.Authenticate(request);
            if (user == null)
            {
                return Unauthorized();
            }

            lock (city.Gate)
            {
                IResult refusal = city.CheckConversation(request.Query["conversation_id"].ToString(), user, out Conversation conversation);
                if (refusal != null)
                {
                    return refusal;
                }

                foreach (ChatMessage message in conversation.Messages.Where(m => m.SenderId != user.Id))
                {
                    message.IsRead = true;
                }

                var messages = conversation.Messages.Select(m => new
                {
                    id = m.Id.ToString(CultureInfo.InvariantCulture),
                    sender_id = m.SenderId.ToString(CultureInfo.InvariantCulture),
                    message = m.Text,
                    created_at = m.CreatedAt,
                    is_read = m.IsRead ? "1" : "0"
                }).ToList();
                return Results.Json(new { success = true, messages });
            }
        });

        api.MapGet("/coins/balance", (HttpRequest request) =>
        {
            User user = city.Authenticate(request);
            if (user == null)
            {
                return Unauthorized();
            }

            lock (city.Gate)
            {
                return Results.Json(new { success = true, user_id = user.Id, coins = user.Coins });
            }
        });

        api.MapPost("/coins/collect", (HttpRequest request) =>
        {
            User user = city.Authenticate(request);
            if (user == null)
            {
                return Unauthorized();
            }

            lock (city.Gate)
            {
                user.Coins++;
                return Results.Json(new { success = true, message = "Coin collected.", user_id = user.Id, coins = user.Coins });
            }
        });
    }

    private static void MapWallet(WebApplication app, CityState city)
    {
        RouteGroupBuilder page = app.MapGroup("/wp-json/metapage/v1");

        page.MapGet("/wallet/balance", (HttpRequest request) =>
        {
            string wallet = request.Query["wallet"].ToString().Trim();
            if (wallet.Length == 0)
            {
                return Fail("Wallet address is required.");
            }

            lock (city.Gate)
            {
                city.WalletCoins.TryGetValue(wallet, out int coins);
                return Results.Json(new { success = true, wallet, coins });
            }
        });

        page.MapPost("/coins/collect", async (HttpRequest request) =>
        {
            Dictionary<string, string> fields = await ReadFieldsAsync(request);
            if (fields == null)
            {
                return BadBody();
            }

            string wallet = Field(fields, "wallet").Trim();
            if (wallet.Length == 0)
            {
                return Fail("Wallet address is required.");
            }

            lock (city.Gate)
            {
                city.WalletCoins.TryGetValue(wallet, out int coins);
                city.WalletCoins[wallet] = ++coins;
                return Results.Json(new { success = true, wallet, coins });
            }
        });

        RouteGroupBuilder bridge = app.MapGroup("/mp6/walletbridge3/api");

        bridge.MapGet("/health", () => Results.Json(new { success = true, status = "ok" }));

        bridge.MapPost("/session/create", (HttpRequest request) =>
        {
            string session = Convert.ToHexString(RandomNumberGenerator.GetBytes(12)).ToLowerInvariant();
            lock (city.Gate)
            {
                city.Sessions[session] = "";
            }

            string qr = request.Scheme + "://" + request.Host + "/mp6/walletbridge3/?session=" + session;
            return Results.Json(new { success = true, session, qr });
        });

        bridge.MapGet("/session/{id}", (string id) =>
        {
            lock (city.Gate)
            {
                if (!city.Sessions.TryGetValue(id, out string wallet))
                {
                    return Results.Json(new { success = false, message = "Session not found." }, statusCode: 404);
                }

                return Results.Json(new { success = true, session = id, wallet });
            }
        });

        bridge.MapPost("/session/{id}/wallet", async (string id, HttpRequest request) =>
        {
            Dictionary<string, string> fields = await ReadFieldsAsync(request);
            if (fields == null)
            {
                return BadBody();
            }

            string wallet = Field(fields, "wallet").Trim();

            lock (city.Gate)
            {
                if (!city.Sessions.ContainsKey(id))
                {
                    return Results.Json(new { success = false, message = "Session not found." }, statusCode: 404);
                }

                if (wallet.Length == 0)
                {
                    return Fail("Wallet address is required.");
                }

                city.Sessions[id] = wallet;
                return Results.Json(new { success = true, session = id, wallet });
            }
        });
    }

    private static void MapServices(WebApplication app, CityState city, string dataDir)
    {
        app.MapGet("/v1/create-qr-code", (HttpRequest request) =>
        {
            string data = request.Query["data"].ToString();
            if (data.Length == 0)
            {
                return Results.Json(new { success = false, message = "Missing data." }, statusCode: 400);
            }

            string sizeText = request.Query["size"].ToString();
            int x = sizeText.IndexOf('x', StringComparison.OrdinalIgnoreCase);
            if (!int.TryParse(x >= 0 ? sizeText.Substring(0, x) : sizeText, out int size))
            {
                size = 200;
            }

            using QRCodeGenerator generator = new QRCodeGenerator();
            using QRCodeData code = generator.CreateQrCode(data, QRCodeGenerator.ECCLevel.M);
            int pixelsPerModule = Math.Max(1, size / code.ModuleMatrix.Count);
            byte[] png = new PngByteQRCode(code).GetGraphic(pixelsPerModule);
            return Results.File(png, "image/png");
        });

        app.MapGet("/updates/windows/version.json", (HttpRequest request) =>
        {
            JsonNode info = JsonNode.Parse(city.VersionJson);
            string url = (string)info["download_url"];
            if (url != null && url.StartsWith('/'))
            {
                info["download_url"] = request.Scheme + "://" + request.Host + url;
            }

            return Results.Json(info);
        });

        app.MapGet("/updates/windows/{file}", (string file) => DataFile(dataDir, "updates", file));

        IResult Buildings(HttpRequest request)
        {
            string block = request.Query["block_id"].ToString().Trim();
            if (block.Length == 0)
            {
                return Results.Json(new { success = false, message = "Missing block_id.", block, buildings = Array.Empty<JsonElement>() });
            }

            city.Buildings.TryGetValue(block, out List<JsonElement> buildings);
            return Results.Json(new { success = true, block, buildings = buildings ?? new List<JsonElement>() });
        }

        app.MapGet("/wp-json/gallarel/v1/block/buildings", Buildings);
        app.MapGet("/wp-json/cityblocks/v1/block/buildings", Buildings);

        app.MapGet("/city-assets/buildings/{id}/model.glb", (string id) =>
            city.ModelIds.Contains(id) ? DataFile(dataDir, "models", "cube.glb") : Results.NotFound());

        app.MapGet("/cinema/{file}", (string file) => DataFile(dataDir, "cinema", file));
    }

    private static IResult DataFile(string dataDir, string folder, string file)
    {
        if (string.IsNullOrEmpty(file) || file.Contains("..") || file.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
        {
            return Results.NotFound();
        }

        string path = Path.Combine(dataDir, folder, file);
        if (!File.Exists(path))
        {
            return Results.NotFound();
        }

        string extension = Path.GetExtension(path).ToLowerInvariant();
        string contentType = extension == ".glb" ? "model/gltf-binary" : extension == ".zip" ? "application/zip" : null;
        if (contentType == null && !ContentTypes.TryGetContentType(path, out contentType))
        {
            contentType = "application/octet-stream";
        }

        return Results.File(path, contentType, enableRangeProcessing: true);
    }

    /// <summary>
    /// Reads a form or a JSON object into strings (numbers and booleans as their JSON text);
    /// null when the body is not valid JSON.
    /// </summary>
    private static async Task<Dictionary<string, string>> ReadFieldsAsync(HttpRequest request)
    {
        Dictionary<string, string> fields = new Dictionary<string, string>();

        if (request.HasFormContentType)
        {
            IFormCollection form = await request.ReadFormAsync();
            foreach (KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues> pair in form)
            {
                fields[pair.Key] = pair.Value.ToString();
            }

            return fields;
        }

        using StreamReader reader = new StreamReader(request.Body, Encoding.UTF8);
        string text = await reader.ReadToEndAsync();
        if (string.IsNullOrWhiteSpace(text))
        {
            return fields;
        }

        try
        {
            using JsonDocument document = JsonDocument.Parse(text);
            if (document.RootElement.ValueKind != JsonValueKind.Object)
            {
                return null;
            }

            foreach (JsonProperty property in document.RootElement.EnumerateObject())
            {
                fields[property.Name] = property.Value.ValueKind switch
                {
                    JsonValueKind.String => property.Value.GetString(),
                    JsonValueKind.Null => null,
                    _ => property.Value.GetRawText()
                };
            }

            return fields;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private static string Field(Dictionary<string, string> fields, string key)
    {
        return fields.TryGetValue(key, out string value) && value != null ? value : "";
    }

    private static JsonNode Child(JsonElement entry, string name)
    {
        return entry.ValueKind == JsonValueKind.Object && entry.TryGetProperty(name, out JsonElement value) && value.ValueKind == JsonValueKind.Object
            ? JsonNode.Parse(value.GetRawText())
            : null;
    }

    internal static IResult Fail(string message)
    {
        return Results.Json(new { success = false, message });
    }

    /// <summary>Answers a signed-in caller with the fields of its body: 401 without a known token, 400 for a malformed body.</summary>
    private static async Task<IResult> ForUserAsync(CityState city, HttpRequest request, Func<User, Dictionary<string, string>, IResult> answer)
    {
        User user = city.Authenticate(request);
        if (user == null)
        {
            return Unauthorized();
        }

        Dictionary<string, string> fields = await ReadFieldsAsync(request);
        return fields == null ? BadBody() : answer(user, fields);
    }

    private static IResult BadBody()
    {
        return Results.Json(new { success = false, message = "Malformed request body." }, statusCode: 400);
    }

    private static IResult Unauthorized()
    {
        return Results.Json(new { success = false, message = "Not logged in: missing or invalid token." }, statusCode: 401);
    }
}

internal sealed class User
{
    public int Id;
    public string Email;
    public string PasswordHash;
    public string Username;
    public string DisplayName;
    public string Gender = "";
    public string Age = "";
    public string Country = "";
    public string City = "";
    public string AvatarId = "";
    public string AvatarUrl = "";
    public string Bio = "";
    public string Instagram = "";
    public string Telegram = "";
    public string Whatsapp = "";
    public string Website = "";
    public string LastSeen;
    public string CreatedAt;
    public string UpdatedAt;
    public int Coins;
}

internal sealed class ChatMessage
{
    public int Id;
    public int SenderId;
    public string Text;
    public string CreatedAt;
    public bool IsRead;
}

internal sealed class Conversation
{
    public int Id;
    public int UserA;
    public int UserB;
    public readonly List<ChatMessage> Messages = new List<ChatMessage>();

    public bool Has(int userId)
    {
        return UserA == userId || UserB == userId;
    }
}

/// <summary>
/// The state of one app instance: data files read at start (read-only afterwards) and the
/// in-memory users, tokens, chats, coins and wallet sessions, guarded by Gate.
/// </summary>
internal sealed class CityState
{
    public const string TimeFormat = "yyyy-MM-dd HH:mm:ss";

    public readonly object Gate = new object();
    public readonly List<User> Users = new List<User>();
    public readonly Dictionary<string, int> Tokens = new Dictionary<string, int>();
    public readonly Dictionary<int, Conversation> Conversations = new Dictionary<int, Conversation>();
    public readonly Dictionary<string, int> WalletCoins = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
    public readonly Dictionary<string, string> Sessions = new Dictionary<string, string>();
    public int LastMessageId;

    public readonly Dictionary<string, JsonElement> Lands = new Dictionary<string, JsonElement>(StringComparer.OrdinalIgnoreCase);
    public readonly Dictionary<string, List<JsonElement>> Buildings = new Dictionary<string, List<JsonElement>>(StringComparer.OrdinalIgnoreCase);
    public readonly HashSet<string> ModelIds = new HashSet<string> { "BLD-00002", "MGE-00002" };
    public readonly string VersionJson;

    public CityState(string dataDir)
    {
        using (JsonDocument lands = JsonDocument.Parse(File.ReadAllText(Path.Combine(dataDir, "lands.json"))))
        {
            foreach (JsonProperty entry in lands.RootElement.EnumerateObject())
            {
                Lands[entry.Name] = entry.Value.Clone();
            }
        }

        using (JsonDocument buildings = JsonDocument.Parse(File.ReadAllText(Path.Combine(dataDir, "buildings.json"))))
        {
            foreach (JsonElement building in buildings.RootElement.EnumerateArray())
            {
                string block = building.GetProperty("block_id").GetString();
                if (!Buildings.TryGetValue(block, out List<JsonElement> list))
                {
                    list = new List<JsonElement>();
                    Buildings[block] = list;
                }

                list.Add(building.Clone());
                ModelIds.Add(building.GetProperty("building_id").GetString());
            }
        }

        VersionJson = File.ReadAllText(Path.Combine(dataDir, "version.json"));
    }

    public static string Now()
    {
        return DateTime.UtcNow.ToString(TimeFormat, CultureInfo.InvariantCulture);
    }

    public static string Hash(string password)
    {
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password)));
    }

    /// <summary>
    /// The user of the request's bearer token, or null when it is missing or unknown.
    /// </summary>
    public User Authenticate(HttpRequest request)
    {
        string header = request.Headers.Authorization.ToString();
        if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        lock (Gate)
        {
            if (!Tokens.TryGetValue(header.Substring(7).Trim(), out int id))
            {
                return null;
            }

            User user = FindUser(id);
            user.LastSeen = Now();
            return user;
        }
    }

    public User FindUser(int id)
    {
        return id >= 1 && id <= Users.Count ? Users[id - 1] : null;
    }

    public string Status(User user)
    {
        return Tokens.ContainsValue(user.Id) ? "online" : "offline";
    }

    /// <summary>
    /// Null when the caller may use the conversation; otherwise the answer to send.
    /// </summary>
    public IResult CheckConversation(string idText, User user, out Conversation conversation)
    {
        conversation = null;
        if (!int.TryParse(idText, out int id) || !Conversations.TryGetValue(id, out conversation))
        {
            return GameServerApp.Fail("Conversation not found.");
        }

        if (!conversation.Has(user.Id))
        {
            return Results.Json(new { success = false, message = "You are not in this conversation." }, statusCode: 403);
        }

        return null;
    }

    public object UserJson(User u)
    {
        return new
        {
            id = u.Id,
            email = u.Email,
            username = u.Username,
            display_name = u.DisplayName,
            gender = u.Gender,
            age = u.Age,
            country = u.Country,
            city = u.City,
            avatar_id = u.AvatarId,
            avatar_url = u.AvatarUrl,
            bio = u.Bio,
            instagram = u.Instagram,
            telegram = u.Telegram,
            whatsapp = u.Whatsapp,
            website = u.Website,
            status = Status(u),
            last_seen = u.LastSeen,
            created_at = u.CreatedAt,
            updated_at = u.UpdatedAt
        };
    }
}
