// Stand-in for TMPro.TMP_InputField (TextMeshPro package): the typed text and its placeholder graphic.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        [field: SerializeField] public string text { get; set; } = "";
        [field: SerializeField] public Graphic placeholder { get; set; }

        // Focuses the field for typing in Unity; there is no keyboard text entry here (tests set text directly).
        public void ActivateInputField() { }
    }
}
