// Stands in for TextMesh Pro's sprite asset (TMP 2.x form): TMP_Asset, TMP_SpriteAsset, TMP_TextElement,
// TMP_SpriteCharacter, TMP_SpriteGlyph and the legacy TMP_Sprite list. Holds names and sizes; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.TextCore;

namespace TMPro
{
    /// <summary>
    /// Sprite assets keep sprite characters and glyphs in two serialized lists. UpdateLookupTables,
    /// which the first GetSpriteIndexFromName runs lazily, fills both lists from the legacy
    /// TMP_Sprite list when there are no characters. It then links characters to glyphs by index
    /// and builds a name-to-position table, in which null names are skipped and the first of
    /// duplicate names wins.
    /// </summary>
    public enum TextElementType : byte { Character = 1, Sprite = 2 }

    public abstract class TMP_Asset : ScriptableObject
    {
        public int hashCode;
    }

    public class TMP_SpriteAsset : TMP_Asset
    {
        // The texture holding every sprite of the asset.
        public Texture spriteSheet;

        // Legacy (TMP 1.x) sprite list; UpdateLookupTables turns it into characters and glyphs when those are empty.
        public List<TMP_Sprite> spriteInfoList = new List<TMP_Sprite>();

        [SerializeField] List<TMP_SpriteCharacter> m_SpriteCharacterTable = new List<TMP_SpriteCharacter>();
        [SerializeField] List<TMP_SpriteGlyph> m_SpriteGlyphTable = new List<TMP_SpriteGlyph>();

        [NonSerialized] Dictionary<string, int> m_NameLookup;
        // Raised by UpdateLookupTables so a text laid out with this asset lays out again.
        [NonSerialized] internal int m_iVersion;

        public List<TMP_SpriteCharacter> spriteCharacterTable { get => m_SpriteCharacterTable; internal set => m_SpriteCharacterTable = value; }
        public List<TMP_SpriteGlyph> spriteGlyphTable { get => m_SpriteGlyphTable; internal set => m_SpriteGlyphTable = value; }

        /// <summary>
        /// Links each character to its glyph (by glyphIndex when it has none) and indexes the characters by name.
        /// </summary>
        public void UpdateLookupTables()
        {
            if (m_SpriteCharacterTable.Count == 0 && spriteInfoList != null && spriteInfoList.Count > 0)
            {
                UpgradeSpriteInfoList();
            }

            var glyphs = new Dictionary<uint, TMP_SpriteGlyph>();
            foreach (TMP_SpriteGlyph glyph in m_SpriteGlyphTable)
            {
                // A later glyph with the same index replaces an earlier one here.
                glyphs[glyph.index] = glyph;
            }

            m_NameLookup = new Dictionary<string, int>();
            for (int i = 0; i < m_SpriteCharacterTable.Count; i++)
            {
                TMP_SpriteCharacter character = m_SpriteCharacterTable[i];
                TMP_SpriteGlyph glyph;
                if (character.glyph == null && glyphs.TryGetValue(character.glyphIndex, out glyph))
                {
                    character.glyph = glyph;
                }
                character.textAsset = this;
                if (character.name != null && !m_NameLookup.ContainsKey(character.name))
                {
                    m_NameLookup.Add(character.name, i);
                }
            }
            m_iVersion++;
        }

        /// <summary>
        /// The index in spriteCharacterTable of the sprite so named, or -1.
        /// </summary>
        public int GetSpriteIndexFromName(string name)
        {
            if (m_NameLookup == null)
            {
                // The name table is built only once, so later edits to the character list are not
                // seen until UpdateLookupTables is called again.
                UpdateLookupTables();
            }
            int index;
            return name != null && m_NameLookup.TryGetValue(name, out index) ? index : -1;
        }

        private void UpgradeSpriteInfoList()
        {
            // Clearing only the glyph table is enough, since this runs only when the character
            // table is empty; glyph i and character i both come from sprite i.
            m_SpriteGlyphTable.Clear();
            for (int i = 0; i < spriteInfoList.Count; i++)
            {
                TMP_Sprite sprite = spriteInfoList[i];
                var glyph = new TMP_SpriteGlyph((uint)i,
                    new GlyphMetrics(sprite.width, sprite.height, sprite.xOffset, sprite.yOffset, sprite.xAdvance),
                    new GlyphRect((int)sprite.x, (int)sprite.y, (int)sprite.width, (int)sprite.height), sprite.scale, 0);
                glyph.sprite = sprite.sprite;
                m_SpriteGlyphTable.Add(glyph);
                var character = new TMP_SpriteCharacter((uint)sprite.unicode, glyph);
                character.name = sprite.name;
                character.scale = sprite.scale;
                m_SpriteCharacterTable.Add(character);
            }
        }
    }

    [Serializable]
    public class TMP_TextElement
    {
        [SerializeField] protected TextElementType m_ElementType;
        [SerializeField] uint m_Unicode;
        [NonSerialized] TMP_Asset m_TextAsset;
        [NonSerialized] Glyph m_Glyph;
        [SerializeField] uint m_GlyphIndex;
        [SerializeField] float m_Scale = 1f;

        public TextElementType elementType => m_ElementType;
        public uint unicode { get => m_Unicode; set => m_Unicode = value; }
        public TMP_Asset textAsset { get => m_TextAsset; set => m_TextAsset = value; }
        public Glyph glyph { get => m_Glyph; set => m_Glyph = value; }
        public uint glyphIndex { get => m_GlyphIndex; set => m_GlyphIndex = value; }
        public float scale { get => m_Scale; set => m_Scale = value; }
    }

    [Serializable]
    public class TMP_SpriteCharacter : TMP_TextElement
    {
        [SerializeField] string m_Name;

        public string name { get => m_Name; set => m_Name = value; }

        public TMP_SpriteCharacter()
        {
            m_ElementType = TextElementType.Sprite;
        }

        public TMP_SpriteCharacter(uint unicode, TMP_SpriteGlyph glyph) : this()
        {
            this.unicode = unicode;
            this.glyph = glyph;
            glyphIndex = glyph.index;
        }

        public TMP_SpriteCharacter(uint unicode, TMP_SpriteAsset spriteAsset, TMP_SpriteGlyph glyph) : this(unicode, glyph)
        {
            textAsset = spriteAsset;
        }
    }

    [Serializable]
    public class TMP_SpriteGlyph : Glyph
    {
        public Sprite sprite;

        public TMP_SpriteGlyph() { }

        public TMP_SpriteGlyph(uint index, GlyphMetrics metrics, GlyphRect glyphRect, float scale, int atlasIndex)
            : base(index, metrics, glyphRect, scale, atlasIndex) { }

        public TMP_SpriteGlyph(uint index, GlyphMetrics metrics, GlyphRect glyphRect, float scale, int atlasIndex, Sprite sprite)
            : base(index, metrics, glyphRect, scale, atlasIndex)
        {
            this.sprite = sprite;
        }
    }

    [Serializable]
    public class TMP_TextElement_Legacy
    {
        public int id;
        public float x;
        public float y;
        public float width;
        public float height;
        public float xOffset;
        public float yOffset;
        public float xAdvance;
        public float scale = 1f;
    }

    [Serializable]
    public class TMP_Sprite : TMP_TextElement_Legacy
    {
        public string name;
        public int hashCode;
        public int unicode;
        public Vector2 pivot;
        public Sprite sprite;
    }
}
