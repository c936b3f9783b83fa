using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.TextCore;

namespace Assets.Scripts.Images
{
    /// <summary>
    /// Keeps the document's images as TextMesh Pro sprites named by the part's id string ("02"),
    /// referenced in the text as &lt;sprite name="02"&gt;. Two sprite assets are built from the
    /// parts' raw RGB565 data: one from the 240-wide data for the watch view and the render field,
    /// one from the widest variant that fits the editor view. One bar item is kept per image found
    /// in the main text.
    /// </summary>
    public class ImageTextEditor : MonoBehaviour
    {
        private const string SpriteTagPattern = "<sprite name=\"?([^\">]+)\"?>";
        // EditorMenu.EditView makes the editor view 800 wide; a wider variant would stick out of it.
        private const int EditorViewWidth = 800;

        public AlrerixTextEditingManager TextEditingManager;
        public AlrerixTextImageImporter ImageImporter;
        public AlrerixImagesIntoFianlManager ImagesIntoFinalManager;
        public GameObject ImageBarItemPrefab;
        public Transform ImageBarParent;

        public event Action<string> OnImageDeleted;

        private TMP_SpriteAsset _spriteAsset240;
        private TMP_SpriteAsset _spriteAssetEditor;
        private bool _isMainFieldInWatchView;
        private string _imageBarText;
        private readonly Dictionary<string, ImageBarItemController> _imageBarItems = new Dictionary<string, ImageBarItemController>();
        private readonly ImageOperations _imageOperations = new ImageOperations();

        private TMP_InputField MainInputField
        {
            get { return TextEditingManager.mainTextInputField; }
        }

        public static string GetSpriteTag(string imageName)
        {
            return "<sprite name=\"" + imageName + "\">";
        }

        /// <summary>
        /// Builds both sprite assets from the parts and gives them to the main field (at its
        /// current view's size) and the render field (240 wide).
        /// </summary>
        public void LoadAllImageToSpriteAsset(string text, List<AlrerixTextImageImporter.CImagePartSaved> parts)
        {
            _spriteAsset240 = CreateSpriteAsset(parts, true);
            _spriteAssetEditor = CreateSpriteAsset(parts, false);
            ReplaceSpriteImagesForCurrentSize(MainInputField, _isMainFieldInWatchView);
            ReplaceSpriteImagesForCurrentSize(TextEditingManager.renderTextInputField, true);
            RefreshImageBar(text);
            Debug.Log("Images loaded to sprite assets: " + parts.Count);
        }

        /// <summary>
        /// The watch view and the render field show the 240-wide sprites, the editor view the
        /// wider ones.
        /// </summary>
        public void ReplaceSpriteImagesForCurrentSize(TMP_InputField field, bool watchView)
        {
            if (field == MainInputField)
            {
                _isMainFieldInWatchView = watchView;
            }
            field.textComponent.spriteAsset = watchView ? _spriteAsset240 : _spriteAssetEditor;
        }

        /// <summary>
        /// One position per sprite tag in the field's text, in text order. Top and bottom are
        /// measured down from the document's top: the character's page number times pageHeight
        /// plus its distance below its page's top. Tags without a laid-out character are skipped.
        /// </summary>
        public TextImagePosition[] GetImagesPositions(TMP_InputField field, int pageHeight)
        {
            var textInfo = field.textComponent.textInfo;
            var positions = new List<TextImagePosition>();
            foreach (ImageSpriteSearchResult spriteTag in FindSpriteTags(field.text))
            {
                for (int i = 0; i < textInfo.characterCount; i++)
                {
                    TMP_CharacterInfo characterInfo = textInfo.characterInfo[i];
                    // A sprite's character points at the tag's '<' in the raw text.
                    if (characterInfo.index == spriteTag.StartIndex)
                    {
                        float pageTop = characterInfo.pageNumber * pageHeight;
                        positions.Add(new TextImagePosition(spriteTag.SpriteName,
                            pageTop - characterInfo.topLeft.y,
                            pageTop - characterInfo.bottomLeft.y));
                        break;
                    }
                }
            }
            return positions.ToArray();
        }

        /// <summary>
        /// Inserts the text at the main field's caret and puts the caret after it.
        /// </summary>
        public void InsertTextFromPdfImage(string text)
        {
            int iCaret = InsertAtCaret(text);
            MainInputField.stringPosition = iCaret + text.Length;
            Debug.Log("Text inserted at " + iCaret + ", length " + text.Length);
        }

        /// <summary>
        /// Puts the part's sprite tag in at the main field's caret (moved there when it is in the
        /// text already) and rebuilds the sprite assets so the new sprite shows. The caret stays
        /// before the tag, so parts inserted one after another at the same caret come out in the
        /// reverse order of insertion (the PDF worker adds pages last to first).
        /// </summary>
        public void InsertImage(AlrerixTextImageImporter.CImagePartSaved imagePart)
        {
            RemoveSpriteTags(imagePart.GetIdString);
            int iCaret = InsertAtCaret(GetSpriteTag(imagePart.GetIdString));
            MainInputField.stringPosition = iCaret;
            LoadAllImageToSpriteAsset(MainInputField.text, ImageImporter.GetImageParts());
            Debug.Log("Image " + imagePart.GetIdString + " put into the text at " + iCaret);
        }

        /// <summary>
        /// The names of the images in the main text, in text order, each once.
        /// </summary>
        public List<string> GetImageNamesInText()
        {
            return FindSpriteTags(MainInputField.text).Select(s => s.SpriteName).Distinct().ToList();
        }

        /// <summary>
        /// Removes the image's tags from the main text and raises OnImageDeleted. The bar item is
        /// destroyed here unless its own controller destroys it (destroyBarItem false).
        /// </summary>
        public void DeleteImage(string imageName, bool destroyBarItem = true)
        {
            RemoveSpriteTags(imageName);
            ImageBarItemController barItem;
            if (_imageBarItems.TryGetValue(imageName, out barItem))
            {
                _imageBarItems.Remove(imageName);
                if (destroyBarItem)
                {
                    Destroy(barItem.gameObject);
                }
            }
            Debug.Log("Image deleted: " + imageName);
            if (OnImageDeleted != null)
            {
                OnImageDeleted(imageName);
            }
        }

        /// <summary>
        /// Starts positioning the image again; approving puts it at the caret.
        /// </summary>
        public void TurnOnMoveMode(string imageName)
        {
            var imagePart = ImageImporter.GetImageParts().FirstOrDefault(p => p.GetIdString == imageName);
            if (imagePart == null)
            {
                Debug.LogError("No image part named " + imageName);
                return;
            }
            ImagesIntoFinalManager.StartPositioningImagePart(imagePart);
        }

        private void Update()
        {
            // The bar follows the main text: typing can remove or bring back a tag too.
            if (MainInputField.text != _imageBarText)
            {
                RefreshImageBar(MainInputField.text);
            }
        }

        private List<ImageSpriteSearchResult> FindSpriteTags(string text)
        {
            var spriteTags = new List<ImageSpriteSearchResult>();
            foreach (Match match in Regex.Matches(text, SpriteTagPattern))
            {
                // EndIndex is the tag's closing '>'.
                spriteTags.Add(new ImageSpriteSearchResult(match.Index, match.Index + match.Length - 1, match.Groups[1].Value));
            }
            return spriteTags;
        }

        /// <summary>
        /// Inserts at the main field's caret (its raw string position, cut to the text) and returns
        /// that position.
        /// </summary>
        private int InsertAtCaret(string text)
        {
            string strMainText = MainInputField.text;
            int iCaret = Mathf.Clamp(MainInputField.stringPosition, 0, strMainText.Length);
            MainInputField.text = strMainText.Insert(iCaret, text);
            return iCaret;
        }

        /// <summary>
        /// Removes every tag of the image from the main text; a caret after a removed tag moves
        /// back with the text.
        /// </summary>
        private void RemoveSpriteTags(string imageName)
        {
            string strMainText = MainInputField.text;
            int iCaret = Mathf.Clamp(MainInputField.stringPosition, 0, strMainText.Length);
            List<ImageSpriteSearchResult> spriteTags = FindSpriteTags(strMainText).Where(s => s.SpriteName == imageName).ToList();
            if (spriteTags.Count == 0)
            {
                return;
            }
            // From the last tag back, so the earlier tags' indexes stay right.
            for (int i = spriteTags.Count - 1; i >= 0; i--)
            {
                int iLength = spriteTags[i].EndIndex - spriteTags[i].StartIndex + 1;
                strMainText = strMainText.Remove(spriteTags[i].StartIndex, iLength);
                if (spriteTags[i].StartIndex < iCaret)
                {
                    iCaret -= Mathf.Min(iLength, iCaret - spriteTags[i].StartIndex);
                }
            }
            MainInputField.text = strMainText;
            MainInputField.stringPosition = iCaret;
        }

        /// <summary>
        /// One bar item per image named in the text: new names get one from the prefab, names gone
        /// from the text lose theirs.
        /// </summary>
        private void RefreshImageBar(string text)
        {
            _imageBarText = text;
            List<string> imageNames = FindSpriteTags(text).Select(s => s.SpriteName).Distinct().ToList();
            foreach (string imageName in _imageBarItems.Keys.Where(n => !imageNames.Contains(n)).ToList())
            {
                Destroy(_imageBarItems[imageName].gameObject);
                _imageBarItems.Remove(imageName);
            }
            foreach (string imageName in imageNames.Where(n => !_imageBarItems.ContainsKey(n)))
            {
                GameObject barItemObject = Instantiate(ImageBarItemPrefab, ImageBarParent);
                barItemObject.name = "ImageBarItem" + imageName;
                var barItem = barItemObject.GetComponent<ImageBarItemController>();
                barItem.ImageName = imageName;
                barItem.ImageTextEditor = this;
                _imageBarItems.Add(imageName, barItem);
            }
        }

        /// <summary>
        /// One sprite per part, the parts' images stacked from the bottom of one sprite sheet.
        /// Parts are stored top row first, and textures hold the bottom row first, so each part's
        /// rows are flipped before they are copied in.
        /// </summary>
        private TMP_SpriteAsset CreateSpriteAsset(List<AlrerixTextImageImporter.CImagePartSaved> parts, bool watchSize)
        {
            var spriteNames = new List<string>();
            var spriteWidths = new List<int>();
            var spriteHeights = new List<int>();
            var spriteData = new List<byte[]>();
            foreach (AlrerixTextImageImporter.CImagePartSaved part in parts)
            {
                byte[] rawData;
                Vector2 size;
                GetPartDataForSize(part, watchSize, out rawData, out size);
                int iWidth = (int)size.x;
                int iHeight = (int)size.y;
                if (rawData == null || iWidth <= 0 || iHeight <= 0 || rawData.Length < iWidth * iHeight * 2)
                {
                    Debug.LogError("Image part " + part.GetIdString + " has no image data for size " + size);
                    continue;
                }
                spriteNames.Add(part.GetIdString);
                spriteWidths.Add(iWidth);
                spriteHeights.Add(iHeight);
                spriteData.Add(_imageOperations.FlipPixelsInRawTexture(rawData, iWidth, iHeight));
            }

            int iSheetWidth = Mathf.Max(1, spriteWidths.Count > 0 ? spriteWidths.Max() : 1);
            int iSheetHeight = Mathf.Max(1, spriteHeights.Sum());
            var sheetData = new byte[iSheetWidth * iSheetHeight * 2];
            var spriteAsset = ScriptableObject.CreateInstance<TMP_SpriteAsset>();
            spriteAsset.name = watchSize ? "DocumentImages240" : "DocumentImagesEditor";
            int iSheetY = 0;
            for (int i = 0; i < spriteNames.Count; i++)
            {
                int iWidth = spriteWidths[i];
                int iHeight = spriteHeights[i];
                for (int row = 0; row < iHeight; row++)
                {
                    Buffer.BlockCopy(spriteData[i], row * iWidth * 2, sheetData, ((iSheetY + row) * iSheetWidth) * 2, iWidth * 2);
                }
                // The glyph stands on the baseline and is as large as the image.
                var glyph = new TMP_SpriteGlyph((uint)i, new GlyphMetrics(iWidth, iHeight, 0f, iHeight, iWidth),
                    new GlyphRect(0, iSheetY, iWidth, iHeight), 1f, 0);
                spriteAsset.spriteGlyphTable.Add(glyph);
                var character = new TMP_SpriteCharacter(0xFFFE, glyph);
                character.name = spriteNames[i];
                spriteAsset.spriteCharacterTable.Add(character);
                iSheetY += iHeight;
            }

            var sheet = new Texture2D(iSheetWidth, iSheetHeight, TextureFormat.RGB565, false);
            sheet.LoadRawTextureData(sheetData);
            sheet.Apply();
            spriteAsset.spriteSheet = sheet;
            spriteAsset.UpdateLookupTables();
            return spriteAsset;
        }

        /// <summary>
        /// The 240-wide data for the watch size; otherwise the widest of C, B and A that fits the
        /// editor view, or the 240-wide data when the part has no wider variant (parts exactly 240
        /// wide are stored only at 240).
        /// </summary>
        private static void GetPartDataForSize(AlrerixTextImageImporter.CImagePartSaved part, bool watchSize, out byte[] rawData, out Vector2 size)
        {
            if (!watchSize)
            {
                if (part.rawImage_PartDataC != null && part.fImagePartSizeC.x <= EditorViewWidth)
                {
                    rawData = part.rawImage_PartDataC;
                    size = part.fImagePartSizeC;
                    return;
                }
                if (part.rawImage_PartDataB != null && part.fImagePartSizeB.x <= EditorViewWidth)
                {
                    rawData = part.rawImage_PartDataB;
                    size = part.fImagePartSizeB;
                    return;
                }
                if (part.rawImage_PartDataA_Lowest != null && part.fImagePartSizeA_Lowest.x <= EditorViewWidth)
                {
                    rawData = part.rawImage_PartDataA_Lowest;
                    size = part.fImagePartSizeA_Lowest;
                    return;
                }
            }
            rawData = part.rawImage_PartData240_Width;
            size = part.fImagePartSize240;
        }
    }
}
