using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Main menu; FIND LOBBY logs in as START does.
/// </summary>
public class MenuScript : MonoBehaviour
{
    public Image backgroundImage;
    public TextMeshProUGUI titleText;
    public Button findLobbyButton;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
    }

    public void JoinOnlineLobby()
    {
        GameObject.Find("MainGameHandler").GetComponent<MainGameHandler>().Login();
    }
}
