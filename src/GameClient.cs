/*
 * Plays an active match. Mouse movement over the table is converted into board coordinates and
 * sent as a move. Each incoming message updates the score, handles id assignment and win or loss,
 * and places the instrument it names. On start the client spawns four player controllers, then a
 * puck and one more controller, all indexed by the id the server sends. Start looks up the handler
 * and scoreboard by name, so the instantiated game UI must be active by then.
 */
using UnityEngine;

public class GameClient : MonoBehaviour, IClientInterface
{
    private float realWidth;
    private float realHeight;
    private int maxClients;
    private int myID;
    private float size;
    private GameObject[] instruments;
    private Vector3 previousMousePosition;

    private MainGameHandler gameHandler;
    private ScoreBoardScript scoreBoard;

    public Connection connectionManager;

    public GameObject controllerPrefab;
    public GameObject puckPrefab;

    public int[] score;

    // Start is called before the first frame update
    void Start()
    {
        realWidth = 3.048f;
        realHeight = 6.096f;
        maxClients = 4;
        // int.MaxValue marks that no id has been assigned yet; the first yourId message replaces
        // it.
        myID = int.MaxValue;
        size = 0.01905f;
        previousMousePosition = Input.mousePosition;
        gameHandler = GameObject.Find("MainGameHandler").GetComponent<MainGameHandler>();
        scoreBoard = GameObject.Find("GameSceneUI(Clone)").GetComponent<ScoreBoardScript>();

        instruments = new GameObject[maxClients + 2];

        for (int i = 0; i < maxClients; i++)
        {
            // Player controllers start off the table until their first move arrives.
            instruments[i] = Instantiate(controllerPrefab, new Vector3(50.0f, 0.0f, 50.0f), controllerPrefab.transform.rotation);
        }

        instruments[maxClients] = Instantiate(puckPrefab);
        instruments[maxClients + 1] = Instantiate(controllerPrefab);
    }

    // Update is called once per frame
    void Update()
    {
        // Any change of position sends a move.
        if ((previousMousePosition - Input.mousePosition).sqrMagnitude > 0.0f)
        {
            HandleMouseInput();
        }

        previousMousePosition = Input.mousePosition;
    }

    public void RegisterConnectionManager(Connection connection) {
        connectionManager = connection;
    }

    void HandleMouseInput() {
        Vector3 screenMousePos = Input.mousePosition;

        Ray ray = Camera.main.ScreenPointToRay(screenMousePos);
        RaycastHit hit;

        //shoot a raycast from where the game is played
        if (Physics.Raycast(ray, out hit, Mathf.Infinity))
        {
            Vector3 mousePos = hit.point;
            //figure out what cordinate the mouse is on that game plane
            float x = (mousePos.x + realHeight / 2.0f) / 10.0f;
            float y = (-mousePos.z + realWidth / 2.0f) / 10.0f;
            string jsonGameInstrument = JsonUtility.ToJson(new GameInstrument(myID, size, x, y));
            connectionManager.SendWebSocketMessage(jsonGameInstrument);
        }
    }

    public void ProcessWebSocketMessage(string message) {

        TeamScores newScore = JsonUtility.FromJson<TeamScores>(message);
        scoreBoard.SetText(newScore.team0Score, newScore.team1Score);

        // The id is the single character right after {"yourId": so {"yourId":3} gives 3. A
        // non-digit there leaves myID at 0, which is what TryParse sets on failure.
        if (message.StartsWith("{\"yourId") && myID == int.MaxValue) {
            int.TryParse(message.Substring(10,1), out myID);

            // Odd ids get a view from the other end: the camera is mirrored across x and rotated.
            if (myID % 2 != 0) {
                Vector3 cameraPos = Camera.main.transform.position;
                Camera.main.transform.position = new Vector3(-cameraPos.x, cameraPos.y, cameraPos.z);
                Camera.main.transform.rotation = Quaternion.Euler(32.5f, 90, 0);
            }
        } else if (message.StartsWith("{\"type\":\"win\"")) {
            Debug.Log("Win!");
            gameHandler.GameOver(true, newScore.team0Score, newScore.team1Score);
        } else if (message.StartsWith("{\"type\":\"lose\"")) {

            Debug.Log("Lost!");
            gameHandler.GameOver(false, newScore.team0Score, newScore.team1Score);
        }

        // Only moves place an instrument; other messages would parse as id 0 at x and y 0.
        GameInstrument newMove = JsonUtility.FromJson<GameInstrument>(message);
        if (newMove == null || newMove.type != "move" || newMove.id < 0 || newMove.id >= instruments.Length || instruments[newMove.id] == null) {
            return;
        }
        // This inverts the mapping used when sending, so a sent position lands where the mouse hit
        // the plane.
        instruments[newMove.id].transform.position = new Vector3(newMove.x * 10.0f - realHeight / 2.0f, 0.0f, -(newMove.y * 10.0f - realWidth / 2.0f));
    }
}

/// <summary>
/// The same move message is both sent and received. The constructor sets type to move, and
/// JsonUtility writes the id, size, x, y and type fields.
/// </summary>
[System.Serializable]
public class GameInstrument
{
    public int id;
    public float size;
    public float x;
    public float y;
    public string type;

    public GameInstrument(int id, float size, float x, float y) {
        this.id = id;
        this.size = size;
        this.x = x;
        this.y = y;
        this.type = "move";
    }
}

public class TeamScores {
    public int team0Score;
    public int team1Score;
}
