using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Holds menu references only; its methods do nothing yet.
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
    }
}
