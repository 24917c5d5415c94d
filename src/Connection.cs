/*
 * Owns the websocket to the game server. Opening it sends a login with the player's name, and each
 * received message is decoded as UTF-8 text and passed to the game handler. Outgoing messages go
 * through SendWebSocketMessage, which drops them unless the socket is open.
 */
using UnityEngine;
using UnityEngine.UI;
using NativeWebSocket;

public class Connection : MonoBehaviour
{
    private WebSocket websocket;
    private string playerName;

    public MainGameHandler gameHandler;

    // The server's address, set on the object in the scene.
    public string serverUrl = "ws://203.0.113.10:3773";

    // Start is called before the first frame update
    async void Start()
    {
        websocket = new WebSocket(serverUrl);

        websocket.OnOpen += () =>
        {
            playerName = gameHandler.playerName;
            Debug.Log("Connection open!");
            SendWebSocketMessage("{\"name\":\"" + EscapeJson(playerName) + "\", \"type\":\"login\"}");
        };

        websocket.OnError += (e) =>
        {
            Debug.Log("Error! " + e);
        };

        websocket.OnClose += (e) =>
        {
            Debug.Log("Connection closed!");
        };

        websocket.OnMessage += (bytes) =>
        {
            string message = System.Text.Encoding.UTF8.GetString(bytes);
            gameHandler.ProcessWebSocketMessage(message);
        };

        // waiting for messages
        await websocket.Connect();
    }

    void Update()
    {
        // Received messages reach the OnMessage handler only when the queue is dispatched here, so
        // they are handled on the main thread once per frame.
        websocket.DispatchMessageQueue();
    }

    public async void SendWebSocketMessage(string message)
    {
        if (websocket.State == WebSocketState.Open)
        {
            // Sending plain text
            await websocket.SendText(message);
        }
    }

    private async void OnApplicationQuit()
    {
        await websocket.Close();
    }

    public void JoinGame(int boardId)
    {
        // Builds the join request by string concatenation, so board 3 gives {"boardId":3,
        // "type":"joinBoard"}.
        SendWebSocketMessage("{\"boardId\":" + boardId + ", \"type\":\"joinBoard\"}");
    }

    private static string EscapeJson(string value)
    {
        // Backslashes are escaped before quotes so the added escapes are not doubled. A name a"b
        // becomes a\"b, and null becomes empty.
        if (value == null)
        {
            return "";
        }
        return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
    }
}
