// Stand-in for the NativeWebSocket plug-in: a small replacement over ClientWebSocket, not NativeWebSocket.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using StandIn;

namespace NativeWebSocket
{
    public delegate void WebSocketOpenEventHandler();
    public delegate void WebSocketMessageEventHandler(byte[] data);
    public delegate void WebSocketErrorEventHandler(string errorMsg);
    public delegate void WebSocketCloseEventHandler(WebSocketCloseCode closeCode);

    public enum WebSocketState { Connecting, Open, Closing, Closed }

    /// <summary>
    /// Only four close codes exist here, and Receive reports any other status the server sends as
    /// Undefined; NativeWebSocket's enum also names the other standard close codes.
    /// </summary>
    public enum WebSocketCloseCode
    {
        Normal = 1000,
        Undefined = 1004,
        NoStatus = 1005,
        Abnormal = 1006
    }

    /// <summary>
    /// A WebSocket whose events are queued by its receive loop and raised only by
    /// DispatchMessageQueue, on the caller's thread, in the order they happened.
    /// </summary>
    public class WebSocket
    {
        private readonly string url;
        private readonly ConcurrentQueue<Action> events = new ConcurrentQueue<Action>();
        private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);
        private readonly TaskCompletionSource<bool> closed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        private System.Net.WebSockets.ClientWebSocket socket;

        public event WebSocketOpenEventHandler OnOpen;
        public event WebSocketMessageEventHandler OnMessage;
        public event WebSocketErrorEventHandler OnError;
        public event WebSocketCloseEventHandler OnClose;

        /// <summary>
        /// Takes only the URL, while NativeWebSocket's constructor also accepts request headers.
        /// </summary>
        public WebSocket(string url) { this.url = url; }

        public WebSocketState State
        {
            get
            {
                switch (socket?.State)
                {
                    case System.Net.WebSockets.WebSocketState.None:
                    case System.Net.WebSockets.WebSocketState.Connecting: return WebSocketState.Connecting;
                    case System.Net.WebSockets.WebSocketState.Open: return WebSocketState.Open;
                    case System.Net.WebSockets.WebSocketState.CloseSent:
                    case System.Net.WebSockets.WebSocketState.CloseReceived: return WebSocketState.Closing;
                    default: return WebSocketState.Closed;
                }
            }
        }

        /// <summary>Connects, then receives until the socket closes; the task ends when it has closed.</summary>
        public async Task Connect()
        {
            WebSocketCloseCode code = WebSocketCloseCode.Abnormal;
            try
            {
                socket = new System.Net.WebSockets.ClientWebSocket();
                // The URL first goes through Settings.Redirect, so the connection may go somewhere
                // other than the URL given, whereas NativeWebSocket connects to the URL as given.
                await socket.ConnectAsync(new Uri(Settings.Redirect(url)), CancellationToken.None).ConfigureAwait(false);
                events.Enqueue(() => OnOpen?.Invoke());
                code = await Receive().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                events.Enqueue(() => OnError?.Invoke(e.Message));
            }
            finally
            {
                events.Enqueue(() => OnClose?.Invoke(code));
                closed.TrySetResult(true);
            }
        }

        private async Task<WebSocketCloseCode> Receive()
        {
            byte[] buffer = new byte[8192];
            MemoryStream message = new MemoryStream();
            while (true)
            {
                System.Net.WebSockets.WebSocketReceiveResult r = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).ConfigureAwait(false);
                if (r.MessageType == System.Net.WebSockets.WebSocketMessageType.Close)
                {
                    await SendClose(System.Net.WebSockets.WebSocketState.CloseReceived).ConfigureAwait(false);
                    int status = socket.CloseStatus == null ? (int)WebSocketCloseCode.NoStatus : (int)socket.CloseStatus.Value;
                    return Enum.IsDefined(typeof(WebSocketCloseCode), status) ? (WebSocketCloseCode)status : WebSocketCloseCode.Undefined;
                }
                message.Write(buffer, 0, r.Count);
                if (!r.EndOfMessage) continue;
                byte[] data = message.ToArray();
                message.SetLength(0);
                events.Enqueue(() => OnMessage?.Invoke(data));
            }
        }

        /// <summary>
        /// Only text can be sent; NativeWebSocket also has Send for a byte array.
        /// </summary>
        public async Task SendText(string message)
        {
            if (State != WebSocketState.Open) return;
            await sendLock.WaitAsync().ConfigureAwait(false);
            try
            {
                await socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(message)), System.Net.WebSockets.WebSocketMessageType.Text, true, CancellationToken.None).ConfigureAwait(false);
            }
            finally
            {
                sendLock.Release();
            }
        }

        /// <summary>
        /// Sends the close frame and waits until the receive loop has the server's reply (the
        /// simulated clock waits for it too); a server that does not answer in 5 s is cut off.
        /// </summary>
        public async Task Close()
        {
            if (State != WebSocketState.Open) return;
            Interlocked.Increment(ref Engine.PendingIO);
            try
            {
                await SendClose(System.Net.WebSockets.WebSocketState.Open).ConfigureAwait(false);
                if (await Task.WhenAny(closed.Task, Task.Delay(5000)).ConfigureAwait(false) != closed.Task) socket.Abort();
            }
            finally
            {
                Interlocked.Decrement(ref Engine.PendingIO);
            }
        }

        /// <summary>Sends the close frame once: the receive loop (answering the server) and Close may race.</summary>
        private async Task SendClose(System.Net.WebSockets.WebSocketState expected)
        {
            await sendLock.WaitAsync().ConfigureAwait(false);
            try
            {
                if (socket.State == expected)
                    await socket.CloseOutputAsync(System.Net.WebSockets.WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).ConfigureAwait(false);
            }
            finally
            {
                sendLock.Release();
            }
        }

        /// <summary>Raises the queued open, message, error and close events on the calling thread.</summary>
        public void DispatchMessageQueue()
        {
            while (events.TryDequeue(out Action raise)) raise();
        }
    }
}
