// Stand-in for TextMesh Pro: a text component with the style fields the plug-in sets.
using UnityEngine;

namespace TMPro
{
    public enum TextAlignmentOptions { Left, Center }

    public class TextMeshProUGUI : MonoBehaviour
    {
        public float fontSize;
        public Color outlineColor;
        public bool enableWordWrapping;
        public TextAlignmentOptions alignment;
        public string text;
    }
}
