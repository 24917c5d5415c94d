/*
 * Runs the character picker. Clicking a button plays a sound, moves the highlight frame onto that
 * button and shows the character's name image, description and figure with no items. The first
 * button is selected on start, and currentCharacter holds the pick that login reads later.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CharacterSelectionScript : MonoBehaviour
{

    public int currentCharacter = 1;
    public GameObject characterDisplay;
    public GameObject bumpaudio;
    public GameObject selectedCharacterFrame;

    public List<Sprite> characterNameImageFrames;
    public GameObject characterNameImage;

    public List<GameObject> buttons;

    public List<string> characterFluff;
    public GameObject characterFluffText;
    public GameObject startButton;

    void Start()
    {
        foreach (GameObject button in buttons)
        {
            button.GetComponent<Button>().onClick.AddListener(() => selectCharacter(button));
        }

        selectCharacter(buttons[0]);
    }

    void selectCharacter(GameObject button)
    {
        bumpaudio.GetComponent<AudioSource>().Play();
        int buttonNumber = getCharacterNumber(button);
        currentCharacter = buttonNumber;

        characterFluffText.GetComponent<Text>().text = characterFluff[buttonNumber];
        characterNameImage.GetComponent<Image>().sprite = characterNameImageFrames[buttonNumber];

        selectedCharacterFrame.transform.position = button.transform.position;

        characterDisplay.GetComponent<CharacterScript>().Initialize(buttonNumber, new List<int>());
    }
    /// <summary>
    /// A button's character number is its list position plus one, so buttons[0] gives 1. That
    /// number indexes characterFluff, characterNameImageFrames and the display's sprite lists.
    /// </summary>
    int getCharacterNumber(GameObject button)
    {
        for (int i = 0; i <= buttons.Count; i++)
        {
            if (buttons[i] == button)
            {
                return i + 1;
            }
        }
        return 0;
    }
}
