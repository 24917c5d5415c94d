/*
 * Runs the screen shown after a match, where the score difference decides how many items change
 * hands between the local character and a random opponent. A positive difference creates one
 * button per opponent item, and a negative one starts timed random steals from the local
 * character. A difference of zero only shows the draw texts. Every steal goes through StealCloth,
 * which moves the score one step toward zero. StealCloth ends the exchange when the score reaches
 * zero or the loser is down to one item, and starts the shared movingItem animation that carries
 * the item from one figure to the other.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ItemExchangePanelScript : MonoBehaviour
{
    public float lerpDuration = 150.0f;

    public GameObject canvas;
    public GameObject victoryAudio;
    public GameObject defeatAudio;
    public GameObject musicAudio;
    private bool musicPlaying;

    public GameObject resultText;
    public GameObject instructionText;

    public Color victoryColor;
    public Color lossColor;
    public Color tieColor;

    private List<GameObject> buttonsList = new List<GameObject>();

    public GameObject localCharacter;
    public GameObject remoteCharacter;

    public List<List<int>> characterItemsList = new List<List<int>>();

    public int score;

    public GameObject movingItem;
    public GameObject buttonPrefab;

    MainGameHandler gameHandler;

    public Sprite emptyItem;

    public GameObject buttonPosition;

    void Start()
    {
        gameHandler = GameObject.Find("MainGameHandler").GetComponent<MainGameHandler>();
        // The difference is read in Start, so the handler must set it before this screen is first
        // activated.
        score = gameHandler.ScoreDifference;
        // Lists the item ids each character starts with, indexed by character number 0 to 7.
        characterItemsList.Add(new List<int> {
            0
        });
        characterItemsList.Add(new List<int> {
            1
        });
        characterItemsList.Add(new List<int> {
            2, 3, 4
        });
        characterItemsList.Add(new List<int> {
            5, 13, 14
        });
        characterItemsList.Add(new List<int> {
            6, 7
        });
        characterItemsList.Add(new List<int> {
            10
        });
        characterItemsList.Add(new List<int> {
            8, 11
        });
        characterItemsList.Add(new List<int> {
            9, 12
        });

        // Random.Range with int bounds excludes the upper one, so the opponent is 1 to 7 and
        // character 0 is never picked.
        int remoteCharacterNumber = UnityEngine.Random.Range(1, 8);
        int localCharacterNumber = gameHandler.SelectedCharacterIndex;

        // The local character shares its list, so stolen items change characterItemsList too; the
        // opponent gets a copy, as it can be the same character.
        localCharacter.GetComponent<CharacterScript>().Initialize(localCharacterNumber, characterItemsList[localCharacterNumber]);
        remoteCharacter.GetComponent<CharacterScript>().Initialize(remoteCharacterNumber, new List<int>(characterItemsList[remoteCharacterNumber]));

        Initialize(score);
    }

    public void Initialize(int score)
    {
        Text resultTextElement = resultText.GetComponent<Text>();
        Text instructionTextElement = instructionText.GetComponent<Text>();

        if (score > 0)
        {
            victoryAudio.GetComponent<AudioSource>().Play();
            CreateItemButtons();
            resultTextElement.color = victoryColor;
            instructionTextElement.color = victoryColor;

            resultTextElement.text = "YOU WIN!";
            // The plural s is added only above one: score 1 gives "Choose 1 item" and 2 gives
            // "Choose 2 items".
            instructionTextElement.text = "Choose " + score + " item" + (score > 1 ? "s" : "") + " from your opponent!";
        }
        else if (score < 0)
        {
            defeatAudio.GetComponent<AudioSource>().Play();
            resultTextElement.color = lossColor;
            instructionTextElement.color = lossColor;

            resultTextElement.text = "YOU LOSE!";
            instructionTextElement.text = "You loose " + Mathf.Abs(score) + " item" + (score < -1 ? "s" : "") + " to your opponent!";
            
            StartCoroutine(EnemySteal());
        }
        else
        {
            resultTextElement.color = tieColor;
            instructionTextElement.color = tieColor;

            resultTextElement.text = "DRAW!";
            instructionTextElement.text = "What a bummer! No one loses and no one finds anything :(";
        }
    }

    void Update()
    {
        // Background music starts once both result sounds have stopped. The flag stops Play from
        // being called again each frame, which would restart the music.
        if (!musicPlaying &&
        !victoryAudio.GetComponent<AudioSource>().isPlaying &&
        !defeatAudio.GetComponent<AudioSource>().isPlaying)
        {
            musicAudio.GetComponent<AudioSource>().Play();
            musicPlaying = true;
        }
    }

    void CreateItemButtons()
    {
        CharacterScript remoteScript = remoteCharacter.GetComponent<CharacterScript>();
        CharacterScript localScript = localCharacter.GetComponent<CharacterScript>();

        for (int i = 0; i < remoteScript.items.Count; i++)
        {
            // The button label comes from itemNames indexed by the item id, not by the button
            // position.
            CreateItemButton(i, remoteScript.items[i], remoteCharacter, localCharacter, remoteScript.itemNames[remoteScript.items[i]]);
        }
    }

    void CreateItemButton(int buttonNumber, int item, GameObject losingPlayer, GameObject gainingPlayer, string name)
    {
        GameObject button = Instantiate(buttonPrefab);
        button.GetComponent<Transform>().SetParent(canvas.transform);
        // Buttons stack downward from buttonPosition by 60 units each, so the third sits 120 below
        // it.
        button.transform.position = new Vector3(buttonPosition.transform.position.x,
        buttonPosition.transform.position.y - buttonNumber * 60, buttonPosition.transform.position.z);
        button.transform.Find("Text").GetComponentInChildren<Text>().text = name.ToUpper();

        // The button leaves buttonsList before StealCloth, so any cleanup there only covers the
        // other buttons; the button itself is destroyed here either way.
        button.GetComponent<Button>().onClick.AddListener(() =>
        {
            buttonsList.Remove(button);
            StealCloth(item, losingPlayer, gainingPlayer);
            Destroy(button);
        });

        buttonsList.Add(button);
    }

    IEnumerator EnemySteal()
    {
        CharacterScript localScript = localCharacter.GetComponent<CharacterScript>();

        // Each pass steals one random local item, then waits two seconds. StealCloth raises score,
        // so a score of -2 gives two steals, or fewer if the local character runs out of items.
        while (score < 0 && localScript.items.Count > 0)
        {
            int item = localScript.items[UnityEngine.Random.Range(0, localScript.items.Count)];
            print(item);
            StealCloth(item, localCharacter, remoteCharacter);
            yield return new WaitForSeconds(2);
        }

        // StealCloth creates the end button once a steal ends the exchange, so this one is only for
        // when nothing was stolen.
        if (score == gameHandler.ScoreDifference)
        {
            CreateEndButton();
        }
    }

    void CreateEndButton()
    {
        GameObject button = Instantiate(buttonPrefab);
        button.GetComponent<Transform>().SetParent(canvas.transform);
        button.transform.position = new Vector3(instructionText.transform.position.x,
        instructionText.transform.position.y - 50, instructionText.transform.position.z);
       button.transform.Find("Text").GetComponentInChildren<Text>().text = "BACK TO MENU";
       button.GetComponent<Button>().onClick.AddListener(() =>
        {
            // Leaves the exchange by loading build index 0.
            SceneManager.LoadScene(0);
        });
    }

    void StealCloth(int item, GameObject losingPlayer, GameObject gainingPlayer)
    {
        CharacterScript losingPlayerScript = losingPlayer.GetComponent<CharacterScript>();
        CharacterScript gainingPlayerScript = gainingPlayer.GetComponent<CharacterScript>();

        // Moves score one step toward zero: -2 becomes -1, and 2 becomes 1.
        score += score < 0 ? 1 : -1;

        // The check runs before the item is removed, so a count of one means this steal takes the
        // loser's last item.
        if (score == 0 || losingPlayerScript.items.Count == 1)
        {
            foreach (GameObject button in buttonsList)
            {
                Destroy(button);
            }
            CreateEndButton();
        }

        // The index is found before LerpItem removes the item, since items and itemObjects share
        // indexes.
        int indexOfItem = losingPlayerScript.items.FindIndex(x => (x == item));
        GameObject itemObject = losingPlayerScript.itemObjects[indexOfItem];

        movingItem.GetComponent<Image>().sprite = itemObject.GetComponent<Image>().sprite;
        movingItem.transform.position = itemObject.transform.position;
        // The parent's scale is used so the flying copy matches the size the item has inside the
        // character.
        movingItem.transform.localScale = itemObject.transform.parent.localScale;

        Vector3 lerpTarget = gainingPlayer.transform.position;
        StartCoroutine(LerpItem(item, lerpTarget, losingPlayerScript, gainingPlayerScript));
    }

    IEnumerator LerpItem(int item, Vector3 lerpTarget, CharacterScript losingPlayer, CharacterScript gainingPlayer)
    {
        // The item leaves the losing figure at once. The gaining figure receives it only after the
        // flip and flight finish.
        losingPlayer.loseItem(item);

        float timeElapsed = 0;

        yield return StartCoroutine(RotateItem(movingItem));
        while (timeElapsed < lerpDuration)
        {
            // Lerping from the current position each frame with a rising fraction eases the item
            // toward the target; lerpDuration only caps the time.
            movingItem.transform.position =
                Vector3.Lerp(movingItem.transform.position, lerpTarget, timeElapsed / lerpDuration);
            timeElapsed += Time.deltaTime;

            float currentX = movingItem.transform.position.x;
            // The flight ends once x is within one unit of the target. The sprite is then blanked,
            // so the flying copy vanishes as the item appears on the gaining figure.
            if (currentX > (lerpTarget.x - 1) && currentX < (lerpTarget.x + 1))
            {
                movingItem.GetComponent<Image>().sprite = emptyItem;
                break;
            }

            yield return null;
        }
        gainingPlayer.gainItem(item);
    }

    IEnumerator RotateItem(GameObject itemObject)
    {
        float timeElapsed = 0;
        float rotateDuration = 5.0f;

        // Flips the image by lerping x scale to its negative, for example 1 toward -1. Because it
        // starts from the current scale, the next call flips it back.
        Vector3 lerpTarget = new Vector3(-itemObject.transform.localScale.x, itemObject.transform.localScale.y, itemObject.transform.localScale.z);
        while (timeElapsed < rotateDuration)
        {
            itemObject.transform.localScale =
                Vector3.Lerp(itemObject.transform.localScale, lerpTarget, timeElapsed / rotateDuration);
            timeElapsed += Time.deltaTime;

            float currentX = itemObject.transform.localScale.x;
            // The flip stops within 0.01 of the target or after five seconds.
            if (currentX > (lerpTarget.x - 0.01) && currentX < (lerpTarget.x + 0.01))
            {
                break;
            }

            yield return null;
        }
    }
}
