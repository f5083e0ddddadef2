/*
 * Tests the multiplayer feature end to end against the real game server that Play starts, with
 * Peer acting as a second client over a raw WebSocket. A Peer's background thread fills a
 * thread-safe queue while the test thread drives the game's simulated clock, so every check
 * alternates real sleeps (for the sockets) with simulated frames (for the game). The tests cover
 * the connection status and position send rate, remote players appearing, moving, swapping avatars
 * and leaving, and the chat panel picking an online player.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using StandIn;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    public class MultiplayerTests
    {
        /// <summary>The second player: a plain WebSocket client of the multiplayer server.</summary>
        private sealed class Peer : IDisposable
        {
            private readonly ClientWebSocket socket = new ClientWebSocket();
            /// <summary>
            /// Filled by the receive thread and read by the test thread, so it must be a concurrent
            /// collection.
            /// </summary>
            public readonly ConcurrentQueue<string> Received = new ConcurrentQueue<string>();

            public Peer(string server)
            {
                // Replacing "http" turns the server URL into its WebSocket form; blocking until
                // the handshake completes means a Send right after construction goes over an open
                // socket.
                Task.Run(() => socket.ConnectAsync(new Uri(server.Replace("http", "ws") + "/multiplayer/"), CancellationToken.None)).Wait();
                // A background thread does not keep the test process alive; the loop stops on a
                // close frame or when the pending receive faults, which surfaces as
                // AggregateException from Result.
                new Thread(() =>
                {
                    byte[] buffer = new byte[8192];
                    try
                    {
                        while (socket.State == WebSocketState.Open)
                        {
                            WebSocketReceiveResult r = socket.ReceiveAsync(buffer, CancellationToken.None).Result;
                            if (r.MessageType == WebSocketMessageType.Close) break;
                            // Each receive result is queued as one string, decoded from the first
                            // r.Count bytes of the shared buffer.
                            Received.Enqueue(Encoding.UTF8.GetString(buffer, 0, r.Count));
                        }
                    }
                    catch (AggregateException) { }
                }) { IsBackground = true }.Start();
            }

            public void Send(string json)
            {
                Task.Run(() => socket.SendAsync(Encoding.UTF8.GetBytes(json), WebSocketMessageType.Text, true, CancellationToken.None)).Wait();
            }

            /// <summary>
            /// Messages are matched as raw text, so a JSON fragment such as "player_position"
            /// counts every message that contains it.
            /// </summary>
            public int Count(string text) { return Received.Count(m => m.Contains(text)); }

            public void Dispose()
            {
                // The close handshake is attempted only on an open socket and gets at most 2000
                // ms, so Dispose cannot hang on an unresponsive server.
                if (socket.State == WebSocketState.Open)
                    Task.Run(() => socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None)).Wait(2000);
                socket.Dispose();
            }
        }

        /// <summary>Lets the messages in flight arrive, then runs a few frames.</summary>
        private static void Settle(Play play)
        {
            // Real time lets the socket traffic arrive; the simulated wait then runs frames so the
            // game handles it. Neither step alone is enough.
            Thread.Sleep(150);
            play.Run("wait 0.05");
        }

        private static int Remotes()
        {
            // The false argument excludes inactive objects, so only remote players currently shown
            // are counted.
            return Object.FindObjectsOfType<Transform>(false).Count(t => t.name.StartsWith("RemotePlayer_"));
        }

        /// <summary>Runs frames until the game shows what the other players did.</summary>
        private static void SettleUntil(Play play, Func<bool> condition)
        {
            // At most 40 rounds of about 150 ms real time each. It returns silently on timeout,
            // which is why each call is followed by an assertion.
            for (int i = 0; i < 40 && !condition(); i++) Settle(play);
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Polls without running frames, for up to 100 × 20 ms = 2 s, enough for messages the
            // server sends on its own.
            for (int i = 0; i < 100 && !condition(); i++) Thread.Sleep(20);
        }

        [Fact]
        public void ConnectsAndSendsThePositionTenTimesASecond()
        {
            using (Play play = new Play("SampleScene", true))
            using (Peer peer = new Peer(play.ServerUrl))
            {
                SettleUntil(play, () => play.Get<TMP_Text>("Canvas/MultiplayerStatus").text == "🟢 CONNECTED");
                Assert.Equal("🟢 CONNECTED", play.Get<TMP_Text>("Canvas/MultiplayerStatus").text);
                // Counting from a baseline ignores position messages sent before the connection
                // settled.
                int before = peer.Count("player_position");
                play.Run("wait 1");
                WaitFor(() => peer.Count("player_position") >= before + 9);
                // One simulated second at ten sends per second should give about 10; the 7 to 13
                // range tolerates frame-boundary timing.
                Assert.InRange(peer.Count("player_position") - before, 7, 13);
                Assert.Contains(peer.Received, m => m.Contains("\"y\":1") && m.Contains("\"avatar_id\""));
            }
        }

        [Fact]
        public void RemotePlayersAppearMoveAndLeave()
        {
            using (Play play = new Play("1_CityMenu", true))
            {
                Peer early = new Peer(play.ServerUrl);
                // This position is sent while the menu scene is loaded, so the remote must appear
                // once SampleScene connects, without a fresh update.
                early.Send("{\"type\":\"position\",\"x\":3,\"y\":2,\"z\":4,\"rotation\":90,\"avatar_id\":\"\"}");
                play.Run("scene SampleScene", "wait 0.1");
                SettleUntil(play, () => Remotes() == 1);
                GameObject remote = play.Find("RemotePlayer_1");
                Assert.NotNull(remote);
                // The expected y is 1.7 although y = 2 was sent, and a sent rotation of 90 is
                // expected to appear as a yaw of 270.
                Assert.Equal(new Vector3(3f, 1.7f, 4f), remote.transform.position);
                Assert.Equal(270f, remote.transform.eulerAngles.y, 1);

                using (Peer late = new Peer(play.ServerUrl))
                {
                    // A newly connected player only gets logged; no remote object exists until its
                    // first position arrives.
                    SettleUntil(play, () => play.Logged("NEW PLAYER WAITING FOR POSITION"));
                    Assert.Equal(1, Remotes());
                    late.Send("{\"type\":\"position\",\"x\":-5,\"y\":1,\"z\":0,\"rotation\":180,\"avatar_id\":\"\"}");
                    SettleUntil(play, () => Remotes() == 2);
                    Assert.Equal(2, Remotes());
                        early.Send("{\"type\":\"position\",\"x\":6,\"y\":2,\"z\":4,\"rotation\":45,\"avatar_id\":\"\"}");
                    // Sending a new x to the same id must move the existing remote rather than add
                    // one.
                    SettleUntil(play, () => play.Find("RemotePlayer_1").transform.position.x == 6f);
                    remote = play.Find("RemotePlayer_1");
                    Assert.Equal(new Vector3(6f, 1.7f, 4f), remote.transform.position);
                    string online = play.Get<TMP_Text>("Canvas/OnlinePlayersDebug").text;
                    Assert.Contains("ID: 1\nAVATAR: Unknown\nPOS: (6.00, 1.70, 4.00)", online);
                    // An empty avatar_id is expected to fall back to a temporary avatar, male_03.
                    Assert.True(play.Logged("TEMP REMOTE AVATAR CREATED = male_03"));

                    early.Send("{\"type\":\"position\",\"x\":6,\"y\":2,\"z\":4,\"rotation\":45,\"avatar_id\":\"female_01\"}");
                    SettleUntil(play, () => play.Logged("REMOTE AVATAR CREATED = female_01"));
                    Assert.NotSame(remote, play.Find("RemotePlayer_1"));
                    // Unity's overloaded bool conversion makes a destroyed object false, proving
                    // the old remote was replaced rather than reused.
                    Assert.False(remote);
                    Assert.Contains("ID: 1\nAVATAR: female_01\n", play.Get<TMP_Text>("Canvas/OnlinePlayersDebug").text);

                    early.Send("{\"type\":\"position\",\"x\":7,\"y\":2,\"z\":4,\"rotation\":45,\"avatar_id\":\"robot_9\"}");
                    early.Send("{\"type\":\"position\",\"x\":8,\"y\":2,\"z\":4,\"rotation\":45,\"avatar_id\":\"robot_9\"}");
                    SettleUntil(play, () => play.Find("RemotePlayer_1").transform.position.x == 8f);
                    // An unknown avatar sent twice must be reported once while the position still
                    // updates to x = 8.
                    Assert.Equal(1, play.Count("REMOTE AVATAR NOT FOUND → robot_9"));
                }
                // Disposing late must remove its remote and leave only early's.
                SettleUntil(play, () => Remotes() == 1);
                Assert.Equal(1, Remotes());

                play.Run("scene 1_CityMenu", "wait 0.1");
                // Leaving SampleScene should make the server send early exactly one player_left
                // for id 2.
                WaitFor(() => early.Count("{\"type\":\"player_left\",\"id\":\"2\"}") > 0);
                Assert.Equal(1, early.Count("{\"type\":\"player_left\",\"id\":\"2\"}"));
                // The true argument includes inactive objects, so no remote may remain even
                // hidden.
                Assert.DoesNotContain(Object.FindObjectsOfType<Transform>(true), t => t.name.StartsWith("RemotePlayer_"));
                early.Dispose();
            }
        }

        [Fact]
        public void LocalChatTestSelectsAnOnlinePlayerAndSends()
        {
            using (Play play = new Play("SampleScene", true))
            using (Peer peer = new Peer(play.ServerUrl))
            {
                peer.Send("{\"type\":\"position\",\"x\":1,\"y\":1,\"z\":1,\"rotation\":0,\"avatar_id\":\"\"}");
                SettleUntil(play, () => Remotes() == 1);
                play.Run("type Canvas/ChatTest/Input hi", "click Canvas/ChatTest/SendButton");
                // Sending before any user is selected only appends a warning.
                Assert.EndsWith("Select user first", play.Get<TMP_Text>("Canvas/ChatTest/ChatScroll/Content/MessageText").text);

                play.Run("click Canvas/ChatTest/LoadPlayersButton", "wait 0.05");
                Assert.Single(play.Find("Canvas/ChatTest/OnlineList").GetComponentsInChildren<OnlinePlayerButton>(false));
                Assert.Equal("ONLINE PLAYERS\n\n[ONLINE]1\n", play.Get<TMP_Text>("Canvas/ChatTest/OnlinePlayersText").text);
                play.Run("click Canvas/ChatTest/OnlineList/OnlinePlayerButton(Clone)");
                Assert.Equal("Chat with: 1", play.Get<TMP_Text>("Canvas/ChatTest/ChatWithText").text);

                Assert.Equal("Start conversation with 1", play.Get<TMP_Text>("Canvas/ChatTest/ChatScroll/Content/MessageText").text);
                // An empty message must leave the conversation text unchanged.
                play.Run("type Canvas/ChatTest/Input ", "click Canvas/ChatTest/SendButton");
                Assert.Equal("Start conversation with 1", play.Get<TMP_Text>("Canvas/ChatTest/ChatScroll/Content/MessageText").text);
                play.Run("type Canvas/ChatTest/Input hello", "click Canvas/ChatTest/SendButton");
                // A sent message appends a "You → 1" line followed by a "1→" line and clears the
                // input.
                Assert.Equal("Start conversation with 1\nYou → 1: hello\n1→", play.Get<TMP_Text>("Canvas/ChatTest/ChatScroll/Content/MessageText").text);
                Assert.Equal("", play.Get<TMP_InputField>("Canvas/ChatTest/Input").text);
            }
        }
    }
}
