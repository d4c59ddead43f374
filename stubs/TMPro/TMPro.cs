// Replacement for the TextMeshPro library, written for this project: text components that keep their
// text and look; nothing is drawn.
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text = "";
        public Color color = Color.white;
        public int maxVisibleCharacters = 99999;
        public float outlineWidth;
    }

    public class TextMeshPro : TMP_Text { }

    public class TextMeshProUGUI : TMP_Text { }
}
