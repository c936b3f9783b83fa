// Stands in for ImageCropper (the Image Cropper asset): no crop view; the selection is the whole
// image unless the host sets one with SetSelection while the cropper is open. The settings are
// taken and not used (no view to configure).
using UnityEngine;

public class ImageCropper : MonoBehaviour
{
    public delegate void CropResult(bool result, Texture originalImage, Texture2D croppedImage);
    public delegate void ImageResizePolicy(ref int width, ref int height);

    public class Settings
    {
        public bool markTextureNonReadable = true;
        public bool ovalSelection = false;
        public bool autoZoomEnabled = true;
        public Color imageBackground = Color.black;
    }

    /// <summary>
    /// The scene's cropper (active or not), created when the scene has none. Looked up on each
    /// call, so a scene built again after StandIn.Reset gets its own.
    /// </summary>
    public static ImageCropper Instance
    {
        get
        {
            ImageCropper instance = FindObjectOfType<ImageCropper>(true);
            if (instance == null)
            {
                instance = new GameObject("ImageCropper").AddComponent<ImageCropper>();
            }
            return instance;
        }
    }

    private Texture image;
    private CropResult onCropped;
    private ImageResizePolicy croppedImageResizePolicy;
    private bool isOpen;

    // The selection in texture pixels, x and y from the bottom-left corner as Unity's textures.
    private int selectionX;
    private int selectionY;
    private int selectionWidth;
    private int selectionHeight;

    /// <summary>True between Show and Crop or Cancel.</summary>
    public bool IsOpen
    {
        get { return isOpen; }
    }

    /// <summary>
    /// Opens the cropper on image; the selection starts as the whole image. Without an image the
    /// callback gets a failed result at once.
    /// </summary>
    public void Show(Texture image, CropResult onCrop, Settings settings = null, ImageResizePolicy croppedImageResizePolicy = null)
    {
        if (image == null)
        {
            if (onCrop != null)
            {
                onCrop(false, null, null);
            }
            return;
        }
        this.image = image;
        onCropped = onCrop;
        this.croppedImageResizePolicy = croppedImageResizePolicy;
        selectionX = 0;
        selectionY = 0;
        selectionWidth = image.width;
        selectionHeight = image.height;
        isOpen = true;
        Debug.Log("ImageCropper: shown " + image.width + "x" + image.height);
    }

    /// <summary>
    /// Host only (not the asset's API): sets the selection, in texture pixels from the bottom-left
    /// corner, kept inside the image.
    /// </summary>
    public void SetSelection(int x, int y, int width, int height)
    {
        if (!isOpen)
        {
            return;
        }
        selectionX = Mathf.Clamp(x, 0, image.width - 1);
        selectionY = Mathf.Clamp(y, 0, image.height - 1);
        selectionWidth = Mathf.Clamp(width, 1, image.width - selectionX);
        selectionHeight = Mathf.Clamp(height, 1, image.height - selectionY);
    }

    /// <summary>
    /// Closes the cropper and hands a new texture holding the selection (sized by the resize
    /// policy) to the callback.
    /// </summary>
    public void Crop()
    {
        CropResult callback = Close();
        if (callback == null)
        {
            return;
        }
        Texture originalImage = image;
        Texture2D source = originalImage as Texture2D;
        if (source == null)
        {
            callback(false, originalImage, null);
            return;
        }

        Color32[] sourceColors = source.GetPixels32();
        var croppedColors = new Color32[selectionWidth * selectionHeight];
        for (int y = 0; y < selectionHeight; y++)
        {
            for (int x = 0; x < selectionWidth; x++)
            {
                croppedColors[y * selectionWidth + x] = sourceColors[(selectionY + y) * source.width + selectionX + x];
            }
        }
        var croppedImage = new Texture2D(selectionWidth, selectionHeight);
        croppedImage.SetPixels32(croppedColors);
        croppedImage.Apply();

        int width = selectionWidth;
        int height = selectionHeight;
        if (croppedImageResizePolicy != null)
        {
            croppedImageResizePolicy(ref width, ref height);
        }
        if (width != selectionWidth || height != selectionHeight)
        {
            bool finished = false;
            TextureScale.Point(croppedImage, width, height, ref finished);
        }

        Debug.Log("ImageCropper: cropped " + croppedImage.width + "x" + croppedImage.height);
        callback(true, originalImage, croppedImage);
    }

    /// <summary>Closes the cropper; the callback gets a failed result without an image.</summary>
    public void Cancel()
    {
        CropResult callback = Close();
        if (callback != null)
        {
            callback(false, image, null);
        }
    }

    /// <summary>Marks the cropper closed; the callback to call, or null when it was not open.</summary>
    private CropResult Close()
    {
        if (!isOpen)
        {
            return null;
        }
        isOpen = false;
        CropResult callback = onCropped ?? delegate { };
        onCropped = null;
        return callback;
    }
}
