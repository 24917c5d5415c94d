/*
 * Shows a character as layered UI images: a background and figure sprite chosen by character
 * number, plus one spawned image per item id. The items and itemObjects lists stay parallel by
 * index, so losing an item removes the image at the same position. Initialize has to run first,
 * since it sets the list that gainItem and loseItem edit.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CharacterScript : MonoBehaviour
{
    public List<int> backItems = new List<int>();
    public List<Sprite> characterBackgrounds;
    public List<Sprite> characterFrames;
    public List<Sprite> itemFrames;
    public List<string> itemNames;

    public int character;
    public List<int> items = new List<int>();

    public GameObject backgObj;
    public GameObject charObj;

    public GameObject itemGraphicPrefab;

    public List<GameObject> itemObjects = new List<GameObject>();

    /// <summary>
    /// The caller's list is kept by reference, not copied, so later gains and losses change that
    /// list too.
    /// </summary>
    public void Initialize(int character, List<int> items)
    {
        this.character = character;
        backgObj.GetComponent<Image>().sprite = characterBackgrounds[character];
        charObj.GetComponent<Image>().sprite = characterFrames[character];

        this.items = items;

        setAttire();
    }
    void setAttire()
    {
        itemObjects = new List<GameObject>();
        foreach (int item in items)
        {
            setItemObject(item);
        }
    }
    public void loseItem(int item)
    {
        int indexOfItem = items.FindIndex(x => (x == item));
        items.RemoveAt(indexOfItem);

        Destroy(itemObjects[indexOfItem]);
        itemObjects.RemoveAt(indexOfItem);
    }
    public void gainItem(int item)
    {
        items.Add(item);
        setItemObject(item);
    }
    void setItemObject(int item)
    {
        GameObject itemObject = Instantiate(itemGraphicPrefab);
        // The scale is read before reparenting and restored after, because SetParent keeps world
        // scale by changing local scale.
        Vector3 originalScale = itemObject.transform.localScale;

        itemObject.transform.SetParent(transform);
        itemObject.transform.position = transform.position;

        // A back item becomes the first sibling so it draws behind the figure. The background is
        // then made first sibling again, so it still draws behind everything.
        if (backItems.IndexOf(item) != -1)
        {
            itemObject.transform.SetAsFirstSibling();
            itemObject.transform.position = new Vector3(itemObject.transform.position.x, itemObject.transform.position.y, itemObject.transform.position.z + 0.1f);
            backgObj.transform.SetAsFirstSibling();
        }
        itemObject.transform.localScale = originalScale;
        itemObject.GetComponent<Image>().sprite = itemFrames[item];
        itemObjects.Add(itemObject);
    }
}
