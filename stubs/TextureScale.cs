// Stands in for TextureScale (the community texture resizer): nearest-pixel resize in place,
// done at once on the calling thread.
using UnityEngine;

public static class TextureScale
{
    /// <summary>
    /// Resizes tex to newWidth x newHeight, each new pixel taking the nearest old one, and sets
    /// finished to true when the texture holds the new pixels.
    /// </summary>
    public static void Point(Texture2D tex, int newWidth, int newHeight, ref bool finished)
    {
        finished = false;
        int oldWidth = tex.width;
        int oldHeight = tex.height;
        Color32[] oldColors = tex.GetPixels32();
        var newColors = new Color32[newWidth * newHeight];
        for (int y = 0; y < newHeight; y++)
        {
            int oldY = (int)((long)y * oldHeight / newHeight);
            for (int x = 0; x < newWidth; x++)
            {
                int oldX = (int)((long)x * oldWidth / newWidth);
                newColors[y * newWidth + x] = oldColors[oldY * oldWidth + oldX];
            }
        }
        tex.Resize(newWidth, newHeight);
        tex.SetPixels32(newColors);
        tex.Apply();
        finished = true;
    }
}
