/*
 * Drives the game client end to end: each test steers the UI through Program.Command strings with
 * one engine frame after each, while extra WebSocket clients and direct calls to GameServer play
 * the other side. Waits poll the scene frame by frame, so server answers are seen as changed text,
 * state or objects rather than awaited. Each test starts its own server on a port that was free a
 * moment before. Board 1 fills in seat order, which fixes the local client's team.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test builds the scene as start/ does, against a server stand-in of its own, and plays
/// through the typed commands of start/.
/// </summary>
public class GameTests : IDisposable
{
    readonly GameServer server;
    readonly string url;
    readonly List<ClientWebSocket> players = new List<ClientWebSocket>();

    public GameTests()
    {
        // Binding to port 0 lets the OS pick a free port, which is read and then released so the
        // server can take it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        server = new GameServer($"http://127.0.0.1:{port}/");
        server.Start();
        url = $"ws://127.0.0.1:{port}";
        // The opponent is then character 6 (items 8 and 11).
        UnityEngine.Random.InitState(0);
        Engine.LoadScene(() => Scene.Build(url));
        // The fluff text marks the character selection as built, so every test starts from there.
        Until(() => TextOf("CharacterFluffText") != null);
    }

    public void Dispose() => server.Stop();

    static MainGameHandler handler => GameObject.Find("MainGameHandler").GetComponent<MainGameHandler>();

    /// <summary>
    /// Gives null when no active object has that name, which lets waits poll for a text to appear.
    /// </summary>
    static string TextOf(string name) => GameObject.Find(name)?.GetComponent<Text>().text;

    static void Do(params string[] commands)
    {
        foreach (string command in commands)
        {
            Program.Command(command);
            // One frame per command lets a click or key take effect before the next command runs.
            Engine.Frame(1 / 60f);
        }
    }

    static void Until(Func<bool> condition)
    {
        var clock = Stopwatch.StartNew();
        while (!condition())
        {
            // The limit is wall-clock time, not engine time, so a test fails after ten real
            // seconds whatever the frame step.
            Assert.True(clock.Elapsed.TotalSeconds < 10, "timed out");
            Engine.Frame(1 / 60f);
        }
    }

    /// <summary>
    /// Another player's socket, kept open: sends each message and returns the answer to it.
    /// </summary>
    string[] Player(params string[] messages) => Task.Run(async () =>
    {
        var socket = new ClientWebSocket();
        // Kept in the list and never closed here, so this player stays logged in and seated for
        // the rest of the test.
        players.Add(socket);
        await socket.ConnectAsync(new Uri(url), default);
        var answers = new string[messages.Length];
        var buffer = new byte[4096];
        for (int i = 0; i < messages.Length; i++)
        {
            await socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(messages[i])), WebSocketMessageType.Text, true, default);
            // One receive per message: the server answers login and joinBoard with one text frame
            // each, read whole if it fits in 4096 bytes.
            WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), default);
            answers[i] = Encoding.UTF8.GetString(buffer, 0, result.Count);
        }
        return answers;
    }).Result;

    static void JoinBoard1()
    {
        Do("type Ann", "click START");
        // The board list shows once the lobby message has arrived, and clicking earlier would find
        // no board.
        Until(() => GameObject.Find("BoardText(Clone)") != null);
        Do("click Board 1", "click JOIN");
        // The score reads 0 - 0 only once the join answer is back, so the client is seated, on an
        // empty board 1 in seat 0, team 0.
        Until(() => TextOf("ScoreText") == "0 - 0");
    }

    [Fact]
    public void CharacterSelectionShowsThePickAndHandsItOn()
    {
        Assert.Equal("Fluff text of character 1", TextOf("CharacterFluffText"));
        Assert.Equal("name of character 1", GameObject.Find("CharacterNameImage").GetComponent<Image>().sprite.name);

        Do("click Character3");
        Assert.Equal("Fluff text of character 3", TextOf("CharacterFluffText"));
        Assert.Equal("name of character 3", GameObject.Find("CharacterNameImage").GetComponent<Image>().sprite.name);
        Assert.Equal(3, GameObject.Find("CharacterDisplay").GetComponent<CharacterScript>().character);
        Assert.True(GameObject.Find("BumpAudio").GetComponent<AudioSource>().isPlaying);

        Do("type Ann", "click START");
        Assert.Equal(3, handler.SelectedCharacterIndex);
    }

    [Fact]
    public void LoginReachesTheLobbyWhichListsTheBoardsThatAreNotFull()
    {
        for (int i = 0; i < 4; i++)
        {
            // Four joins fill every seat of board 1, so the lobby should mark it full and leave it
            // out.
            Player("{\"name\":\"P" + i + "\", \"type\":\"login\"}", "{\"boardId\":1, \"type\":\"joinBoard\"}");
        }
        // Return with no name typed stays at the login.
        Do("key Return");
        Assert.Equal(MainGameHandler.GameState.WaitForLogin, handler.gameState);

        // The name holds a quote and a backslash to check that they survive the JSON sent at
        // login.
        Do("type A\"n\\n", "key Return");
        Until(() => GameObject.Find("BoardText(Clone)") != null);
        Assert.Equal(MainGameHandler.GameState.Lobby, handler.gameState);
        Assert.Equal(new[] { "Board 2" }, Engine.ActiveObjects().Where(o => o.name == "BoardText(Clone)")
            .Select(o => o.GetComponentInChildren<TMPro.TextMeshProUGUI>().text));
        // A later login's lobby answer lists every logged-in player, showing the name as the
        // server stored it.
        ServerInfo lobby = JsonUtility.FromJson<ServerInfo>(Player("{\"name\":\"Eve\", \"type\":\"login\"}")[0]);
        Assert.Contains("A\"n\\n", lobby.players.Select(p => p.playerName));
    }

    [Fact]
    public void JoinShowsTheGameAndMovesComeBackThroughTheServer()
    {
        // Bo takes seat 0, so the local client gets seat 1, team 1.
        Player("{\"name\":\"Bo\", \"type\":\"login\"}", "{\"boardId\":1, \"type\":\"joinBoard\"}");
        Do("type Ann", "click FIND LOBBY");
        Until(() => GameObject.Find("BoardText(Clone)") != null);
        // JOIN with no board picked keeps the lobby.
        Do("click JOIN");
        Assert.Equal(MainGameHandler.GameState.Lobby, handler.gameState);

        Do("click Board 1", "click JOIN");
        Assert.False(handler.MenuCanvas.activeSelf);
        Assert.NotNull(GameObject.Find("GameSceneUI(Clone)"));
        // Seat 1 is on the other team, so the camera looks from the other end.
        Until(() => Camera.main.transform.position.x == -6);
        Assert.Equal(90, Camera.main.transform.rotation.eulerAngles.y);

        Do("mouse 960 300");
        Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, Mathf.Infinity);
        // The move goes to the server and back to every seated player, and the local controller
        // must end under the mouse, compared on x and z only.
        Until(() => Engine.ActiveObjects().Any(o => o.name == "Controller(Clone)"
            && Math.Abs(o.transform.position.x - hit.point.x) + Math.Abs(o.transform.position.z - hit.point.z) < 0.001));
        // Seats that sent no move stay off the table, whatever else arrived.
        Assert.Equal(3, Engine.ActiveObjects().Count(o => o.name == "Controller(Clone)" && o.transform.position.x == 50));
    }

    [Fact]
    public void WinnerTakesTheChosenItemsThenGoesBackToTheMenu()
    {
        // The opponent has the same character.
        Do("click Character6");
        JoinBoard1();
        // Seat 0 is team 0, so this goal is the local side's and the score reads 1 - 0.
        server.Goal(0);
        Until(() => TextOf("ScoreText") == "1 - 0");
        server.End();
        Until(() => TextOf("ResultText") == "YOU WIN!");
        var exchange = GameObject.Find("ItemExchangePanel(Clone)").GetComponent<ItemExchangePanelScript>();
        var local = exchange.localCharacter.GetComponent<CharacterScript>();
        var remote = exchange.remoteCharacter.GetComponent<CharacterScript>();
        // One button for each of the opponent's items.
        Assert.Equal(remote.items.Count, Engine.ActiveObjects().Count(o => o.name == "Button(Clone)"));

        int item = remote.items[1];
        Do("click " + remote.itemNames[item].ToUpper());
        // The item leaves the opponent at once, while the local character gets it only on a later
        // frame.
        Assert.DoesNotContain(item, remote.items);
        Until(() => local.items.Contains(item));
        // The opponent started with two items, so one is left.
        Assert.Single(remote.items);
        Do("click BACK TO MENU", "wait 0");
        Assert.NotNull(GameObject.Find("CharacterSelection(Clone)"));
    }

    [Fact]
    public void LoserGivesItemsAwayAndADrawOnlyShowsText()
    {
        Do("click Character3");
        JoinBoard1();
        // Two goals for team 1 against local team 0 make it 0 - 2, a loss.
        server.Goal(1);
        server.Goal(1);
        server.End();
        Until(() => TextOf("ResultText") == "YOU LOSE!");
        var exchange = GameObject.Find("ItemExchangePanel(Clone)").GetComponent<ItemExchangePanelScript>();
        var local = exchange.localCharacter.GetComponent<CharacterScript>();
        var remote = exchange.remoteCharacter.GetComponent<CharacterScript>();
        // Music starts only some frames after the result, and the defeat sound is not playing by
        // then.
        Assert.False(exchange.musicAudio.GetComponent<AudioSource>().isPlaying);
        Until(() => exchange.musicAudio.GetComponent<AudioSource>().isPlaying);
        Assert.False(exchange.defeatAudio.GetComponent<AudioSource>().isPlaying);
        // The loser's items pass to the opponent, which ends with four while one stays local.
        Until(() => remote.items.Count == 4);
        Assert.Single(local.items);

        Do("click BACK TO MENU", "wait 0");
        // End emptied the board and reset its goals, so the rejoin gets seat 0 again at 0 - 0.
        JoinBoard1();
        // The server sends lose for a tie, so DRAW! rests on the equal scores 0 and 0.
        server.End();
        Until(() => TextOf("ResultText") == "DRAW!");
    }
}
