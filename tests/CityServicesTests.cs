/*
 * Drives SampleScene through a Play harness with its server running, and checks the chat, coin and
 * wallet UI against requests sent directly over HTTP. Call sends raw requests from outside the
 * game. Login builds on Call and writes the session into PlayerPrefs, where the scene's components
 * look for it, so logged-in behaviour is only expected after a Login. Each test runs click, type
 * and wait scripts through play.Run, then checks texts, active flags and log lines.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class CityServicesTests
    {
        /// <summary>
        /// Route prefix for the city API. Login and the chat and coin tests append endpoint names
        /// to it, while the wallet tests use other prefixes.
        /// </summary>
        private const string Api = "/wp-json/metacity/v1/";
        /// <summary>
        /// Mixed-case wallet used by both wallet tests. The WalletStatus assertion expects it
        /// shortened to its first six and last four characters, joined by "...".
        /// </summary>
        private const string Wallet = "0xAbCdEf0123456789abcdef0123456789ABCDEF01";

        /// <summary>A request to the server stand-in from outside the game (another player, a phone wallet): a form POST, or a GET without one.</summary>
        private static JsonElement Call(Play play, string path, string token, params string[] form)
        {
            // A fresh client and message are made for each request. With no form pairs the request
            // is a GET; with any pairs it is a POST.
            using (HttpClient http = new HttpClient())
            using (HttpRequestMessage m = new HttpRequestMessage(form.Length == 0 ? HttpMethod.Get : HttpMethod.Post, play.ServerUrl + path))
            {
                if (token != null) m.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                if (form.Length > 0)
                    m.Content = new FormUrlEncodedContent(Enumerable.Range(0, form.Length / 2).Select(i => new KeyValuePair<string, string>(form[2 * i], form[2 * i + 1])));
                // Send blocks until the response arrives. Clone detaches the root element so it
                // stays usable after the parsed document goes away.
                return JsonDocument.Parse(http.Send(m).Content.ReadAsStream()).RootElement.Clone();
            }
        }

        /// <summary>Registers and logs a user in, and keeps the session in PlayerPrefs as CityAuthManager's login does.</summary>
        private static string Login(Play play, string name)
        {
            // The register response is not checked; only the login that follows supplies session
            // values. The display name is the upper-cased name, which is why the chat list later
            // shows "BOB".
            Call(play, Api + "register", null, "email", name + "@city.test", "password", "secret1", "username", name, "display_name", name.ToUpper());
            JsonElement login = Call(play, Api + "login", null, "email", name + "@city.test", "password", "secret1");
            JsonElement user = login.GetProperty("user");
            // These keys must match what the scene reads; Save writes them out before the next
            // play.Run lets components poll for them.
            PlayerPrefs.SetString("CityAuthToken", login.GetProperty("token").GetString());
            PlayerPrefs.SetInt("CityUserID", user.GetProperty("id").GetInt32());
            PlayerPrefs.SetString("CityUserEmail", user.GetProperty("email").GetString());
            PlayerPrefs.SetString("CityUsername", name);
            PlayerPrefs.SetString("CityDisplayName", user.GetProperty("display_name").GetString());
            PlayerPrefs.Save();
            // Returns the token as stored, not as received, so a missing key would yield "".
            return PlayerPrefs.GetString("CityAuthToken", "");
        }

        private static string Text(Play play, string path) { return play.Get<TMP_Text>(path).text; }

        [Fact]
        public void ChatListsTheOtherUsersOpensAConversationAndSendsMessages()
        {
            using (Play play = new Play("SampleScene", withServer: true))
            {
                // Before any login, the chat button only logs an error and the panel stays hidden.
                play.Run("click Canvas/ChatButton", "wait 0.2");
                Assert.True(play.Logged("CHAT: User is not logged in."));
                Assert.False(play.Find("Canvas/ChatPanel").activeSelf);

                // Bob logs in first and alice second, so alice's session is the one left in
                // PlayerPrefs and the game acts as alice. Bob's token is kept for calls made from
                // outside the game.
                string bob = Login(play, "bob");
                Login(play, "alice");
                // Bob opens a conversation with user 2 and posts one message, so alice's chat has
                // something to load.
                string conversation = Call(play, Api + "chat/conversation", bob, "user_id", "2").GetProperty("conversation_id").GetString();
                Call(play, Api + "chat/send", bob, "conversation_id", conversation, "message", "Hi Alice");

                play.Run("click Canvas/ChatButton", "wait 0.2");
                // The list holds only the other user, with his display name and status; the
                // logged-in user is not listed.
                Assert.Equal(new[] { "BOB", "online" }, play.Texts("Canvas/ChatPanel/UserListPanel/Content"));
                play.Run("click Canvas/ChatPanel/UserListPanel/Content/ChatUserItem(Clone)", "wait 0.2");
                // Picking a user hides the list and loads that conversation with the earlier
                // message.
                Assert.False(play.Find("Canvas/ChatPanel/UserListPanel").activeSelf);
                Assert.Equal("BOB", Text(play, "Canvas/ChatPanel/ConversationPanel/UserName"));
                Assert.Equal(new[] { "Hi Alice" }, play.Texts("Canvas/ChatPanel/ConversationPanel/Messages"));

                play.Run("click Canvas/ChatPanel/ConversationPanel/SendButton", "wait 0.2");
                // An empty input only logs; nothing is sent.
                Assert.True(play.Logged("CHAT: Empty message."));
                play.Run("type Canvas/ChatPanel/ConversationPanel/MessageInput Hello Bob", "click Canvas/ChatPanel/ConversationPanel/SendButton", "wait 0.2");
                // A typed message is appended after the existing one, the input is cleared, and
                // the server then holds 2 messages.
                Assert.Equal(new[] { "Hi Alice", "Hello Bob" }, play.Texts("Canvas/ChatPanel/ConversationPanel/Messages"));
                Assert.Equal("", play.Get<TMP_InputField>("Canvas/ChatPanel/ConversationPanel/MessageInput").text);
                Assert.Equal(2, Call(play, Api + "chat/messages?conversation_id=" + conversation, bob).GetProperty("messages").GetArrayLength());
            }
        }

        [Fact]
        public void CoinTextWaitsForTheLoginThenShowsAndRefreshesTheServersBalance()
        {
            using (Play play = new Play("SampleScene", withServer: true))
            {
                // Waiting 1.1 seconds lets the coin text log that it is waiting for the token.
                // Refresh pressed with no token logs that the balance can't load.
                play.Run("wait 1.1", "click Canvas/CoinPanel/RefreshCoinsButton");
                Assert.True(play.Logged("CITY COIN: Waiting for CityAuthToken..."));
                Assert.True(play.Logged("CITY COIN: Cannot load balance. No CityAuthToken."));

                string token = Login(play, "alice");
                Call(play, Api + "coins/collect", token, "x", "");
                play.Run("wait 1");
                // After login and one collect, the coin text picks up the token within a second
                // and shows the balance with a leading space.
                Assert.Equal(" 1", Text(play, "Canvas/CoinPanel/CoinText"));
                Call(play, Api + "coins/collect", token, "x", "");
                // The second collect only shows after refresh is pressed.
                play.Run("click Canvas/CoinPanel/RefreshCoinsButton", "wait 0.1");
                Assert.Equal(" 2", Text(play, "Canvas/CoinPanel/CoinText"));
            }
        }

        [Fact]
        public void ConnectWalletShowsTheQRAndTakesTheWalletThatThePhoneApproves()
        {
            using (Play play = new Play("SampleScene", withServer: true))
            {
                // The first wait lets the bridge health check log its result before connect is
                // clicked.
                play.Run("wait 0.1", "click Canvas/WalletPanel/ConnectWalletButton", "wait 0.2");
                Assert.True(play.Logged("BRIDGE CONNECTION SUCCESS"));
                Assert.Equal("Creating secure wallet session...", Text(play, "Canvas/WalletPanel/WalletStatus"));
                Assert.NotNull(play.Get<RawImage>("Canvas/WalletQRPanel/QRImage").texture);
                Assert.Equal("Scan this QR code with your phone.", Text(play, "Canvas/WalletQRPanel/StatusText"));

                // The session id is the last space-separated word of the first "SESSION CREATED"
                // log line.
                string session = play.Log.First(l => l.StartsWith("✅ SESSION CREATED: ")).Split(' ').Last();
                // One coin is collected for the wallet on a separate route. The wallet is then
                // posted to the session the way the phone would, and the 2-second wait lets
                // polling take it up.
                Call(play, "/wp-json/metapage/v1/coins/collect", null, "wallet", Wallet);
                Call(play, "/mp6/walletbridge3/api/session/" + session + "/wallet", null, "wallet", Wallet);
                play.Run("wait 2");
                Assert.Equal("Wallet: 0xAbCd...EF01", Text(play, "Canvas/WalletPanel/WalletStatus"));
                Assert.Equal("Coins: 1", Text(play, "Canvas/WalletPanel/CoinBalance"));
                Assert.False(play.Find("Canvas/WalletQRPanel").activeSelf);
                Assert.False(play.Find("Canvas/WalletPanel/ConnectWalletButton").activeSelf);

                Call(play, "/wp-json/metapage/v1/coins/collect", null, "wallet", Wallet);
                play.Run("click Canvas/WalletPanel/RefreshBalanceButton", "wait 0.1");
                Assert.Equal("Coins: 2", Text(play, "Canvas/WalletPanel/CoinBalance"));
                // Disconnect resets both texts and swaps which wallet buttons are shown.
                play.Run("click Canvas/WalletPanel/DisconnectWalletButton");
                Assert.Equal("Wallet: Not Connected", Text(play, "Canvas/WalletPanel/WalletStatus"));
                Assert.Equal("Coins: 0", Text(play, "Canvas/WalletPanel/CoinBalance"));
                Assert.True(play.Find("Canvas/WalletPanel/ConnectWalletButton").activeSelf);
                Assert.False(play.Find("Canvas/WalletPanel/DisconnectWalletButton").activeSelf);
            }
        }

        [Fact]
        public void CancelStopsThePollingSoALaterApprovalIsNotTaken()
        {
            using (Play play = new Play("SampleScene", withServer: true))
            {
                // Cancel is pressed right after the QR is shown.
                play.Run("wait 0.1", "click Canvas/WalletPanel/ConnectWalletButton", "wait 0.2", "click Canvas/WalletQRPanel/CancelButton");
                Assert.False(play.Find("Canvas/WalletQRPanel").activeSelf);
                string session = play.Log.First(l => l.StartsWith("✅ SESSION CREATED: ")).Split(' ').Last();
                Call(play, "/mp6/walletbridge3/api/session/" + session + "/wallet", null, "wallet", Wallet);
                // This wait is twice what the connect test needs, yet the later approval is
                // neither logged nor shown, and the status keeps its connecting text.
                play.Run("wait 4");
                Assert.False(play.Logged("WALLET RECEIVED"));
                Assert.Equal("Creating secure wallet session...", Text(play, "Canvas/WalletPanel/WalletStatus"));
            }
        }

        [Fact]
        public void WithTheBridgeDownTheHealthCheckAndConnectShowTheError()
        {
            using (Play play = new Play("SampleScene", withServer: true))
            {
                // Stopping the server before the first frame makes both the health check and
                // session creation fail.
                play.StopServer();
                play.Run("wait 0.1", "click Canvas/WalletPanel/ConnectWalletButton", "wait 0.2");
                Assert.True(play.Logged("BRIDGE CONNECTION FAILED"));
                Assert.True(play.Logged("Wallet Error: Could not create wallet session"));
                Assert.Equal("Wallet Error", Text(play, "Canvas/WalletPanel/WalletStatus"));
            }
        }
    }
}
