// Stand-in for TextMesh Pro (TMPro): UI text as plain fields; nothing is drawn.
using UnityEngine;

namespace TMPro {
    public class TextMeshProUGUI : MonoBehaviour {
        public string text = "";
        public TextAlignmentOptions alignment;
        public bool enableWordWrapping, enableAutoSizing, raycastTarget;
        public float fontSizeMin, fontSizeMax;
    }

    public enum TextAlignmentOptions { Center = 514 }
}
