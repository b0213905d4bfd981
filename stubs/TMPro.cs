// Stand-in for TextMesh Pro (TMPro): a font asset that holds a set of characters, and the
// world-space text component. Nothing is drawn.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TMPro
{
    public sealed class TMP_FontAsset : Object
    {
        private readonly HashSet<char> _characters;

        public TMP_FontAsset(string name, string characters)
        {
            this.name = name;
            _characters = new HashSet<char>(characters);
        }

        /// <summary>
        /// True when the font holds every character of the text. The stand-in has no source font
        /// files, so no glyph can be added and the last two arguments change nothing.
        /// </summary>
        public bool HasCharacters(string text, out List<char> missingCharacters, bool searchFallbacks, bool tryAddCharacter)
        {
            missingCharacters = text.Where(c => !_characters.Contains(c)).Distinct().ToList();
            return missingCharacters.Count == 0;
        }
    }

    public enum TextAlignmentOptions
    {
        Center
    }

    public sealed class TextMeshPro : MonoBehaviour
    {
        public string text = "";
        public TMP_FontAsset? font;
        public float fontSize = 36f;
        public TextAlignmentOptions alignment;
        public Color color = Color.white;
        public float outlineWidth;
        public bool enableWordWrapping = true;
        public bool raycastTarget = true;
    }
}
