// Stands in for the NativeWebSocket package, on the framework's ClientWebSocket. Connect opens,
// raises OnOpen, then receives until the socket closes; text messages wait in a queue until
// DispatchMessageQueue raises OnMessage on the caller's thread; a failure raises OnError.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Net = System.Net.WebSockets;

namespace NativeWebSocket
{
    public enum WebSocketState { Connecting, Open, Closing, Closed }

    public class WebSocket
    {
        readonly Uri uri;
        readonly Net.ClientWebSocket socket = new Net.ClientWebSocket();
        readonly ConcurrentQueue<byte[]> received = new ConcurrentQueue<byte[]>();
        readonly SemaphoreSlim sending = new SemaphoreSlim(1);

        public event Action OnOpen;
        public event Action<string> OnError;
        /// <summary>
        /// Raises the framework's close status, which is null when no close frame arrived. The
        /// NativeWebSocket package's own OnClose passes its WebSocketCloseCode enum instead.
        /// </summary>
        public event Action<Net.WebSocketCloseStatus?> OnClose;
        public event Action<byte[]> OnMessage;

        public WebSocket(string url)
        {
            uri = new Uri(url);
        }

        public WebSocketState State => socket.State switch
        {
            Net.WebSocketState.None or Net.WebSocketState.Connecting => WebSocketState.Connecting,
            Net.WebSocketState.Open => WebSocketState.Open,
            Net.WebSocketState.CloseSent or Net.WebSocketState.CloseReceived => WebSocketState.Closing,
            _ => WebSocketState.Closed,
        };

        public async Task Connect()
        {
            try
            {
                await socket.ConnectAsync(uri, CancellationToken.None);
                OnOpen?.Invoke();
                var buffer = new byte[4096];
                var message = new MemoryStream();
                while (socket.State == Net.WebSocketState.Open)
                {
                    Net.WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    message.Write(buffer, 0, result.Count);
                    if (result.EndOfMessage)
                    {
                        if (result.MessageType == Net.WebSocketMessageType.Text)
                        {
                            received.Enqueue(message.ToArray());
                        }
                        message.SetLength(0);
                    }
                }
            }
            catch (Exception e)
            {
                OnError?.Invoke(e.Message);
            }
            OnClose?.Invoke(socket.CloseStatus);
        }

        /// <summary>
        /// One send at a time, as the socket allows.
        /// </summary>
        public async Task SendText(string message)
        {
            await sending.WaitAsync();
            try
            {
                await socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(message)), Net.WebSocketMessageType.Text, true, CancellationToken.None);
            }
            catch (Exception e)
            {
                OnError?.Invoke(e.Message);
            }
            finally
            {
                sending.Release();
            }
        }

        public async Task Close()
        {
            try
            {
                if (socket.State == Net.WebSocketState.Open)
                {
                    await socket.CloseAsync(Net.WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                }
            }
            catch (Exception e)
            {
                OnError?.Invoke(e.Message);
            }
        }

        public void DispatchMessageQueue()
        {
            while (received.TryDequeue(out byte[] message))
            {
                OnMessage?.Invoke(message);
            }
        }
    }
}
