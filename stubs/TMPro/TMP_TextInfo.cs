// Stands in for TextMesh Pro's layout results: TMP_TextInfo, TMP_CharacterInfo, TMP_LineInfo, TMP_WordInfo
// (filled by TMP_Text's plain layout; see TMP_Text.cs).
using UnityEngine;

namespace TMPro
{
    public enum TMP_TextElementType { Character, Sprite }

    public class TMP_TextInfo
    {
        public TMP_Text textComponent;

        public int characterCount;
        public int spriteCount;
        public int wordCount;
        public int lineCount;
        public int pageCount;

        // characterCount + 1 entries: the last one is where a caret after the text goes.
        public TMP_CharacterInfo[] characterInfo;
        public TMP_WordInfo[] wordInfo;
        // lineCount entries (at least one).
        public TMP_LineInfo[] lineInfo;

        public TMP_TextInfo() { }

        public TMP_TextInfo(TMP_Text textComponent)
        {
            this.textComponent = textComponent;
        }
    }

    public struct TMP_CharacterInfo
    {
        public char character;
        // Offset of the character (or of the sprite tag's '<') in the raw text, tags included.
        public int index;
        public int stringLength;
        public TMP_TextElementType elementType;
        public int lineNumber;
        public int pageNumber;
        // x from the text's left, y from its page's top (below it: negative).
        public Vector3 topLeft;
        public Vector3 bottomLeft;
        public Vector3 topRight;
        public Vector3 bottomRight;
        public bool isVisible;
    }

    public struct TMP_LineInfo
    {
        public int characterCount;
        public int visibleCharacterCount;
        public int firstCharacterIndex;
        public int firstVisibleCharacterIndex;
        public int lastCharacterIndex;
        public int lastVisibleCharacterIndex;
        public float lineHeight;
        // The line's top and bottom, y from its page's top.
        public float ascender;
        public float descender;
        public float width;
    }

    public struct TMP_WordInfo
    {
        public TMP_Text textComponent;
        public int firstCharacterIndex;
        public int lastCharacterIndex;
        public int characterCount;

        public string GetWord()
        {
            var characters = textComponent.textInfo.characterInfo;
            var word = new char[characterCount];
            for (int i = 0; i < characterCount; i++)
            {
                word[i] = characters[firstCharacterIndex + i].character;
            }
            return new string(word);
        }
    }
}
