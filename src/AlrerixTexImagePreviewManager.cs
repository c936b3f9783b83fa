using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// Shows a generated image as a texture, with the scroll content height set to the image height.
/// </summary>
public class AlrerixTexImagePreviewManager : MonoBehaviour
{
    public RectTransform scrollViewContentRect;

    public AlrerixImageRenderer imageRenderer;
    public RawImage previewImage;
    // The texture made for the preview shown now, destroyed when the next one replaces it.
    private Texture2D previewTex;
    // Start is called before the first frame update
    void Start()
    {
        imageRenderer.OnImageBytesGenerated += OnImagesBytesGenerated;
    }

    void OnImagesBytesGenerated(List<byte> imageBytes565, int iWidth, int iHeight)
    {
        // The incoming bytes are used as raw RGB565, two bytes per pixel, so their count must be
        // iWidth * iHeight * 2.
        if (previewTex != null)
            Destroy(previewTex);
        var newTex = new Texture2D(iWidth, iHeight, TextureFormat.RGB565, false);
        newTex.LoadRawTextureData(imageBytes565.ToArray());
        newTex.Apply();
        previewImage.texture = previewTex = newTex;
        scrollViewContentRect.sizeDelta =
            new Vector2(scrollViewContentRect.sizeDelta.x, iHeight);

    }

    public void RefreshPreview()
    {
    }
}
