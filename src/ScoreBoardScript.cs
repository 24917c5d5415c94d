/*
 * Shows the two scores as text in the form local - remote, for example 3 - 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScoreBoardScript : MonoBehaviour
{
    public Text text;
    public void SetText(int localScore, int remoteScore)
    {
        text.text = localScore.ToString() + " - " + remoteScore.ToString();
    }
}
