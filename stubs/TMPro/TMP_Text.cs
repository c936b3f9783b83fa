// Stands in for TextMesh Pro's TMP_Text and TextMeshProUGUI: text, font size, sprite asset, page to display and a
// plain, deterministic layout into textInfo (nothing is drawn).
//
// The layout, run again whenever textInfo (or preferredHeight) is read after the text, font size, size of the
// RectTransform or sprite asset changed:
// - a "<...>" closed by '>' with no '<' inside, whose content starts with a letter or '/', is a tag and shows
//   nothing; <sprite name="X"> (also name=X) shows one glyph as large as sprite X's glyphRect (times the glyph's
//   scale) when spriteAsset knows X, else nothing; anything else shows;
// - every other glyph is GlyphWidthPerSize * fontSize wide ('\n', '\r' and U+200B: 0) and
//   LineHeightPerSize * fontSize high; a line is as high as that or its tallest sprite; glyphs stand on the
//   line's bottom;
// - lines break after '\n' and wrap at the last space before the glyph that would cross the RectTransform's
//   width (within a word when the line has no space); spaces never wrap; width <= 0: no wrapping;
// - with overflowMode Page, lines fill pages of the RectTransform's height (a line that would cross the bottom
//   starts a new page, unless it is the page's first); otherwise (or height <= 0) all is one page, y running on;
// - richText false: no tags, every character shows;
// - x runs from the left, y from the page's top (downwards negative).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1, Masking = 2, Truncate = 3, ScrollRect = 4, Page = 5, Linked = 6 }

    public abstract class TMP_Text : MaskableGraphic
    {
        // Stand-in only: the fixed glyph metrics of the plain layout.
        public const float GlyphWidthPerSize = 0.5f;
        public const float LineHeightPerSize = 1.2f;

        [SerializeField] protected string m_text = "";
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected TMP_SpriteAsset m_spriteAsset;
        [SerializeField] protected int m_pageToDisplay = 1;
        [SerializeField] protected bool m_isRichText = true;
        [SerializeField] protected TextOverflowModes m_overflowMode = TextOverflowModes.Overflow;

        [NonSerialized] TMP_TextInfo m_textInfo;
        [NonSerialized] string m_laidText;
        [NonSerialized] float m_laidFontSize, m_laidWidth, m_laidHeight;
        [NonSerialized] TMP_SpriteAsset m_laidSpriteAsset;
        [NonSerialized] int m_laidSpriteVersion;
        [NonSerialized] bool m_laidRichText;
        [NonSerialized] TextOverflowModes m_laidOverflowMode;

        public virtual string text
        {
            get => m_text;
            set => m_text = value ?? "";
        }

        public float fontSize
        {
            get => m_fontSize;
            set => m_fontSize = value;
        }

        public TMP_SpriteAsset spriteAsset
        {
            get => m_spriteAsset;
            set => m_spriteAsset = value;
        }

        public bool richText
        {
            get => m_isRichText;
            set => m_isRichText = value;
        }

        public TextOverflowModes overflowMode
        {
            get => m_overflowMode;
            set => m_overflowMode = value;
        }

        // 1 is the first page.
        public int pageToDisplay
        {
            get => m_pageToDisplay;
            set => m_pageToDisplay = value;
        }

        public TMP_TextInfo textInfo
        {
            get
            {
                UpdateLayout(false);
                return m_textInfo;
            }
        }

        // Height of all the lines at the RectTransform's width, pages ignored; 0 without characters.
        public float preferredHeight
        {
            get
            {
                TMP_TextInfo info = textInfo;
                float height = 0f;
                if (info.characterCount > 0)
                {
                    for (int i = 0; i < info.lineCount; i++)
                    {
                        height += info.lineInfo[i].lineHeight;
                    }
                }
                return height;
            }
        }

        // Width of the widest line when only '\n' breaks lines.
        public float preferredWidth
        {
            get
            {
                TMP_TextInfo info = Layout(this, m_text, m_fontSize, 0f, 0f, m_isRichText, m_spriteAsset);
                float width = 0f;
                for (int i = 0; i < info.lineCount; i++)
                {
                    width = Mathf.Max(width, info.lineInfo[i].width);
                }
                return width;
            }
        }

        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            UpdateLayout(true);
        }

        private void UpdateLayout(bool force)
        {
            Rect rect = rectTransform.rect;
            int iSpriteVersion = m_spriteAsset != null ? m_spriteAsset.m_iVersion : 0;
            if (!force && m_textInfo != null && ReferenceEquals(m_laidText, m_text) && m_laidFontSize == m_fontSize
                && m_laidWidth == rect.width && m_laidHeight == rect.height
                && m_laidSpriteAsset == m_spriteAsset && m_laidSpriteVersion == iSpriteVersion
                && m_laidRichText == m_isRichText && m_laidOverflowMode == m_overflowMode)
            {
                return;
            }
            float pageHeight = m_overflowMode == TextOverflowModes.Page ? rect.height : 0f;
            m_textInfo = Layout(this, m_text, m_fontSize, rect.width, pageHeight, m_isRichText, m_spriteAsset);
            m_laidText = m_text;
            m_laidFontSize = m_fontSize;
            m_laidWidth = rect.width;
            m_laidHeight = rect.height;
            m_laidSpriteAsset = m_spriteAsset;
            m_laidSpriteVersion = iSpriteVersion;
            m_laidRichText = m_isRichText;
            m_laidOverflowMode = m_overflowMode;
        }

        private static TMP_TextInfo Layout(TMP_Text owner, string text, float fontSize, float width, float pageHeight, bool bRichText, TMP_SpriteAsset spriteAsset)
        {
            float glyphWidth = GlyphWidthPerSize * fontSize;
            float lineHeight = LineHeightPerSize * fontSize;

            // Characters and sprites in text order, with their sizes.
            var characters = new List<TMP_CharacterInfo>();
            var widths = new List<float>();
            var heights = new List<float>();
            int iSpriteCount = 0;
            for (int i = 0; i < text.Length;)
            {
                char c = text[i];
                int iClose = bRichText && c == '<' ? text.IndexOf('>', i + 1) : -1;
                if (iClose > i + 1 && (char.IsLetter(text[i + 1]) || text[i + 1] == '/') && text.IndexOf('<', i + 1, iClose - i - 1) < 0)
                {
                    TMP_SpriteCharacter sprite = FindSprite(text.Substring(i + 1, iClose - i - 1), spriteAsset);
                    if (sprite != null)
                    {
                        GlyphSize(sprite, out float spriteWidth, out float spriteHeight);
                        characters.Add(new TMP_CharacterInfo
                        {
                            character = (char)sprite.unicode, index = i, stringLength = iClose - i + 1,
                            elementType = TMP_TextElementType.Sprite, isVisible = true,
                        });
                        widths.Add(spriteWidth);
                        heights.Add(spriteHeight);
                        iSpriteCount++;
                    }
                    i = iClose + 1;
                    continue;
                }
                characters.Add(new TMP_CharacterInfo
                {
                    character = c, index = i, stringLength = 1, elementType = TMP_TextElementType.Character,
                    isVisible = !char.IsWhiteSpace(c) && !char.IsControl(c) && c != '\u200B',
                });
                widths.Add(c == '\n' || c == '\r' || c == '\u200B' ? 0f : glyphWidth);
                heights.Add(lineHeight);
                i++;
            }
            int iCount = characters.Count;

            // Lines as [first, last] character ranges; the last line (maybe empty) also holds the caret entry.
            var lineFirst = new List<int>();
            var lineLast = new List<int>();
            int iLineStart = 0;
            int iLastSpace = -1;
            float x = 0f;
            for (int e = 0; e < iCount; e++)
            {
                bool bSprite = characters[e].elementType == TMP_TextElementType.Sprite;
                char c = characters[e].character;
                if (!bSprite && c == '\n')
                {
                    lineFirst.Add(iLineStart);
                    lineLast.Add(e);
                    iLineStart = e + 1;
                    iLastSpace = -1;
                    x = 0f;
                    continue;
                }
                bool bSpace = !bSprite && char.IsWhiteSpace(c);
                if (!bSpace && width > 0f && e > iLineStart && x + widths[e] > width + 0.001f)
                {
                    int iBreakAfter = iLastSpace >= iLineStart ? iLastSpace : e - 1;
                    lineFirst.Add(iLineStart);
                    lineLast.Add(iBreakAfter);
                    iLineStart = iBreakAfter + 1;
                    iLastSpace = -1;
                    x = 0f;
                    for (int k = iLineStart; k < e; k++)
                    {
                        x += widths[k];
                    }
                }
                if (bSpace)
                {
                    iLastSpace = e;
                }
                x += widths[e];
            }
            lineFirst.Add(iLineStart);
            lineLast.Add(iCount - 1);

            // Lines onto pages, characters positioned.
            var info = new TMP_TextInfo(owner);
            info.characterCount = iCount;
            info.spriteCount = iSpriteCount;
            info.lineCount = lineFirst.Count;
            info.characterInfo = new TMP_CharacterInfo[iCount + 1];
            info.lineInfo = new TMP_LineInfo[lineFirst.Count];
            int iPage = 0;
            int iLinesOnPage = 0;
            float lineTop = 0f;
            for (int l = 0; l < lineFirst.Count; l++)
            {
                int iFirst = lineFirst[l];
                int iLast = lineLast[l];
                float thisLineHeight = lineHeight;
                for (int e = iFirst; e <= iLast; e++)
                {
                    thisLineHeight = Mathf.Max(thisLineHeight, heights[e]);
                }
                if (pageHeight > 0f && iLinesOnPage > 0 && lineTop - thisLineHeight < -pageHeight - 0.001f)
                {
                    iPage++;
                    iLinesOnPage = 0;
                    lineTop = 0f;
                }
                float bottom = lineTop - thisLineHeight;
                x = 0f;
                int iFirstVisible = -1;
                int iLastVisible = -1;
                for (int e = iFirst; e <= iLast; e++)
                {
                    TMP_CharacterInfo character = characters[e];
                    Place(ref character, x, bottom, widths[e], heights[e], l, iPage);
                    info.characterInfo[e] = character;
                    x += widths[e];
                    if (character.isVisible)
                    {
                        iLastVisible = e;
                        if (iFirstVisible < 0)
                        {
                            iFirstVisible = e;
                        }
                    }
                }
                if (l == lineFirst.Count - 1)
                {
                    var caret = new TMP_CharacterInfo { character = '\0', index = text.Length, elementType = TMP_TextElementType.Character };
                    Place(ref caret, x, bottom, 0f, lineHeight, l, iPage);
                    info.characterInfo[iCount] = caret;
                }
                // An empty line (only the last can be) points at the caret entry.
                int iLineLast = iLast >= iFirst ? iLast : iFirst;
                info.lineInfo[l] = new TMP_LineInfo
                {
                    characterCount = iLast - iFirst + 1,
                    visibleCharacterCount = CountVisible(characters, iFirst, iLast),
                    firstCharacterIndex = iFirst,
                    firstVisibleCharacterIndex = iFirstVisible >= 0 ? iFirstVisible : iFirst,
                    lastCharacterIndex = iLineLast,
                    lastVisibleCharacterIndex = iLastVisible >= 0 ? iLastVisible : iLineLast,
                    lineHeight = thisLineHeight,
                    ascender = lineTop,
                    descender = bottom,
                    width = x,
                };
                lineTop = bottom;
                iLinesOnPage++;
            }
            info.pageCount = iPage + 1;

            // Words: runs of letters and digits (tags between them do not split a word).
            var words = new List<TMP_WordInfo>();
            for (int e = 0; e < iCount;)
            {
                if (!IsWordCharacter(characters[e]))
                {
                    e++;
                    continue;
                }
                int iStart = e;
                while (e < iCount && IsWordCharacter(characters[e]))
                {
                    e++;
                }
                words.Add(new TMP_WordInfo { textComponent = owner, firstCharacterIndex = iStart, lastCharacterIndex = e - 1, characterCount = e - iStart });
            }
            info.wordCount = words.Count;
            info.wordInfo = words.ToArray();
            return info;
        }

        private static void Place(ref TMP_CharacterInfo character, float x, float bottom, float glyphWidth, float glyphHeight, int iLine, int iPage)
        {
            character.lineNumber = iLine;
            character.pageNumber = iPage;
            character.bottomLeft = new Vector3(x, bottom, 0f);
            character.topLeft = new Vector3(x, bottom + glyphHeight, 0f);
            character.topRight = new Vector3(x + glyphWidth, bottom + glyphHeight, 0f);
            character.bottomRight = new Vector3(x + glyphWidth, bottom, 0f);
        }

        private static int CountVisible(List<TMP_CharacterInfo> characters, int iFirst, int iLast)
        {
            int iVisible = 0;
            for (int e = iFirst; e <= iLast; e++)
            {
                if (characters[e].isVisible)
                {
                    iVisible++;
                }
            }
            return iVisible;
        }

        private static bool IsWordCharacter(TMP_CharacterInfo character)
        {
            return character.elementType == TMP_TextElementType.Character && char.IsLetterOrDigit(character.character);
        }

        /// <summary>
        /// The sprite a tag's content (between '<' and '>') names: sprite name="X", sprite name='X' or sprite name=X.
        /// </summary>
        private static TMP_SpriteCharacter FindSprite(string tag, TMP_SpriteAsset spriteAsset)
        {
            if (spriteAsset == null || !tag.StartsWith("sprite", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            int iName = tag.IndexOf("name=", 6, StringComparison.OrdinalIgnoreCase);
            if (iName < 0)
            {
                return null;
            }
            string name = tag.Substring(iName + 5).Trim();
            if (name.Length > 0 && (name[0] == '"' || name[0] == '\''))
            {
                int iEnd = name.IndexOf(name[0], 1);
                name = iEnd > 0 ? name.Substring(1, iEnd - 1) : name.Substring(1);
            }
            else
            {
                int iEnd = name.IndexOf(' ');
                if (iEnd >= 0)
                {
                    name = name.Substring(0, iEnd);
                }
            }
            int index = spriteAsset.GetSpriteIndexFromName(name);
            return index >= 0 ? spriteAsset.spriteCharacterTable[index] : null;
        }

        private static void GlyphSize(TMP_SpriteCharacter sprite, out float spriteWidth, out float spriteHeight)
        {
            spriteWidth = 0f;
            spriteHeight = 0f;
            if (sprite.glyph != null)
            {
                spriteWidth = sprite.glyph.glyphRect.width * sprite.glyph.scale;
                spriteHeight = sprite.glyph.glyphRect.height * sprite.glyph.scale;
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
