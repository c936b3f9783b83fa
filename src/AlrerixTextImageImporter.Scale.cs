using UnityEngine;

public partial class AlrerixTextImageImporter
{
    /// <summary>
    /// Scales tex in place to the given width, keeping its aspect, and writes the new width and
    /// height into size. Example: 1000x500 to width 240 gives 240x120. ended is set once the texture
    /// holds the new pixels; TextureScale.Point finishes before it returns.
    /// </summary>
    private void ScaleTexToWidth(ref Texture2D tex, int width, ref bool ended, ref Vector2 size)
    {
        // The height follows the width's ratio, rounded, and never drops below one row.
        int height = Mathf.Max(1, Mathf.RoundToInt(tex.height * (float)width / tex.width));
        Debug.Log("Scaling texture " + tex.width + "x" + tex.height + " to " + width + "x" + height);
        TextureScale.Point(tex, width, height, ref ended);
        size = new Vector2(tex.width, tex.height);
    }
}
