// Stand-in for TMPro text components (TextMeshPro package): TMP_Text, TextMeshPro, TextMeshProUGUI hold their values; nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft = 257, Center = 514 }

    public abstract class TMP_Text : Graphic
    {
        [field: SerializeField] public string text { get; set; } = "";
        [field: SerializeField] public float fontSize { get; set; } = 36f;
        [field: SerializeField] public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
    }

    // World-space text.
    public class TextMeshPro : TMP_Text
    {
        [field: SerializeField] public int sortingOrder { get; set; }
    }

    // Canvas (UI) text.
    public class TextMeshProUGUI : TMP_Text { }
}
