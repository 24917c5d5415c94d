// Stands in for the game's server, which can't be had here: a WebSocket server on HttpListener that
// answers the client's login, joinBoard and move messages, with two boards of four seats (team =
// seat % 2). Lines typed on its console: "goal T" (team T scores on every board with players) and
// "end" (ends the games).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

public class GameServer
{
    class Player
    {
        public WebSocket socket;
        public int id;
        public string name;
        public Board board;
        public int seat;
        public Task sent = Task.CompletedTask;
    }

    class Board
    {
        public int id;
        public string name;
        public Player[] seats = new Player[4];
        public int[] goals = new int[2];
    }

    readonly HttpListener listener = new HttpListener();
    readonly List<Player> players = new List<Player>();
    readonly Board[] boards = { new Board { id = 1, name = "Board 1" }, new Board { id = 2, name = "Board 2" } };
    int lastId;

    public GameServer(string prefix)
    {
        listener.Prefixes.Add(prefix);
    }

    public static void Main(string[] args)
    {
        var server = new GameServer(args.Length > 0 ? args[0] : "http://127.0.0.1:3773/");
        server.Start();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.StartsWith("goal "))
            {
                server.Goal(int.Parse(line.Substring(5)));
            }
            else if (line == "end")
            {
                server.End();
            }
        }
        Thread.Sleep(Timeout.Infinite);
    }

    /// <summary>
    /// Serves on the thread pool until Stop.
    /// </summary>
    public void Start()
    {
        listener.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                _ = Serve(await listener.GetContextAsync());
            }
        });
    }

    public void Stop() => listener.Close();

    async Task Serve(HttpListenerContext context)
    {
        var player = new Player { socket = (await context.AcceptWebSocketAsync(null)).WebSocket };
        var buffer = new byte[4096];
        var message = new MemoryStream();
        try
        {
            while (player.socket.State == WebSocketState.Open)
            {
                WebSocketReceiveResult result = await player.socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                message.Write(buffer, 0, result.Count);
                if (result.EndOfMessage && result.MessageType == WebSocketMessageType.Text)
                {
                    lock (players)
                    {
                        Handle(player, JsonNode.Parse(message.ToArray()).AsObject());
                    }
                }
                if (result.EndOfMessage)
                {
                    message.SetLength(0);
                }
            }
        }
        finally
        {
            lock (players)
            {
                players.Remove(player);
                if (player.board != null)
                {
                    player.board.seats[player.seat] = null;
                }
            }
        }
    }

    void Handle(Player player, JsonObject message)
    {
        switch ((string)message["type"])
        {
            case "login":
                player.name = (string)message["name"];
                player.id = ++lastId;
                players.Add(player);
                Console.WriteLine($"login: {player.name} (player {player.id})");
                Send(player, JsonSerializer.Serialize(new
                {
                    type = "lobby",
                    boards = boards.Select(b => new { boardId = b.id, boardName = b.name, ai = false, full = b.seats.All(p => p != null) }),
                    players = players.Select(p => new { p.id, playerName = p.name }),
                }));
                break;
            case "joinBoard":
                Board board = boards.FirstOrDefault(b => b.id == (int)message["boardId"]);
                int seat = board == null ? -1 : Array.IndexOf(board.seats, null);
                if (seat >= 0 && player.board == null)
                {
                    (player.board, player.seat, board.seats[seat]) = (board, seat, player);
                    Console.WriteLine($"join: {player.name} on {board.name}, seat {seat}");
                    Send(player, $"{{\"yourId\":{seat},\"team0Score\":0,\"team1Score\":0}}");
                }
                break;
            case "move":
                if (player.board != null)
                {
                    SendMove(player.board, message);
                }
                break;
        }
    }

    /// <summary>
    /// Each player gets its own team's goals as team0Score and the other team's as team1Score.
    /// </summary>
    void SendMove(Board board, JsonObject move)
    {
        foreach (Player player in board.seats.Where(p => p != null))
        {
            move["team0Score"] = board.goals[player.seat % 2];
            move["team1Score"] = board.goals[1 - player.seat % 2];
            Send(player, move.ToJsonString());
        }
    }

    /// <summary>
    /// Queues the message behind those sent before to that player, so no thread waits for it.
    /// </summary>
    static void Send(Player player, string message) =>
        player.sent = player.sent.ContinueWith(_ => player.socket.SendAsync(
            new ArraySegment<byte>(Encoding.UTF8.GetBytes(message)), WebSocketMessageType.Text, true, CancellationToken.None)).Unwrap();

    /// <summary>
    /// Team scores on every board with players; the puck (id 4) goes back to the centre.
    /// </summary>
    public void Goal(int team)
    {
        lock (players)
        {
            foreach (Board board in boards.Where(b => b.seats.Any(p => p != null)))
            {
                board.goals[team]++;
                Console.WriteLine($"goal: team {team} on {board.name}, {board.goals[0]} - {board.goals[1]}");
                SendMove(board, new JsonObject { ["id"] = 4, ["x"] = 0.3048, ["y"] = 0.1524, ["type"] = "move" });
            }
        }
    }

    /// <summary>
    /// Each seated player wins if its team scored more, else loses; the boards are emptied.
    /// </summary>
    public void End()
    {
        lock (players)
        {
            foreach (Board board in boards.Where(b => b.seats.Any(p => p != null)))
            {
                foreach (Player player in board.seats.Where(p => p != null))
                {
                    int own = board.goals[player.seat % 2], other = board.goals[1 - player.seat % 2];
                    Send(player, $"{{\"type\":\"{(own > other ? "win" : "lose")}\",\"team0Score\":{own},\"team1Score\":{other}}}");
                    player.board = null;
                }
                Console.WriteLine($"end: {board.name}, {board.goals[0]} - {board.goals[1]}");
                (board.seats, board.goals) = (new Player[4], new int[2]);
            }
        }
    }
}
