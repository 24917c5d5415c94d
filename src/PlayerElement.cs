/*
 * Holds one player entry of the lobby message, filled by JsonUtility.
 */
using UnityEngine;

[System.Serializable]
public class PlayerElement
{
    public int id;
    public string playerName;
}
