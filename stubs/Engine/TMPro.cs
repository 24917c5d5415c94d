// Stands in for TextMeshPro's TMPro: an input field that typed text goes to, and a text label.
using UnityEngine;

namespace TMPro
{
    public class TMP_InputField : MonoBehaviour
    {
        public string text = "";

        public void ActivateInputField() => Engine.FocusedField = this;
    }

    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text;
    }
}
