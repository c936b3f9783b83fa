/*
 * Imports images into a document being edited, from image files, a clipboard image file or PDF
 * pages, and stores the resulting image parts in files next to the document. A user import loads a
 * texture and first runs it through the cropper. It then switches the zoom slider into a scaling
 * step, where the whole scaled image becomes the part. Accepting runs a coroutine that resamples
 * the texture, cuts the selected rectangle, builds RGB565 copies at snapped widths and hands the
 * part to the positioning manager. PDF imports either feed one page into the same flow or push
 * many pages through it automatically. The lazily created current part, the sorted part list and
 * the scaling-step flag are shared by all these steps; EndProcessOfImageSelecting and
 * CancelImageSelecting reset them and re-enable the save and quit buttons.
 */
using Assets.Converters;
using Assets.Scripts.Images;
using SFB;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public partial class AlrerixTextImageImporter : MonoBehaviour
{
    /// <summary>
    /// Smallest id given to a new part when no parts exist; later ids grow from the current
    /// maximum, so a first part's file name starts with "02".
    /// </summary>
    protected internal const int MinimumImageNumberForImageFile = 2;
    /// <summary>
    /// Target width of the smallest stored copy, the step that SnapTo240Val rounds to, and the
    /// fixed selection width used by the 240 import.
    /// </summary>
    private const int SnapValue = 240;

    public RawImage loadedImageFromPC;
    public RawImage choosedPartImagePreview;
    public GameObject PdfAddImageWindowEdit;
    public GameObject PdfChooseImportWindow;
    public GameObject PdfChooseOnePageWindow;
    public RectTransform loadedImageContent;
    public Slider loadedImageZoomSlider;
    public RectTransform imageSelectionRangePreviewRect;
    public RectTransform imageSelectionRangePreviewRectParent;
    public GameObject imagePartSelectingParent;
    public AlrerixImagesIntoFianlManager imagesIntoFinalManager;
    public ImageTextEditor ImageTextEditor;
    /// <summary>
    /// When non-zero, the selection rectangle's width is set to exactly this value instead of
    /// following the mouse; zero lets the drag decide.
    /// </summary>
    public float fMinSelectionWidth;
    /// <summary>
    /// Same rule as the width field: a non-zero value replaces the dragged height outright.
    /// </summary>
    public float fMinSelectionHeight;
    public GameObject textInfoImageClipboard;
    public GameObject textInfoImage240;
    public GameObject textInfoImageNormal;
    public Button saveDocumentBtn;
    public Image saveDocumentBtnImg;
    public Button saveToWatchBtn;
    public Image saveToWatchBtnImg;
    public Button quitBtn;
    public Image quitBtnImg;
    public GameObject topTolbarCrop;
    public GameObject topTolbarScale;
    public GameObject infoPopupCrop;
    public GameObject infoPopupScale;
    public GameObject infoIcon;
    public ImageCropper imageCropper;
    public GameObject blackBackground;
    public GameObject scrollView;
    /// <summary>
    /// Upper bound on the parts in the document, which ConvertPdfImageWorker checks before each
    /// page.
    /// </summary>
    public int ImagesLimit = 20;

    /// <summary>
    /// True between the first and the second right-button release, while the selection rectangle
    /// follows the mouse.
    /// </summary>
    private bool bIsImagePartSelecting;
    /// <summary>
    /// The running ResizeTextureCoroutine, or null; that coroutine clears it on completion, and
    /// ImagePartAcceptedRunAll polls it to wait.
    /// </summary>
    private Coroutine resizeTexCoroutine;
    private float fTimeFromLastCheck;
    private Vector2 imageSelectStartPos;
    private Vector2 imageSelectEndPos;
    /// <summary>
    /// Copy of the original texture resampled to fImageSized; null until a resize runs, and reset
    /// to null after each accepted part so the next part resamples afresh.
    /// </summary>
    private Texture2D scaledTexture;
    private bool cancelConversion;
    private bool bIsClipboardImageOpened;
    private bool _isPdfImportNegative;
    private bool _isTextImport;
    private CImagePartSaved _currentEditingImagePart;
    /// <summary>
    /// True after cropping, while the slider drives ZoomSliderChangeScalingMode instead of
    /// loadedImageZoomSliderValueChanged.
    /// </summary>
    private bool inScalingStep;
    private Vector2 vOrginalContentSize = new Vector2(100f, 100f);
    /// <summary>
    /// Passed by ref to TextureScale.Point and polled until true; it starts true, so the first
    /// resize does not wait.
    /// </summary>
    private bool bResizingTextureFinished = true;
    /// <summary>
    /// Last screen positions of the selection corners, replayed on every zoom change so the
    /// rectangle is recomputed in the new content size.
    /// </summary>
    private Vector2 vSelectRangeMouseStart = Vector2.zero;
    private Vector2 vSelectRangeMouseEnd = Vector2.zero;
    /// <summary>
    /// Extension of each part's binary file; saving writes files with it and loading searches by
    /// it.
    /// </summary>
    private string strImgBinExt = ".dravDoc_Img";
    private string strClipboardImageName = "\\clipboardImage.png";
    /// <summary>
    /// All accepted parts, kept ordered by insertImageIntoMainAtYPos through SortImageParts; the
    /// part under edit joins the list only when it is accepted.
    /// </summary>
    private List<CImagePartSaved> imagePartsSorted = new List<CImagePartSaved>();
    /// <summary>
    /// Makes the first PrepareImage of an import open the cropper; the PrepareImage call for the
    /// cropped result then skips it.
    /// </summary>
    private bool isFirstPrepare = true;

    private void Awake()
    {
        // Fails at startup rather than later, when StartChoosingPages passes this window to
        // ImportPdf.
        if (PdfAddImageWindowEdit == null)
        {
            throw new ApplicationException("PdfAddImageWindowEdit not added in editor! Add EditingWindow -> PdfChooseWindow");
        }
    }

    private void Start()
    {
        // Records the content size set in the scene before any image resizes it.
        vOrginalContentSize = loadedImageContent.sizeDelta;
        // The value is set before the listener is added, so no zoom handler runs here.
        loadedImageZoomSlider.value = 0.5f;
        loadedImageZoomSlider.onValueChanged.AddListener(loadedImageZoomSliderValueChanged);
        imageSelectionRangePreviewRect.sizeDelta = Vector2.zero;
        imagePartSelectingParent.active = false;
    }

    private void Update()
    {
        HideInfoPopupIfClickedOutside(infoPopupCrop);
        HideInfoPopupIfClickedOutside(infoPopupScale);
        // Selection input is polled only while the selection panel is shown.
        if (imagePartSelectingParent.active)
        {
            UpdateImagePartSelecting();
        }
        fTimeFromLastCheck += Time.deltaTime;
    }

    public void DeleteImagePartById(string id)
    {
        // Matches against the padded id string, so the part with id 2 must be passed as "02".
        var imagePart = imagePartsSorted.FirstOrDefault(image => image.GetIdString == id);
        if (imagePart != null)
        {
            DeleteImagePart(imagePart);
        }
    }

    /// <summary>
    /// Destroys the part's editing UI object and drops the part from the list; any file already
    /// saved for it is left alone here.
    /// </summary>
    internal void DeleteImagePart(CImagePartSaved imagePart)
    {
        imagePart.DeleteImagePartComponents();
        imagePartsSorted.Remove(imagePart);
    }

    /// <summary>
    /// Returns the live list, not a copy, so a caller that changes it changes this importer's
    /// state.
    /// </summary>
    public List<CImagePartSaved> GetImageParts()
    {
        return imagePartsSorted;
    }

    public void SortImageParts()
    {
        // Sorts by ascending insertion position; List.Sort is not stable, so parts with equal
        // positions may swap places.
        imagePartsSorted.Sort((p1, p2) => p1.insertImageIntoMainAtYPos.CompareTo(p2.insertImageIntoMainAtYPos));
    }

    private void CheckClipboardPtrsScreen()
    {
    }

    /// <summary>
    /// Writes one file per part, named directory path + padded id + extension. The path is
    /// concatenated directly, so it needs a trailing separator. FileMode.Create overwrites an
    /// existing file for the same id.
    /// </summary>
    public void DocumentSaveClicked_SaveImagesDravDoc(string strDirPath)
    {
        for (int i = 0; i < imagePartsSorted.Count; i++)
        {
            using (var writer = new BinaryWriter(File.Open(strDirPath + imagePartsSorted[i].GetIdString + strImgBinExt, FileMode.Create)))
            {
                imagePartsSorted[i].SaveToBin(writer);
                writer.Flush();
                writer.Close();
            }
        }
    }

    /// <summary>
    /// Destroys every part's UI, empties the list and drops the current part, so the next read of
    /// CurrentEditingImagePart starts again at id 2.
    /// </summary>
    public void DocumentEditingExitClicked()
    {
        for (int i = 0; i < imagePartsSorted.Count; i++)
        {
            imagePartsSorted[i].DeleteImagePartComponents();
        }
        imagePartsSorted.Clear();
        ClearCurrentEditingPart();
    }

    /// <summary>
    /// Rebuilds parts from every file in the folder that has the part extension, keeping each
    /// file's id so a later save writes back to the same names.
    /// </summary>
    public void DocumentOpened_LoadImagesDravDoc(string strDirPath)
    {
        var directory = new DirectoryInfo(strDirPath);
        FileInfo[] files = directory.GetFiles("*" + strImgBinExt);
        for (int i = 0; i < files.Length; i++)
        {
            using (var reader = new BinaryReader(File.Open(files[i].FullName, FileMode.Open)))
            {
                // Files are named by id, so a file whose name is not an integer is skipped and the
                // loading goes on with the next one.
                int? id = GetIdFromFileName(files[i].FullName);
                if (!id.HasValue)
                {
                    continue;
                }
                var imagePart = new CImagePartSaved(id.Value);
                // The part's GUI buttons are created before its saved fields are read into it.
                imagesIntoFinalManager.CheckCreateImageGUIButtons(imagePart);
                imagePart.LoadFromBin(reader);
                imagePartsSorted.Add(imagePart);
                reader.Close();
            }
        }
        // The preview is refreshed once, after all files are read.
        imagesIntoFinalManager.imagePreviewManager.RefreshPreview();
    }

    private int? GetIdFromFileName(string fileName)
    {
        // For a file named "07" plus the extension, the name without the extension is "07", which
        // parses to 7; any non-numeric name gives null.
        string nameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
        int id;
        if (int.TryParse(nameWithoutExtension, out id))
        {
            return id;
        }
        return null;
    }

    public CImagePartSaved CurrentEditingImagePart
    {
        get
        {
            // Created on first read and reused until ClearCurrentEditingPart, so every step of one
            // import edits the same object. The new id is one above the highest listed id: parts
            // 2, 3 and 5 give 6, and an empty list gives 2. The current part is not in the list,
            // so reads before acceptance keep returning the same part and id.
            if (_currentEditingImagePart == null)
            {
                int newId = MinimumImageNumberForImageFile;
                if (imagePartsSorted.Count > 0)
                {
                    newId = imagePartsSorted.Max(x => x.Id) + 1;
                }
                _currentEditingImagePart = new CImagePartSaved(newId);
            }
            return _currentEditingImagePart;
        }
    }

    public void ClearCurrentEditingPart()
    {
        _currentEditingImagePart = null;
    }

    public void ImageSelectedRangeAccepted()
    {
        // Manual acceptance, so the part is handed over without auto-positioning.
        StartCoroutine(ImagePartAcceptedRunAll(false));
    }

    /// <summary>
    /// Turns the current part's selection into stored texture data and adds the part to the
    /// document. It waits for any running resize and resamples the original to fImageSized if
    /// needed. It then cuts the selected rectangle, builds RGB565 copies, gives the part the lowest
    /// free position and hands it to the positioning manager. Callers that need completion yield on
    /// it, as ConvertPdfImageWorker does.
    /// </summary>
    private IEnumerator ImagePartAcceptedRunAll(bool autoPositionInDocument)
    {
        bIsClipboardImageOpened = false;
        bool bNeedToResizeTexture = false;
        // A resize started elsewhere must finish before scaledTexture is read or replaced.
        while (resizeTexCoroutine != null)
        {
            yield return new WaitForEndOfFrame();
        }
        if (scaledTexture != null)
        {
            // The resampled texture is reused only if it already has the displayed size; any zoom
            // change since it was made forces a new resize.
            if (scaledTexture.width != (int)CurrentEditingImagePart.fImageSized.x || scaledTexture.height != (int)CurrentEditingImagePart.fImageSized.y)
            {
                bNeedToResizeTexture = true;
            }
        }
        else
        {
            bNeedToResizeTexture = true;
        }
        if (bNeedToResizeTexture)
        {
            // Zero delay; the loop below waits until the coroutine clears resizeTexCoroutine.
            resizeTexCoroutine = StartCoroutine(ResizeTextureCoroutine(0f));
            while (resizeTexCoroutine != null)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        // Clamps the selection into the image: an 800x600 image with start (700,500) and size
        // (240,200) keeps the start (700,500) and gets size (100,100).
        int iStartPosX = (int)Mathf.Clamp(CurrentEditingImagePart.fImagePartStartPos.x, 0f, CurrentEditingImagePart.fImageSized.x);
        int iStartPosY = (int)Mathf.Clamp(CurrentEditingImagePart.fImagePartStartPos.y, 0f, CurrentEditingImagePart.fImageSized.y);
        int iWidthImagePart = (int)Mathf.Clamp(CurrentEditingImagePart.fImagePartSize240.x, 0f, CurrentEditingImagePart.fImageSized.x - iStartPosX);
        int iHeightImagePart = (int)Mathf.Clamp(CurrentEditingImagePart.fImagePartSize240.y, 0f, CurrentEditingImagePart.fImageSized.y - iStartPosY);
        // Selection Y is measured down from the top, while GetPixels rows start at the bottom; the
        // same example gives 600 - 500 - 100 = 0.
        iStartPosY = (int)CurrentEditingImagePart.fImageSized.y - iStartPosY - iHeightImagePart;
        Debug.LogError("Getting image part: pos: " + new Vector2(iStartPosX, iStartPosY) + " size: " + new Vector2(iWidthImagePart, iHeightImagePart));

        // The whole resampled texture as one array, row after row from the bottom, indexed x + y *
        // width.
        Color[] scaledTexColors = scaledTexture.GetPixels();
        Color[] texPartColors = new Color[iWidthImagePart * iHeightImagePart];
        int sourceWidth = (int)CurrentEditingImagePart.fImageSized.x;
        {
            int sourceY = iStartPosY;
            for (int y = 0; y < iHeightImagePart; y++)
            {
                int sourceX = iStartPosX;
                for (int x = 0; x < iWidthImagePart; x++)
                {
                    texPartColors[x + y * iWidthImagePart] = scaledTexColors[sourceX + sourceY * sourceWidth];
                    sourceX++;
                }
                sourceY++;
            }
        }
        {
            int sourceY = iStartPosY;
            // Fills destination rows from the last to the first while source rows rise, so source
            // row iStartPosY lands in the last destination row and the part is stored flipped
            // vertically.
            for (int y = iHeightImagePart - 1; y >= 0; y--)
            {
                int sourceX = iStartPosX;
                for (int x = 0; x < iWidthImagePart; x++)
                {
                    texPartColors[x + y * iWidthImagePart] = scaledTexColors[sourceX + sourceY * sourceWidth];
                    sourceX++;
                }
                sourceY++;
            }
        }

        Texture2D texturePart240 = null;
        Texture2D texturePartA_Lowest = null;
        Texture2D texturePartB = null;
        Texture2D texturePartC = null;
        // Any width other than exactly 240 gets four scaled copies; a selection exactly 240 wide
        // is stored once, as cut, and the other three byte arrays keep their values.
        if (iWidthImagePart != SnapValue)
        {
            int iWidth_Size_a_LowestSize = 0;
            int iWidth_Size_b_MidSize = 0;
            int iWidth_Size_c_HighSize = 0;
            // The high width is the part width snapped to a multiple of 240, at least 720; mid is
            // half of it snapped, at least 480; low is half of mid snapped, at least 240. Width
            // 1000 gives 960, 480 and 240; width 300 snaps to 480, is raised to 720, then 360
            // snaps to 480, then 240.
            iWidth_Size_c_HighSize = SnapTo240Val(iWidthImagePart, false);
            if (iWidth_Size_c_HighSize < 720)
            {
                iWidth_Size_c_HighSize = 720;
            }
            iWidth_Size_b_MidSize = SnapTo240Val((int)(iWidth_Size_c_HighSize * 0.5f), false);
            if (iWidth_Size_b_MidSize < 480)
            {
                iWidth_Size_b_MidSize = 480;
            }
            iWidth_Size_a_LowestSize = SnapTo240Val((int)(iWidth_Size_b_MidSize * 0.5f), false);
            if (iWidth_Size_a_LowestSize < SnapValue)
            {
                iWidth_Size_a_LowestSize = SnapValue;
            }
            Debug.LogError("Calculated sizes: orginal: " + iWidthImagePart + " aLow: " + iWidth_Size_a_LowestSize + " b: " + iWidth_Size_b_MidSize + " cSize: " + iWidth_Size_c_HighSize);

            // Each copy starts at the cut size and is scaled afterwards; RGB565 has no alpha
            // channel, so transparent pixels lose their transparency.
            texturePart240 = new Texture2D(iWidthImagePart, iHeightImagePart, TextureFormat.RGB565, false);
            texturePart240.SetPixels(texPartColors);
            texturePart240.Apply();
            texturePartA_Lowest = new Texture2D(iWidthImagePart, iHeightImagePart, TextureFormat.RGB565, false);
            texturePartA_Lowest.SetPixels(texPartColors);
            texturePartA_Lowest.Apply();
            texturePartB = new Texture2D(iWidthImagePart, iHeightImagePart, TextureFormat.RGB565, false);
            texturePartB.SetPixels(texPartColors);
            texturePartB.Apply();
            texturePartC = new Texture2D(iWidthImagePart, iHeightImagePart, TextureFormat.RGB565, false);
            texturePartC.SetPixels(texPartColors);
            texturePartC.Apply();

            bool bEnded = false;
            // Each scaling call gets its target width and the matching size field by ref; the
            // coroutine polls the shared flag every frame and starts the next scale only once the
            // previous one reports done.
            ScaleTexToWidth(ref texturePart240, SnapValue, ref bEnded, ref CurrentEditingImagePart.fImagePartSize240);
            while (!bEnded)
            {
                yield return new WaitForEndOfFrame();
            }
            Debug.LogError("Created 240 tex");

            bEnded = false;
            ScaleTexToWidth(ref texturePartA_Lowest, iWidth_Size_a_LowestSize, ref bEnded, ref CurrentEditingImagePart.fImagePartSizeA_Lowest);
            while (!bEnded)
            {
                yield return new WaitForEndOfFrame();
            }
            Debug.LogError("Calculated A size final: " + CurrentEditingImagePart.fImagePartSizeA_Lowest);
            Debug.LogError("Created A lowest tex");

            bEnded = false;
            ScaleTexToWidth(ref texturePartB, iWidth_Size_b_MidSize, ref bEnded, ref CurrentEditingImagePart.fImagePartSizeB);
            while (!bEnded)
            {
                yield return new WaitForEndOfFrame();
            }
            Debug.LogError("Created B tex");

            bEnded = false;
            ScaleTexToWidth(ref texturePartC, iWidth_Size_c_HighSize, ref bEnded, ref CurrentEditingImagePart.fImagePartSizeC);
            while (!bEnded)
            {
                yield return new WaitForEndOfFrame();
            }
            Debug.LogError("Created C tex");

            // The raw RGB565 bytes are what SaveToBin stores; the textures themselves are not kept
            // on the part.
            CurrentEditingImagePart.rawImage_PartData240_Width = texturePart240.GetRawTextureData();
            CurrentEditingImagePart.rawImage_PartDataA_Lowest = texturePartA_Lowest.GetRawTextureData();
            CurrentEditingImagePart.rawImage_PartDataB = texturePartB.GetRawTextureData();
            CurrentEditingImagePart.rawImage_PartDataC = texturePartC.GetRawTextureData();
        }
        else if (iWidthImagePart == SnapValue)
        {
            texturePart240 = new Texture2D(iWidthImagePart, iHeightImagePart, TextureFormat.RGB565, false);
            texturePart240.SetPixels(texPartColors);
            texturePart240.Apply();
            // The 240 size becomes the exact cut size, since no scaling happens.
            CurrentEditingImagePart.fImagePartSize240.x = iWidthImagePart;
            CurrentEditingImagePart.fImagePartSize240.y = iHeightImagePart;
            CurrentEditingImagePart.rawImage_PartData240_Width = texturePart240.GetRawTextureData();
        }

        // The preview shows the 240-wide texture at the cut size in pixels.
        choosedPartImagePreview.texture = texturePart240;
        choosedPartImagePreview.GetComponent<RectTransform>().sizeDelta = new Vector2(iWidthImagePart, iHeightImagePart);
        imagePartSelectingParent.SetActive(false);
        topTolbarScale.SetActive(false);
        // The part is added and sorted while it still holds its old position value, which takes
        // part in the free-slot search below.
        imagePartsSorted.Add(CurrentEditingImagePart);
        SortImageParts();

        // Walks the sorted positions and advances the counter whenever the next value equals it,
        // which yields the lowest unused position: positions 0, 1 and 3 plus a new part's default
        // 0 sort to 0, 0, 1, 3 and give 2.
        int iClosestFreeIndex = 0;
        for (int i = 0; i < imagePartsSorted.Count; i++)
        {
            if (iClosestFreeIndex == imagePartsSorted[i].insertImageIntoMainAtYPos)
            {
                iClosestFreeIndex++;
            }
        }
        CurrentEditingImagePart.insertImageIntoMainAtYPos = iClosestFreeIndex;
        // Dropped so the next part resamples from its own original texture.
        scaledTexture = null;
        // Passes on the caller's auto-position flag: true from the PDF worker, false from manual
        // acceptance.
        imagesIntoFinalManager.StartPositioningImagePart(CurrentEditingImagePart, autoPositionInDocument);
        // Re-enables the save and quit buttons and resets the crop and scale state for the next
        // import.
        EndProcessOfImageSelecting();
        yield return null;
    }

    /// <summary>
    /// Rounds to a multiple of 240, down when the remainder is under 60 and up otherwise: 500 gives
    /// 480, 600 gives 720, 480 stays 480 and 50 gives 0. With bForceHigher an exact multiple still
    /// moves up, so 480 gives 720.
    /// </summary>
    private int SnapTo240Val(int iVal, bool bForceHigher = false)
    {
        if (iVal % SnapValue < 60 && !bForceHigher)
        {
            return iVal - iVal % SnapValue;
        }
        return iVal + (SnapValue - iVal % SnapValue);
    }

    /// <summary>
    /// Waits for the delay and for any earlier TextureScale run, then copies the original texture
    /// and scales the copy to fImageSized with TextureScale.Point, waiting on the shared flag.
    /// GetPixels32 needs the original to be readable. Clearing resizeTexCoroutine at the end is the
    /// completion signal that ImagePartAcceptedRunAll polls.
    /// </summary>
    private IEnumerator ResizeTextureCoroutine(float fStartDelay)
    {
        yield return new WaitForSeconds(fStartDelay);
        while (!bResizingTextureFinished)
        {
            yield return new WaitForEndOfFrame();
        }
        if (scaledTexture == null || scaledTexture.width != (int)CurrentEditingImagePart.fImageSized.x || scaledTexture.height != (int)CurrentEditingImagePart.fImageSized.y)
        {
            // A copy is scaled so the original keeps its full size for later zoom changes.
            scaledTexture = new Texture2D(CurrentEditingImagePart.tOrginalPCImageTex.width, CurrentEditingImagePart.tOrginalPCImageTex.height);
            scaledTexture.SetPixels32(CurrentEditingImagePart.tOrginalPCImageTex.GetPixels32());
            scaledTexture.Apply();
            TextureScale.Point(scaledTexture, (int)CurrentEditingImagePart.fImageSized.x, (int)CurrentEditingImagePart.fImageSized.y, ref bResizingTextureFinished);
            while (!bResizingTextureFinished)
            {
                yield return new WaitForEndOfFrame();
            }
        }
        resizeTexCoroutine = null;
    }

    /// <summary>
    /// The right mouse button (1) drives selection: the first release records the start corner, the
    /// rectangle then follows the mouse every frame, and the next release fixes it. The first
    /// branch clears mouseReleased so the same release cannot also end the selection.
    /// </summary>
    private void UpdateImagePartSelecting()
    {
        bool mouseReleased = Input.GetMouseButtonUp(1);
        if (mouseReleased && !bIsImagePartSelecting)
        {
            mouseReleased = false;
            if (!bIsImagePartSelecting)
            {
                vSelectRangeMouseStart = Input.mousePosition;
                SelectRangeMouseStart(vSelectRangeMouseStart);
                bIsImagePartSelecting = true;
            }
        }
        if (bIsImagePartSelecting)
        {
            vSelectRangeMouseEnd = Input.mousePosition;
            SelectRangeMouseEndUpdate(vSelectRangeMouseEnd);
        }
        if (mouseReleased && bIsImagePartSelecting)
        {
            mouseReleased = false;
            bIsImagePartSelecting = false;
            SelectRangeMouseEnd();
        }
    }

    private void SelectRangeMouseStart(Vector2 vMousePos)
    {
        Vector2 localPoint;
        // Converts the screen point into the space of the preview rectangle's parent, the same
        // space that anchoredPosition uses.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(imageSelectionRangePreviewRect.transform.parent.GetComponent<RectTransform>(), vMousePos, Camera.main, out localPoint);
        imageSelectStartPos = localPoint;
    }

    private void SelectRangeMouseEndUpdate(Vector2 vMousePos)
    {
        RectTransformUtility.ScreenPointToLocalPointInRectangle(imageSelectionRangePreviewRect.transform.parent.GetComponent<RectTransform>(), vMousePos, Camera.main, out imageSelectEndPos);
        // Keeps the sign of the drag so the rectangle grows from the start corner toward the
        // mouse, even when the drag goes left or down.
        float width = imageSelectEndPos.x - imageSelectStartPos.x;
        float widthSign = Mathf.Sign(width);
        width = Mathf.Abs(width);
        // A non-zero setting replaces the dragged width outright; the 240 import sets it to 240,
        // so that selection is always 240 wide.
        if (fMinSelectionWidth != 0f)
        {
            width = fMinSelectionWidth;
        }
        float height = imageSelectEndPos.y - imageSelectStartPos.y;
        float heightSign = Mathf.Sign(height);
        height = Mathf.Abs(height);
        if (fMinSelectionHeight != 0f)
        {
            height = fMinSelectionHeight;
        }
        imageSelectionRangePreviewRect.sizeDelta = new Vector2(width, height);
        // The rectangle is positioned by its centre, half its size away from the start corner: a
        // start of (10,20) dragged to (-90,120) gives size (100,100) and centre (-40,70).
        imageSelectionRangePreviewRect.anchoredPosition = imageSelectStartPos + new Vector2(width * 0.5f * widthSign, height * 0.5f * heightSign);
    }

    /// <summary>
    /// Converts the centred preview rectangle into a top-left start and a size in content pixels
    /// and stores both on the current part. With a 1000x800 parent, centre (100,50) and size
    /// 200x100, start x is 500+100-100 = 500 and y is 400-50-50 = 300, measured down from the top.
    /// </summary>
    private void SelectRangeMouseEnd()
    {
        float startX = imageSelectionRangePreviewRectParent.rect.width * 0.5f + imageSelectionRangePreviewRect.anchoredPosition.x - imageSelectionRangePreviewRect.rect.width * 0.5f;
        float startY = imageSelectionRangePreviewRectParent.rect.height * 0.5f - imageSelectionRangePreviewRect.anchoredPosition.y - imageSelectionRangePreviewRect.rect.height * 0.5f;
        float width = imageSelectionRangePreviewRect.rect.width;
        float height = imageSelectionRangePreviewRect.rect.height;
        CurrentEditingImagePart.fImagePartSize240 = new Vector2(width, height);
        CurrentEditingImagePart.fImagePartStartPos = new Vector2(startX, startY);
    }

    /// <summary>
    /// Only records the negative flag and opens the options window; StartChoosingPages and
    /// SelectOnePage later read the stored flag.
    /// </summary>
    public void ImportPdfFromComputer(bool negative)
    {
        _isTextImport = false;
        PdfChooseImportWindow.GetComponent<PdfOptionsWindow>().AlrerixTextImageImporter = this;
        _isPdfImportNegative = negative;
        PdfChooseImportWindow.SetActive(true);
    }

    public void StartChoosingPages(bool isTextImport)
    {
        _isTextImport = isTextImport;
        PdfChooseImportWindow.SetActive(false);
        // Opens the page-range window for a multi-page text or image import.
        ImportPdf(_isPdfImportNegative, PdfAddImageWindowEdit);
    }

    public void SelectOnePage()
    {
        PdfChooseImportWindow.SetActive(false);
        // Opens the single-page window instead of the range window.
        ImportPdf(_isPdfImportNegative, PdfChooseOnePageWindow);
    }

    /// <summary>
    /// Opens a file dialog, reads the first chosen PDF fully into memory and fills the given
    /// window's IPdfChooseWindow with the converter and the settings; a cancelled dialog or a
    /// missing file does nothing. ConvertToText and ConvertPdfImageWorker dispose the converter
    /// when they finish.
    /// </summary>
    private void ImportPdf(bool negative, GameObject pdfWindow)
    {
        var extensions = new[] { new ExtensionFilter("Pdf Files", new[] { "pdf" }) };
        string[] paths = StandaloneFileBrowser.OpenFilePanel("Open File", string.Empty, extensions, false);
        if (paths.Length > 0)
        {
            string path = paths[0];
            if (File.Exists(path))
            {
                byte[] pdfData = File.ReadAllBytes(path);
                var pdfDataConverter = new PdfDataConverter(pdfData);
                pdfWindow.SetActive(true);
                var chooseWindow = pdfWindow.GetComponent<IPdfChooseWindow>();
                chooseWindow.Negative = negative;
                chooseWindow.IsText = _isTextImport;
                chooseWindow.AlrerixTextImageImporter = this;
                chooseWindow.NumberOfPages = pdfDataConverter.NumberOfPages;
                chooseWindow.PdfDataConverter = pdfDataConverter;
                if (chooseWindow.PagesTextProvider != null)
                {
                    // Shows the full range, such as "1 - 12" for a 12-page file.
                    chooseWindow.PagesTextProvider.text = "1 - " + chooseWindow.NumberOfPages;
                }
            }
        }
    }

    /// <summary>
    /// Pages are 1-based here and 0-based in the converter; an out-of-range page returns silently
    /// after the current part is cleared. A valid page goes through the same crop flow as an image
    /// file, with an empty original path.
    /// </summary>
    public void GetOneImageFromPdf(PdfDataConverter pdfDataConverter, int page, bool negative)
    {
        ClearCurrentEditingPart();
        if (page <= 0 || page > pdfDataConverter.NumberOfPages)
        {
            return;
        }
        Texture2D pageTexture = pdfDataConverter.ConvertPdfPageToTexture2D(page - 1, negative, null);
        topTolbarCrop.SetActive(true);
        PrepareImage(string.Empty, pageTexture);
    }

    /// <summary>
    /// Joins the text of the valid pages in the given order after a leading newline and inserts it
    /// into the text editor. It then disposes the converter, so the converter cannot be reused.
    /// </summary>
    public void ConvertToText(PdfDataConverter pdfDataConverter, List<int> pages)
    {
        var text = new StringBuilder();
        text.Append(Environment.NewLine);
        for (int i = 0; i < pages.Count; i++)
        {
            if (pages[i] <= 0 || pages[i] > pdfDataConverter.NumberOfPages)
            {
                continue;
            }
            string pageText = pdfDataConverter.ConvertPdfPageToText(pages[i] - 1);
            text.Append(pageText);
        }
        ImageTextEditor.InsertTextFromPdfImage(text.ToString());
        pdfDataConverter.Dispose();
        PdfAddImageWindowEdit.SetActive(false);
    }

    /// <summary>
    /// Turns each selected page into a whole-page part without user cropping, one page at a time.
    /// The caller's list is reversed in place, so pages run from the last given to the first.
    /// Existing parts plus added pages must stay below ImagesLimit: with a limit of 20, 18 parts
    /// and five pages, only the last two given pages are added. Invalid page numbers are skipped
    /// and not counted.
    /// </summary>
    public IEnumerator ConvertPdfImageWorker(PdfDataConverter pdfDataConverter, List<int> pages, bool negative)
    {
        int pagesAdded = 0;
        int numberOfImagesInDocument = imagePartsSorted.Count;
        pages.Reverse();
        for (int i = 0; i < pages.Count; i++)
        {
            if (pages[i] <= 0 || pages[i] > pdfDataConverter.NumberOfPages)
            {
                continue;
            }
            if (numberOfImagesInDocument + pagesAdded >= ImagesLimit)
            {
                break;
            }
            Texture2D pdfPageTexture = pdfDataConverter.ConvertPdfPageToTexture2D(pages[i] - 1, negative, null);
            ClearCurrentEditingPart();
            CurrentEditingImagePart.tOrginalPCImageTex = pdfPageTexture;
            // The selection is the whole page at native size, so the acceptance step cuts nothing
            // away.
            CurrentEditingImagePart.fImageSized = CurrentEditingImagePart.fImagePartSize240 = new Vector2(pdfPageTexture.width, pdfPageTexture.height);
            CurrentEditingImagePart.fImagePartStartPos = new Vector2(0f, 0f);
            if (cancelConversion)
            {
                break;
            }
            // Yielding on the started coroutine waits until this part is fully stored before the
            // next page reuses the current-part slot.
            yield return StartCoroutine(ImagePartAcceptedRunAll(true));
            pagesAdded++;
        }
        // The converter is disposed even when the loop stops early.
        pdfDataConverter.Dispose();
        PdfAddImageWindowEdit.SetActive(false);
    }

    public void ImportImageFromComputer()
    {
        // Blocks the right-click menu until the import ends or is cancelled; the zero selection
        // width below lets the drag set the width.
        imagesIntoFinalManager.editorMenu.imageEditing = true;
        fMinSelectionWidth = 0f;
        textInfoImage240.gameObject.active = false;
        textInfoImageNormal.gameObject.active = true;
        textInfoImageClipboard.gameObject.active = false;
        var extensions = new[] { new ExtensionFilter("Image Files", new[] { "png", "jpg", "jpeg" }) };
        ImageFromPCChoosen(StandaloneFileBrowser.OpenFilePanel("Open File", string.Empty, extensions, false));
    }

    public void ImportImageFromClipboard()
    {
        bIsClipboardImageOpened = true;
        textInfoImageClipboard.gameObject.active = true;
        textInfoImageNormal.gameObject.active = true;
        textInfoImage240.gameObject.active = false;
        CheckClipboardPtrsScreen();
        // Loads the clipboard image from a fixed file under the persistent data path.
        ImageFromPCChoosen(new[] { Application.persistentDataPath + strClipboardImageName });
    }

    public void ImportImageFromComputer240()
    {
        // Fixes the selection width to 240 pixels.
        fMinSelectionWidth = SnapValue;
        textInfoImage240.gameObject.active = true;
        textInfoImageNormal.gameObject.active = false;
        textInfoImageClipboard.gameObject.active = false;
        var extensions = new[] { new ExtensionFilter("Image Files", new[] { "png", "jpg", "jpeg" }) };
        ImageFromPCChoosen(StandaloneFileBrowser.OpenFilePanel("Open File", string.Empty, extensions, false));
    }

    /// <summary>
    /// Maps the slider's 0..1 to a zoom of -1..1 and resizes the content: below the middle it
    /// shrinks toward one fifth, above it grows by a factor of at most 5 and at most 10000 divided
    /// by the texture width. For a 2000-wide texture, 0 gives 400, 0.5 gives 2000 and 1 gives
    /// 10000; for a 4000-wide texture the top factor is 2.5. The selection is then recomputed from
    /// the stored mouse positions, so the part's start and size follow the new scale.
    /// </summary>
    private void loadedImageZoomSliderValueChanged(float sliderValue)
    {
        if (loadedImageFromPC.texture == null)
        {
            return;
        }
        CurrentEditingImagePart.fZoomSliderVal = sliderValue;
        float zoom = sliderValue * 2f - 1f;
        float width = 1f;
        float height = 1f;
        float maxZoomOut = 5f;
        float maxWidth = 10000f;
        float maxZoomIn = Mathf.Min(5f, maxWidth / loadedImageFromPC.texture.width);
        if (zoom < 0f)
        {
            width = loadedImageFromPC.texture.width * Mathf.Lerp(1f, 1f / maxZoomOut, -zoom);
            height = loadedImageFromPC.texture.height * Mathf.Lerp(1f, 1f / maxZoomOut, -zoom);
        }
        else
        {
            width = loadedImageFromPC.texture.width * Mathf.Lerp(1f, maxZoomIn, zoom);
            height = loadedImageFromPC.texture.height * Mathf.Lerp(1f, maxZoomIn, zoom);
        }
        loadedImageContent.sizeDelta = new Vector2(width, height);
        CurrentEditingImagePart.fImageSized = new Vector2(width, height);
        SelectRangeMouseStart(vSelectRangeMouseStart);
        SelectRangeMouseEndUpdate(vSelectRangeMouseEnd);
        SelectRangeMouseEnd();
    }

    private void ImageFromPCChoosen(string[] imagesPaths)
    {
        if (imagesPaths.Length > 0)
        {
            // Disables saving and quitting while an image is being edited;
            // EndProcessOfImageSelecting re-enables them. Only the first path is used.
            saveDocumentBtn.enabled = false;
            saveDocumentBtnImg.color = ColorExtensions.DisableImgColor(saveDocumentBtnImg.color);
            saveToWatchBtn.enabled = false;
            saveToWatchBtnImg.color = ColorExtensions.DisableImgColor(saveToWatchBtnImg.color);
            quitBtn.enabled = false;
            quitBtnImg.color = ColorExtensions.DisableImgColor(quitBtnImg.color);
            string imagePath = imagesPaths[0];
            Debug.LogError("Image choosen to import: " + imagePath);
            // Placeholder size; LoadImage replaces it with the decoded image's size. A missing
            // file leaves the 2x2 texture, which still goes through preparation.
            var loadedTex = new Texture2D(2, 2);
            if (File.Exists(imagePath))
            {
                byte[] imageData = File.ReadAllBytes(imagePath);
                loadedTex.LoadImage(imageData);
                loadedTex.Apply();
            }
            topTolbarCrop.SetActive(true);
            PrepareImage(imagePath, loadedTex);
        }
        // A cancelled dialog clears the flag ImportImageFromComputer set, which blocks the right-click menu.
        else imagesIntoFinalManager.editorMenu.imageEditing = false;
    }

    /// <summary>
    /// Makes a new current part for the texture, shows the texture at native size and runs the zoom
    /// handler of the current step at 0.5, a factor of 1. The handler is called directly because
    /// setting the slider to a value it already holds does not raise onValueChanged. On the first
    /// call of an import it opens the cropper, whose callback calls back in here with the cropped
    /// texture.
    /// </summary>
    private void PrepareImage(string strImagePath, Texture2D loadedTex)
    {
        ClearCurrentEditingPart();
        CurrentEditingImagePart.strOrginalImagePath = strImagePath;
        CurrentEditingImagePart.tOrginalPCImageTex = loadedTex;
        loadedImageFromPC.texture = loadedTex;
        loadedImageContent.sizeDelta = new Vector2(loadedImageFromPC.texture.width, loadedImageFromPC.texture.height);
        loadedImageZoomSlider.value = 0.5f;
        imagePartSelectingParent.active = true;
        imageSelectionRangePreviewRect.sizeDelta = new Vector2(0f, 0f);
        if (inScalingStep)
        {
            ZoomSliderChangeScalingMode(0.5f);
        }
        else
        {
            loadedImageZoomSliderValueChanged(0.5f);
        }
        if (isFirstPrepare)
        {
            isFirstPrepare = false;
            FirstTimePrepareImg();
        }
    }

    public void CancelImageSelecting()
    {
        // Closes the cropper, the selection panel and both toolbars, then runs the common end
        // step.
        imageCropper.Cancel();
        imagePartSelectingParent.active = false;
        bIsClipboardImageOpened = false;
        topTolbarScale.SetActive(false);
        topTolbarCrop.SetActive(false);
        // Clears the flag ImportImageFromComputer set, which blocks the right-click menu.
        imagesIntoFinalManager.editorMenu.imageEditing = false;
        EndProcessOfImageSelecting();
    }

    public void EndProcessOfImageSelecting()
    {
        saveDocumentBtn.enabled = true;
        saveDocumentBtnImg.color = ColorExtensions.EnableImgColor(saveDocumentBtnImg.color);
        saveToWatchBtn.enabled = true;
        saveToWatchBtnImg.color = ColorExtensions.EnableImgColor(saveToWatchBtnImg.color);
        quitBtn.enabled = true;
        quitBtnImg.color = ColorExtensions.EnableImgColor(quitBtnImg.color);
        // Resets the first-prepare and scaling flags, and the slider's handler, so the next import
        // starts again with cropping.
        isFirstPrepare = true;
        // The listener swap is undone only when RunScalingMode made it; otherwise the crop handler
        // would be registered twice.
        if (inScalingStep)
        {
            loadedImageZoomSlider.onValueChanged.RemoveListener(ZoomSliderChangeScalingMode);
            loadedImageZoomSlider.onValueChanged.AddListener(loadedImageZoomSliderValueChanged);
        }
        inScalingStep = false;
        infoIcon.SetActive(false);
    }

    /// <summary>
    /// In the scaling step it shows the image view and the slider and toggles the scale help;
    /// during cropping it hides them, leaving the cropper visible, and toggles the crop help.
    /// </summary>
    public void ToggleInfo()
    {
        if (inScalingStep)
        {
            blackBackground.SetActive(true);
            scrollView.SetActive(true);
            loadedImageZoomSlider.gameObject.SetActive(true);
            infoPopupScale.SetActive(!infoPopupScale.activeSelf);
        }
        else
        {
            blackBackground.SetActive(false);
            scrollView.SetActive(false);
            loadedImageZoomSlider.gameObject.SetActive(false);
            infoPopupCrop.SetActive(!infoPopupCrop.activeSelf);
        }
    }

    /// <summary>
    /// Opens the cropper on the loaded texture; only a non-null cropped result goes on to scaling.
    /// ToggleInfo runs while the scaling flag is still false, so it hides the image view and shows
    /// the crop help.
    /// </summary>
    private void FirstTimePrepareImg()
    {
        infoIcon.SetActive(true);
        var cropper = ImageCropper.Instance;
        Texture imageTexture = loadedImageFromPC.mainTexture;
        ImageCropper.CropResult onCropped = (bool result, Texture originalImage, Texture2D croppedImage) =>
        {
            if (croppedImage != null)
            {
                CropIsReady(croppedImage);
            }
        };
        var settings = new ImageCropper.Settings()
        {
            markTextureNonReadable = false,
            ovalSelection = false,
            autoZoomEnabled = true,
            imageBackground = Color.clear
        };
        cropper.Show(imageTexture, onCropped, settings, KeepImageSize);
        ToggleInfo();
    }

    /// <summary>
    /// Asks the cropper for its result, which arrives through the callback set in
    /// FirstTimePrepareImg.
    /// </summary>
    public void CroppSelected()
    {
        imageCropper.Crop();
    }

    private void CropIsReady(Texture2D croppedImage)
    {
        // Entering the scaling step first makes the PrepareImage call below use the scaling zoom
        // handler, which selects the whole image.
        RunScalingMode();
        var croppedCopy = new Texture2D(croppedImage.width, croppedImage.height);
        Color32[] pixels = croppedImage.GetPixels32();
        croppedCopy.SetPixels32(pixels);
        croppedCopy.Apply();
        // The path is read from the old part before PrepareImage clears it and makes a new one.
        PrepareImage(CurrentEditingImagePart.strOrginalImagePath, croppedImage);
        // With the scaling flag now true, this shows the image view and slider again and toggles
        // the scale help.
        ToggleInfo();
    }

    /// <summary>
    /// Runs every frame from Update and hides an open popup while either mouse button is held
    /// outside it.
    /// </summary>
    private void HideInfoPopupIfClickedOutside(GameObject infoPopup)
    {
        if (!infoPopup.activeSelf)
        {
            return;
        }
        if (Input.GetMouseButton(0) || Input.GetMouseButton(1))
        {
            var popupRect = infoPopup.GetComponent<RectTransform>();
            bool clickedInside = RectTransformUtility.RectangleContainsScreenPoint(popupRect, Input.mousePosition, Camera.main);
            if (!clickedInside)
            {
                infoPopup.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Swaps the slider handler, so zooming rescales the whole image instead of recomputing a drawn
    /// selection.
    /// </summary>
    private void RunScalingMode()
    {
        inScalingStep = true;
        topTolbarCrop.SetActive(false);
        topTolbarScale.SetActive(true);
        loadedImageZoomSlider.onValueChanged.RemoveListener(loadedImageZoomSliderValueChanged);
        loadedImageZoomSlider.onValueChanged.AddListener(ZoomSliderChangeScalingMode);
    }

    /// <summary>
    /// Uses the same zoom mapping as loadedImageZoomSliderValueChanged, but the selection becomes
    /// the whole scaled image from (0,0), so accepting stores the full image at the chosen scale.
    /// </summary>
    private void ZoomSliderChangeScalingMode(float sliderValue)
    {
        if (loadedImageFromPC.texture == null)
        {
            return;
        }
        CurrentEditingImagePart.fZoomSliderVal = sliderValue;
        float zoom = sliderValue * 2f - 1f;
        float width = 1f;
        float height = 1f;
        float maxZoomOut = 5f;
        float maxWidth = 10000f;
        float maxZoomIn = Mathf.Min(5f, maxWidth / loadedImageFromPC.texture.width);
        if (zoom < 0f)
        {
            width = loadedImageFromPC.texture.width * Mathf.Lerp(1f, 1f / maxZoomOut, -zoom);
            height = loadedImageFromPC.texture.height * Mathf.Lerp(1f, 1f / maxZoomOut, -zoom);
        }
        else
        {
            width = loadedImageFromPC.texture.width * Mathf.Lerp(1f, maxZoomIn, zoom);
            height = loadedImageFromPC.texture.height * Mathf.Lerp(1f, maxZoomIn, zoom);
        }
        loadedImageContent.sizeDelta = new Vector2(width, height);
        CurrentEditingImagePart.fImageSized = new Vector2(width, height);
        CurrentEditingImagePart.fImagePartSize240 = new Vector2(width, height);
        CurrentEditingImagePart.fImagePartStartPos = new Vector2(0f, 0f);
    }

    /// <summary>
    /// Given to the cropper as its size callback; it leaves width and height unchanged.
    /// </summary>
    private static void KeepImageSize(ref int width, ref int height)
    {
    }

    /// <summary>
    /// One image part: its source texture, displayed size, selection, the four stored sizes and
    /// RGB565 byte arrays, its position in the document and its editing UI object.
    /// </summary>
    public class CImagePartSaved
    {
        public Texture2D tOrginalPCImageTex;
        public float fZoomSliderVal;
        public byte[] rawImage_PartData240_Width;
        public byte[] rawImage_PartDataA_Lowest;
        public byte[] rawImage_PartDataB;
        public byte[] rawImage_PartDataC;
        public int insertImageIntoMainAtYPos;
        public GameObject imageEditingOptions;
        public int iImage240FinalYPosition;
        public string strOrginalImagePath = string.Empty;
        /// <summary>
        /// fImageSized is the zoomed content size that the original is resampled to, and
        /// fImagePartStartPos is the selection's top-left corner in it. fImagePartSize240 first
        /// holds the selection size and is then passed by ref into scaling for the 240-wide copy.
        /// </summary>
        public Vector2 fImageSized = default(Vector2);
        public Vector2 fImagePartStartPos = default(Vector2);
        public Vector2 fImagePartSize240 = default(Vector2);
        public Vector2 fImagePartSizeA_Lowest = default(Vector2);
        public Vector2 fImagePartSizeB = default(Vector2);
        public Vector2 fImagePartSizeC = default(Vector2);

        public CImagePartSaved(int id)
        {
            Id = id;
        }

        public int Id { get; private set; }

        public string GetIdString
        {
            // Pads to at least two digits, so 2 gives "02" and 12 stays "12"; the result names the
            // part's file and is what DeleteImagePartById matches.
            get { return Id.ToString().PadLeft(2, '0'); }
        }

        public void DeleteImagePartComponents()
        {
            if (imageEditingOptions != null)
            {
                UnityEngine.Object.DestroyImmediate(imageEditingOptions);
            }
        }

        /// <summary>
        /// Writes twelve floats for the six size and position values, then each of the four byte
        /// arrays as an Int32 length (0 for null) followed by its bytes, then the Int32 position.
        /// LoadFromBin must read in exactly this order. The id and the source texture are not
        /// written; on load the id comes from the file name.
        /// </summary>
        internal void SaveToBin(BinaryWriter writer)
        {
            writer.Write(fImageSized.x);
            writer.Write(fImageSized.y);
            writer.Write(fImagePartStartPos.x);
            writer.Write(fImagePartStartPos.y);
            writer.Write(fImagePartSize240.x);
            writer.Write(fImagePartSize240.y);
            writer.Write(fImagePartSizeA_Lowest.x);
            writer.Write(fImagePartSizeA_Lowest.y);
            writer.Write(fImagePartSizeB.x);
            writer.Write(fImagePartSizeB.y);
            writer.Write(fImagePartSizeC.x);
            writer.Write(fImagePartSizeC.y);
            writer.Write(rawImage_PartData240_Width == null ? 0 : rawImage_PartData240_Width.Length);
            if (rawImage_PartData240_Width != null)
            {
                writer.Write(rawImage_PartData240_Width);
            }
            writer.Write(rawImage_PartDataA_Lowest == null ? 0 : rawImage_PartDataA_Lowest.Length);
            if (rawImage_PartDataA_Lowest != null)
            {
                writer.Write(rawImage_PartDataA_Lowest);
            }
            writer.Write(rawImage_PartDataB == null ? 0 : rawImage_PartDataB.Length);
            if (rawImage_PartDataB != null)
            {
                writer.Write(rawImage_PartDataB);
            }
            writer.Write(rawImage_PartDataC == null ? 0 : rawImage_PartDataC.Length);
            if (rawImage_PartDataC != null)
            {
                writer.Write(rawImage_PartDataC);
            }
            writer.Write(insertImageIntoMainAtYPos);
        }

        internal void LoadFromBin(BinaryReader reader)
        {
            fImageSized.x = reader.ReadSingle();
            fImageSized.y = reader.ReadSingle();
            fImagePartStartPos.x = reader.ReadSingle();
            fImagePartStartPos.y = reader.ReadSingle();
            fImagePartSize240.x = reader.ReadSingle();
            fImagePartSize240.y = reader.ReadSingle();
            fImagePartSizeA_Lowest.x = reader.ReadSingle();
            fImagePartSizeA_Lowest.y = reader.ReadSingle();
            fImagePartSizeB.x = reader.ReadSingle();
            fImagePartSizeB.y = reader.ReadSingle();
            fImagePartSizeC.x = reader.ReadSingle();
            fImagePartSizeC.y = reader.ReadSingle();
            // A length of 0 leaves the array as it was, which on a new part stays null, matching a
            // null that was saved.
            int length = reader.ReadInt32();
            if (length > 0)
            {
                rawImage_PartData240_Width = reader.ReadBytes(length);
            }
            length = reader.ReadInt32();
            if (length > 0)
            {
                rawImage_PartDataA_Lowest = reader.ReadBytes(length);
            }
            length = reader.ReadInt32();
            if (length > 0)
            {
                rawImage_PartDataB = reader.ReadBytes(length);
            }
            length = reader.ReadInt32();
            if (length > 0)
            {
                rawImage_PartDataC = reader.ReadBytes(length);
            }
            insertImageIntoMainAtYPos = reader.ReadInt32();
        }
    }
}
