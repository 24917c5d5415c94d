/*
 * Lets a component take raw text messages from the server connection.
 */
using UnityEngine;

public interface IClientInterface
{
    void ProcessWebSocketMessage(string message);
}
