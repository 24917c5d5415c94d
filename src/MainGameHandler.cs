/*
 * Drives the client through the login, lobby, match and result screens, keeping the current step
 * in gameState. Every screen is instantiated on start and kept inactive, then switched on as the
 * player moves forward. Login needs a non-empty name, JoinGame needs a board picked from the lobby
 * list, and GameOver stores the score difference and shows the item exchange. Server messages
 * arrive here and are routed by state, either to the lobby list or to the game client.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MainGameHandler : MonoBehaviour, IClientInterface
{
    public enum GameState { WaitForLogin, Lobby, MainMenu, GameActive, GameOver};

    private GameClient gameClient;
    private ServerInfo server;

    private GameObject characterSelection;
    private GameObject itemExchangeScreen;

    private bool boardSelected;
    private int selectedBoard;

    private GameObject gameSceneUI;
    private GameObject gameSceneCharacter;

    public string playerName;

    public GameObject MenuCanvas;
    public GameObject MainMenuInterface;
    public GameObject LobbyInterface;

    public Connection ConnectionManager;
    public GameObject GameClientPrefab;

    public GameObject ItemExchancePrefab;

    public TMP_InputField PlayerNameInputField;

    public GameObject BoardListScrollView;
    public GameObject BoardListContent;
    public GameObject BoardText;

    public GameObject CharacterSelectionPrefab;

    public int SelectedCharacterIndex;
    public int ScoreDifference;

    public GameObject GameSceneUIPrefab;
    public GameObject GameSceneCharacterPrefab;

    public GameState gameState;

    // Start is called before the first frame update
    void Start()
    {
        gameState = GameState.WaitForLogin;
        characterSelection = Instantiate(CharacterSelectionPrefab);
        GameObject.Find("StartButton").GetComponent<Button>().onClick.AddListener(Login);
        PlayerNameInputField = GameObject.Find("PlayerNameInputField").GetComponent<TMP_InputField>();
        PlayerNameInputField.ActivateInputField();

        gameClient = Instantiate(GameClientPrefab).GetComponent<GameClient>();
        gameClient.connectionManager = ConnectionManager;
        // The client is deactivated right away, so its Start, which finds the handler and
        // scoreboard, waits until JoinGame activates it.
        gameClient.gameObject.SetActive(false);

        itemExchangeScreen = Instantiate(ItemExchancePrefab);
        itemExchangeScreen.SetActive(false);

        gameSceneUI = Instantiate(GameSceneUIPrefab);
        gameSceneUI.SetActive(false);

        gameSceneCharacter = Instantiate(GameSceneCharacterPrefab);
        gameSceneCharacter.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        // Return acts like the start button, but only while waiting for login.
        if (gameState == GameState.WaitForLogin && Input.GetKeyDown(KeyCode.Return)) {
            Login();
        }
    }

    void PopulateBoardList() {
        BoardElement[] boards = server.boards;

        // Entries from an earlier lobby message are cleared first.
        foreach (Transform child in BoardListContent.transform) {
            Destroy(child.gameObject);
        }

        // Full boards are hidden.
        foreach (BoardElement board in boards) {

            if (!board.full) {
                GameObject boardText = Instantiate(BoardText);
                boardText.GetComponentInChildren<TextMeshProUGUI>().text = board.boardName;
                // Each foreach pass has its own board variable, so every entry selects its own id.
                boardText.GetComponent<Button>().onClick.AddListener(() => SelectBoard(board.boardId));
                boardText.transform.SetParent(BoardListContent.transform);
            }
        }
    }

    public void SelectBoard(int id) {
        selectedBoard = id;
        boardSelected = true;
    }

    public void Login() {

        if (PlayerNameInputField.text != "") {
            // The name and character are stored before the connection object is activated, because
            // its open handler reads playerName for the login message.
            playerName = PlayerNameInputField.text;
            SelectedCharacterIndex = characterSelection.GetComponent<CharacterSelectionScript>().currentCharacter;

            gameState = GameState.Lobby;
            characterSelection.SetActive(false);
            LobbyInterface.SetActive(true);
            ConnectionManager.gameObject.SetActive(true);
        }
    }

    public void ProcessWebSocketMessage(string message) {

        // Messages that arrive in other states, such as before login or after the match, are
        // dropped.
        if (gameState == GameState.GameActive) {
            gameClient.ProcessWebSocketMessage(message);
        } else if (gameState == GameState.Lobby) {
            //It's server info
            server = JsonUtility.FromJson<ServerInfo>(message);
            // Every lobby message is read as the full board list and redraws it.
            PopulateBoardList();
            gameState = GameState.Lobby;
        }
    }

    public void JoinGame() {
        
        // Nothing happens until a board entry has been clicked. The game client and its UI are
        // switched on before the join request goes out.
        if (boardSelected) {
            gameState = GameState.GameActive;
            gameClient.gameObject.SetActive(true);
            gameSceneUI.SetActive(true);
            gameSceneCharacter.SetActive(true);
            MenuCanvas.SetActive(false);
            ConnectionManager.JoinGame(selectedBoard);
        }
    }

    public void GameOver(bool win, int score0, int score1)
        {
            gameClient.gameObject.SetActive(false);
            gameSceneCharacter.SetActive(false);
            gameSceneUI.SetActive(false);

            // This is team 0's score minus team 1's, so 3 and 1 give 2. The item exchange reads it
            // when activated below, so it must be set first.
            ScoreDifference = score0 - score1;

            gameState = GameState.GameOver;
            itemExchangeScreen.SetActive(true);
        }
}
