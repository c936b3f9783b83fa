/*
 * Turns the rendered text of the open document into device files. A coroutine steps the text
 * component through its pages and reads each page from a render texture as 240-pixel-wide RGB565
 * rows, top row first. It appends all pages to one byte list, hands that list to
 * OnImageBytesGenerated and writes it as "01.dkb". It then writes three ".dkl" files for each
 * image tag in the text that has a stored part, plus an "info.txt" with the table of contents and
 * each image's vertical range, all inside the document's subfolder.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Assets.Scripts.Images;

public class AlrerixImageRenderer : MonoBehaviour
{
    public delegate void ImageBytesGenerated(List<byte> bytes, int iWidth, int iHeight);

    public TextMeshProUGUI textMeshProText;
    public RenderTexture renderTexture;
    public AlrerixProgressBar dravProgressBar;
    public AlrerixOfficeManager dravManager;
    public AlrerixTextImageImporter imageImporter;
    public GameObject pleaseWaitCanvas;

    /// <summary>
    /// Static, so every instance shares it. It is set here only after a paste or tagging render
    /// finishes.
    /// </summary>
    public static bool isRendered = false;

    public ImageBytesGenerated OnImageBytesGenerated;
    public AlrerixTextImageImporter alrerixImageImporter;
    public AlrerixImagesIntoFianlManager imageFinalManager;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void GenerateImages(FileInfoScrollItem fileInfo, bool isPasteInProgress = false,
        bool isChangingName = false, bool isTagging = false)
    {
        StartCoroutine(GenerateImagesCoroutine(fileInfo, isPasteInProgress, isChangingName, isTagging));
    }

    public IEnumerator GenerateImagesCoroutine(FileInfoScrollItem fileInfo, bool isPasteInProgress = false,
        bool isChangingName = false, bool isTagging = false)
    {
        // A plain render shows the progress bar; paste, rename and tagging renders show the wait
        // canvas instead.
        if (isPasteInProgress == false && isChangingName == false && isTagging == false)
            dravProgressBar.ShowProgressBar(true);
        else if (isPasteInProgress || isChangingName || isTagging)
        {
            pleaseWaitCanvas.SetActive(true);
        }

        int iPageCount = dravManager.textEditManager.renderTextInputField.textComponent.textInfo.pageCount;
        List<byte> imageBytes = new List<byte>();

        // The bar starts at half of one page's share: with 4 pages it shows 0.125.
        dravProgressBar.SetProgress((1f / iPageCount) * 0.5f);
        yield return new WaitForSeconds(0.5f);
        int iPageCountCounted = 0;
        for (int i = 1; i <= iPageCount; i++)
        {
            iPageCountCounted++;
            dravManager.textEditManager.renderTextInputField.textComponent.pageToDisplay = i;
            // Waiting for the end of the frame lets the changed page draw into the render texture
            // before it is read.
            yield return new WaitForEndOfFrame();

            RenderToFileAndBytes565(i, ref imageBytes, true, true);

            dravProgressBar.SetProgress(((float)i / iPageCount));
        }

        int iImagesHeight = 0;

        // Pages are stacked, so the full height is page height times page count: 4 pages of 320
        // rows give 1280.
        int iFullImageHeight = GetPageHeight() * iPageCountCounted + iImagesHeight;

        if (OnImageBytesGenerated != null)
            OnImageBytesGenerated(imageBytes, GetPageWidth(), iFullImageHeight);

        string strBinaryDirectory = fileInfo.strFullDirPath + fileInfo.strFileName + "/";
        if (!Directory.Exists(strBinaryDirectory))
            Directory.CreateDirectory(strBinaryDirectory);

        using (BinaryWriter writer = new BinaryWriter(File.Open(strBinaryDirectory + "01.dkb", FileMode.Create)))
        {
            writer.Write(imageBytes.ToArray());
            writer.Close();
        }

        imageImporter.SortImageParts();
        List<AlrerixTextImageImporter.CImagePartSaved> imagePartsSorted =
            imageImporter.GetImageParts();

        TextImagePosition[] imagesPositions =
            dravManager.ImageTextEditor.GetImagesPositions(dravManager.textEditManager.renderTextInputField,
                GetPageHeight());
        // Sorted by start position so the [Zoom] lines below run from top to bottom.
        imagesPositions = imagesPositions.OrderBy(i => i.PositionYStart).ToArray();

        for (int i = 0; i < imagesPositions.Length; i++)
        {
            AlrerixTextImageImporter.CImagePartSaved alrerixImage =
                imagePartsSorted.FirstOrDefault(img => img.GetIdString == imagesPositions[i].ImageName);
            if (alrerixImage == null || alrerixImage.rawImage_PartDataC == null)
                continue;
            // The part found by name gives both the number and the data, since the parts' slot
            // order can differ from their order down the text. A tag with no part is skipped.
            int iSavedImageIndex = alrerixImage.Id;
            // The part's Id, padded to two digits, names its files: Id 3 gives "03a.dkl",
            // "03b.dkl" and "03c.dkl", and Id 12 gives "12a.dkl".
            string strImageIndex = iSavedImageIndex.ToString().PadLeft(2, '0') + "a.dkl";
            WriteDKL(new Vector2(alrerixImage.fImagePartSizeA_Lowest.x, alrerixImage.fImagePartSizeA_Lowest.y),
                strBinaryDirectory + strImageIndex,
                alrerixImage.rawImage_PartDataA_Lowest);

            strImageIndex = iSavedImageIndex.ToString().PadLeft(2, '0') + "b.dkl";
            WriteDKL(new Vector2(alrerixImage.fImagePartSizeB.x, alrerixImage.fImagePartSizeB.y),
                strBinaryDirectory + strImageIndex,
                alrerixImage.rawImage_PartDataB);

            strImageIndex = iSavedImageIndex.ToString().PadLeft(2, '0') + "c.dkl";
            WriteDKL(new Vector2(alrerixImage.fImagePartSizeC.x, alrerixImage.fImagePartSizeC.y),
                strBinaryDirectory + strImageIndex,
                alrerixImage.rawImage_PartDataC);
        }

        string tableOfContentData = dravManager.tocManager.GenerateTocFile(dravManager.textEditManager.renderTextInputField, GetPageHeight());

        using (StreamWriter writer =
               new StreamWriter(File.Open(strBinaryDirectory + "info.txt",
                   FileMode.Create)))

        {
            // The [Content] section is written only when there is a table of contents. [Zoom]
            // always follows, with one "name;start;stop" line per image and positions cut to whole
            // numbers.
            if (string.IsNullOrEmpty(tableOfContentData) == false)
            {
                writer.WriteLine("[Content]");
                writer.Write(tableOfContentData);
            }

            writer.WriteLine("[Zoom]");
            for (int i = 0; i < imagesPositions.Length; i++)
            {
                writer.WriteLine(imagesPositions[i].ImageName
                                 + ";" + ((int)imagesPositions[i].PositionYStart)
                                 + ";" + ((int)imagesPositions[i].PositionYStop));
            }

            writer.Close();
        }

        yield return new WaitForSeconds(0.5f);
        if (isPasteInProgress || isTagging)
            isRendered = true;
        dravProgressBar.HideProgressBar();
    }


    /// <summary>
    /// Writes a 4-byte header of width then height, each as high byte then low byte, followed by
    /// the pixels cut into vertical strips. Each strip is 240 pixels wide and a new one starts
    /// every 120 pixels, so neighbouring strips overlap by half. Example: width 480 gives header
    /// bytes 1, 224 and 3 strips starting at 0, 120 and 240. Strips are stored one after another,
    /// each row by row, at 2 bytes per pixel.
    /// </summary>
    private void WriteDKL(Vector2 vImageSize, string strPath, byte[] imageData)
    {
        using (BinaryWriter writer = new BinaryWriter(File.Open(strPath, FileMode.Create)))
        {
            byte[] imgSize = new byte[4];
            imgSize[0] = (byte)((int)vImageSize.x / 256f);
            imgSize[1] = (byte)((int)vImageSize.x % 256f);
            imgSize[2] = (byte)((int)vImageSize.y / 256f);
            imgSize[3] = (byte)((int)vImageSize.y % 256f);
            writer.Write(imgSize);
            int sectorCount = 2 * ((int)vImageSize.x / 240) - 1;

            int sectorLength = 240;

            // Equals strip count times 240 pixels times 2 bytes per image row: width 480 gives 3 ×
            // 240 × 2 = 1440 bytes per row.
            int length = (int)((vImageSize.x * 2 - 240) * vImageSize.y * 2);

            byte[] dataToSave = new byte[length];
            for (int s = 0; s < sectorCount; s++)
            {
                for (int h = 0; h < vImageSize.y; h++)
                {
                    for (int v = 0; v < sectorLength; v++)
                    {
                        int sHorizontalOffset = (s * sectorLength / 2) + v;

                        // index is the source byte of pixel (strip start plus v, row h) in the
                        // row-major image; indexb is its place in the strip-major output.
                        int index = sHorizontalOffset * 2 + h * (int)vImageSize.x * 2;

                        int indexb = 2 * (s * (int)vImageSize.y * sectorLength + h * sectorLength + v);
                        dataToSave[indexb] = imageData[index];
                        dataToSave[indexb + 1] = imageData[index + 1];
                    }
                }
            }

            writer.Write(dataToSave);
            writer.Close();
        }
    }

    /// <summary>
    /// Reverses the row order and encodes the RGB565 bytes as a PNG at strPath.
    /// </summary>
    private void SavePreviewFromTex(string strPath, byte[] bytes, int iWidthTex, int iHeightTex)
    {
        Texture2D tex = new Texture2D(iWidthTex, iHeightTex, TextureFormat.RGB565, false);
        List<byte> flippedBytes = new List<byte>();
        for (int h = iHeightTex - 1; h >= 0; h--)
        {
            for (int w = 0; w < iWidthTex; w++)
            {
                int pixelIndex = w * 2 + h * iWidthTex * 2;
                flippedBytes.Add(bytes[pixelIndex]);
                flippedBytes.Add(bytes[pixelIndex + 1]);
            }
        }

        tex.LoadRawTextureData(flippedBytes.ToArray());
        tex.Apply();

        File.WriteAllBytes(strPath, tex.EncodeToPNG());
        tex = null;
    }

    /// <summary>
    /// Width is fixed at 240 pixels, while height follows the render texture.
    /// </summary>
    private int GetPageWidth()
    {
        return 240;
    }

    private int GetPageHeight()
    {
        return renderTexture.height;
    }

    private void RenderToFileAndBytes565(int iPageNr, ref List<byte> _imageBytes, bool bSaveDebugPNG = false,
        bool bFlipY = true)
    {
        int iPageWidth = GetPageWidth();
        int iPageHeight = GetPageHeight();

        Texture2D tex = new Texture2D(iPageWidth, iPageHeight, TextureFormat.RGB24, false);
        Texture2D tex565 = new Texture2D(iPageWidth, iPageHeight, TextureFormat.RGB565, false);
        Rect rectReadPicture = new Rect(0, 0, iPageWidth, iPageHeight);

        // ReadPixels copies from the active render texture, so that texture is set before the read
        // and cleared after it.
        RenderTexture.active = renderTexture;
        tex.ReadPixels(rectReadPicture, 0, 0);
        tex.Apply();

        // Copying the pixels into an RGB565 texture converts them to 2 bytes each, which
        // GetRawTextureData returns.
        tex565.SetPixels(tex.GetPixels());
        tex565.Apply();

        RenderTexture.active = null;

        byte[] bytes = tex565.GetRawTextureData();

        // Unity stores texture rows bottom first, so walking rows from the last one down puts the
        // page's top row first in the output.
        if (bFlipY)
        {
            for (int h = tex.height - 1; h >= 0; h--)
            {
                for (int w = 0; w < tex.width; w++)
                {
                    int pixelIndex = w * 2 + h * tex.width * 2;
                    _imageBytes.Add(bytes[pixelIndex]);
                    _imageBytes.Add(bytes[pixelIndex + 1]);
                }
            }
        }
        else
        {
            _imageBytes.AddRange(bytes);
        }

        // Both textures are created for each page, so they are destroyed here to free them.
        Destroy(tex);
        Destroy(tex565);
    }

    /// <summary>
    /// Scales the channels to 5, 6 and 5 bits and packs them high byte first as rrrrrggg gggbbbbb.
    /// Pure red (255, 0, 0) gives 0xF8, 0x00, and white gives 0xFF, 0xFF.
    /// </summary>
    private byte[] generateWordFromRgbPixel(byte r, byte g, byte b)
    {
        int r_proceeded = Mathf.RoundToInt((float)r * 31 / 255);
        int g_proceeded = Mathf.RoundToInt((float)g * 63 / 255);
        int b_proceeded = Mathf.RoundToInt((float)b * 31 / 255);
        byte[] word = new byte[2];
        word[0] = (byte)((r_proceeded << 3) | (g_proceeded >> 3));
        word[1] = (byte)(((g_proceeded & 7) << 5) | (b_proceeded));
        return word;
    }
}
