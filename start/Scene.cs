// Builds in code the objects that the game's scene and prefabs hold in the editor, named as the
// scripts look them up, with every field that the scripts read filled. Art is blank placeholder
// sprites named for what they show; names and fluff are placeholder text.
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Scene
{
    /// <summary>
    /// Program passes this to Engine.LoadScene, which empties the scene first, and
    /// SceneManager.LoadScene has it run again at the end of a frame. So every call makes a fresh
    /// set of objects, each one a root in Engine.roots until Make gives it a parent.
    /// </summary>
    public static void Build(string serverUrl)
    {
        Transform camera = Make("Main Camera", null).AddComponent<Camera>().transform;
        // With this pose, Camera.ScreenPointToRay and Physics.Raycast put the screen's center
        // (960, 540) on the table at about (-0.28, 0, 0). The ray dips 32.5 degrees, heads along
        // -x and meets y = 0 after about 7.45 units.
        camera.position = new Vector3(6, 4, 0);
        camera.rotation = Quaternion.Euler(32.5f, -90, 0);

        var handler = Make("MainGameHandler", null).AddComponent<MainGameHandler>();
        handler.MenuCanvas = Make("MenuCanvas", null);
        var menu = Make("MainMenuInterface", handler.MenuCanvas).AddComponent<MenuScript>();
        menu.backgroundImage = AddImage("Background", menu.gameObject, "menu background");
        menu.titleText = Make("Title", menu.gameObject).AddComponent<TextMeshProUGUI>();
        menu.titleText.text = "Table Game";
        menu.findLobbyButton = AddButton("FindLobbyButton", menu.gameObject, "FIND LOBBY");
        // onClick starts with no listeners, so the button is wired here. Program's click command
        // matches a button's object name or its label, so both "click FindLobbyButton" and "click
        // FIND LOBBY" reach it.
        menu.findLobbyButton.onClick.AddListener(menu.JoinOnlineLobby);
        handler.MainMenuInterface = menu.gameObject;
        handler.LobbyInterface = Make("LobbyInterface", handler.MenuCanvas);
        // Starts hidden: Engine.ActiveObjects skips it and everything under it. Until something
        // sets it active, JoinButton can't be clicked and no script under it gets Start.
        handler.LobbyInterface.SetActive(false);
        handler.BoardListScrollView = Make("BoardListScrollView", handler.LobbyInterface);
        handler.BoardListContent = Make("BoardListContent", handler.BoardListScrollView);
        AddButton("JoinButton", handler.LobbyInterface, "JOIN").onClick.AddListener(handler.JoinGame);

        handler.ConnectionManager = Make("ConnectionManager", null).AddComponent<Connection>();
        // Inactive, so Engine calls no Start on it yet. The handler and the address are filled in
        // below, before anything can activate it.
        handler.ConnectionManager.gameObject.SetActive(false);
        handler.ConnectionManager.gameHandler = handler;
        handler.ConnectionManager.serverUrl = serverUrl;

        // Prefabs are templates: under an inactive root they are neither found nor run.
        GameObject prefabs = Make("Prefabs", null);
        prefabs.SetActive(false);
        GameObject itemGraphic = AddImage("ItemGraphic", prefabs, null).gameObject;

        var client = Make("GameClient", prefabs).AddComponent<GameClient>();
        // Controller and Puck are siblings of GameClient under Prefabs, not its children. So
        // Instantiate of the client copies neither, and the clone's fields still point at these
        // templates.
        client.controllerPrefab = Make("Controller", prefabs);
        client.puckPrefab = Make("Puck", prefabs);
        handler.GameClientPrefab = client.gameObject;

        var selection = Make("CharacterSelection", prefabs).AddComponent<CharacterSelectionScript>();
        GameObject parent = selection.gameObject;
        selection.characterDisplay = AddCharacter("CharacterDisplay", parent, itemGraphic, 0);
        selection.bumpaudio = AddSound("BumpAudio", parent, 0.5f);
        selection.selectedCharacterFrame = AddImage("SelectedCharacterFrame", parent, "selected frame").gameObject;
        selection.characterNameImageFrames = Sprites("name of character", 8);
        selection.characterNameImage = AddImage("CharacterNameImage", parent, null).gameObject;
        selection.buttons = new List<GameObject>();
        for (int i = 1; i <= 7; i++)
        {
            selection.buttons.Add(AddButton("Character" + i, parent, null).gameObject);
            // Seven buttons, Character1 to Character7, 100 apart: Character3 sits at (200, -300,
            // 0). They have no label, so the click command has to use their names.
            selection.buttons[i - 1].transform.position = new Vector3((i - 1) * 100, -300, 0);
        }
        selection.characterFluff = Enumerable.Range(0, 8).Select(i => "Fluff text of character " + i).ToList();
        selection.characterFluffText = Make("CharacterFluffText", parent);
        selection.characterFluffText.AddComponent<Text>();
        selection.startButton = AddButton("StartButton", parent, "START").gameObject;
        // Its text starts empty, and the type command reaches it only after its ActivateInputField
        // makes it Engine.FocusedField.
        Make("PlayerNameInputField", parent).AddComponent<TMP_InputField>();
        handler.CharacterSelectionPrefab = parent;

        // The label is "" and not null, so AddButton still makes a Label child, with empty text.
        handler.BoardText = AddButton("BoardText", prefabs, "").gameObject;

        var scoreBoard = Make("GameSceneUI", prefabs).AddComponent<ScoreBoardScript>();
        scoreBoard.text = Make("ScoreText", scoreBoard.gameObject).AddComponent<Text>();
        handler.GameSceneUIPrefab = scoreBoard.gameObject;
        handler.GameSceneCharacterPrefab = AddImage("GameSceneCharacter", prefabs, "character in game").gameObject;

        // The label here is a legacy Text child named Text rather than AddButton's TextMeshPro
        // Label. Program.Label tries TextMeshPro first and then Text, so either kind can be
        // clicked by its text.
        GameObject button = Make("Button", prefabs);
        button.AddComponent<Button>();
        Make("Text", button).AddComponent<Text>();

        var exchange = Make("ItemExchangePanel", prefabs).AddComponent<ItemExchangePanelScript>();
        parent = exchange.gameObject;
        exchange.canvas = parent;
        // Lengths in seconds: after Play, isPlaying holds for 2 seconds for each result sound and
        // 180 for the music, and show prints "(playing)" for that long.
        exchange.victoryAudio = AddSound("VictoryAudio", parent, 2);
        exchange.defeatAudio = AddSound("DefeatAudio", parent, 2);
        exchange.musicAudio = AddSound("MusicAudio", parent, 180);
        exchange.resultText = Make("ResultText", parent);
        exchange.resultText.AddComponent<Text>();
        exchange.instructionText = Make("InstructionText", parent);
        exchange.instructionText.AddComponent<Text>();
        exchange.instructionText.transform.position = new Vector3(0, 300, 0);
        exchange.victoryColor = new Color(0.2f, 0.8f, 0.2f);
        exchange.lossColor = new Color(0.8f, 0.2f, 0.2f);
        exchange.tieColor = new Color(0.5f, 0.5f, 0.5f);
        exchange.localCharacter = AddCharacter("LocalCharacter", parent, itemGraphic, -400);
        exchange.remoteCharacter = AddCharacter("RemoteCharacter", parent, itemGraphic, 400);
        exchange.movingItem = AddImage("MovingItem", parent, null).gameObject;
        // The Button template lies outside this panel's tree, so a clone of the panel keeps
        // pointing at the template and not at a copy.
        exchange.buttonPrefab = button;
        exchange.emptyItem = new Sprite("empty item");
        exchange.buttonPosition = Make("ButtonPosition", parent);
        exchange.buttonPosition.transform.position = new Vector3(0, 200, 0);
        handler.ItemExchancePrefab = parent;
    }

    static GameObject Make(string name, GameObject parent)
    {
        var made = new GameObject(name);
        // The GameObject constructor has already put the object in Engine.roots. SetParent
        // detaches it first, so it ends up in exactly one list, and that list is roots again when
        // parent is null.
        made.transform.SetParent(parent?.transform);
        return made;
    }

    static Image AddImage(string name, GameObject parent, string sprite)
    {
        var image = Make(name, parent).AddComponent<Image>();
        // A null name gives no sprite, so show prints the object's position for it instead.
        image.sprite = sprite == null ? null : new Sprite(sprite);
        return image;
    }

    static Button AddButton(string name, GameObject parent, string label)
    {
        var button = Make(name, parent).AddComponent<Button>();
        // Without a label the button has no child text and can be clicked only by its object name.
        if (label != null)
        {
            Make("Label", button.gameObject).AddComponent<TextMeshProUGUI>().text = label;
        }
        return button;
    }

    static GameObject AddSound(string name, GameObject parent, float length)
    {
        GameObject sound = Make(name, parent);
        sound.AddComponent<AudioSource>().length = length;
        return sound;
    }

    /// <summary>
    /// Names run from 0 to count - 1: Sprites("item", 15) gives "item 0" to "item 14".
    /// </summary>
    static List<Sprite> Sprites(string name, int count) => Enumerable.Range(0, count).Select(i => new Sprite(name + " " + i)).ToList();

    /// <summary>
    /// Characters 0-7 and items 0-14, with the items that are drawn behind the character.
    /// </summary>
    static GameObject AddCharacter(string name, GameObject parent, GameObject itemGraphic, float x)
    {
        var character = Make(name, parent).AddComponent<CharacterScript>();
        // x is a world position. The children made below stay at the origin, because moving a
        // parent moves no child.
        character.transform.position = new Vector3(x, 0, 0);
        character.backgObj = AddImage("Background", character.gameObject, null).gameObject;
        character.charObj = AddImage("Character", character.gameObject, null).gameObject;
        character.characterBackgrounds = Sprites("background of character", 8);
        character.characterFrames = Sprites("character", 8);
        character.itemFrames = Sprites("item", 15);
        character.itemNames = Enumerable.Range(0, 15).Select(i => "Item " + i).ToList();
        character.backItems = new List<int> { 4, 13 };
        character.itemGraphicPrefab = itemGraphic;
        return character.gameObject;
    }
}
