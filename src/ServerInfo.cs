/*
 * Describes the lobby message's shape: board and player lists that JsonUtility fills by field
 * name.
 */
using UnityEngine;

[System.Serializable]
public class ServerInfo
{
    public string type;
    public BoardElement[] boards;
    public PlayerElement[] players;
}

[System.Serializable]
public class BoardElement
{
    public int boardId;
    public string boardName;
    public bool ai;
    public bool full;
}
