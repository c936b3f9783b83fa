using UnityEngine;

/// <summary>
/// Dims a button image while its button is off and brings it back.
/// </summary>
public static class ColorExtensions
{
    private const float DisabledAlpha = 0.5f;

    public static Color DisableImgColor(this Color color)
    {
        color.a = DisabledAlpha;
        return color;
    }

    public static Color EnableImgColor(this Color color)
    {
        color.a = 1f;
        return color;
    }
}
