using UnityEngine;

/// <summary>
/// Gives colours as "#RRGGBB" for the colour tags.
/// </summary>
public class HexColorField : MonoBehaviour
{
    public ColorPicker colorPicker;

    public string PickedColor()
    {
        return ColorToHex(colorPicker.CurrentColor);
    }

    public string ColorToHex(Color color)
    {
        Color32 color32 = color;
        return "#" + color32.r.ToString("X2") + color32.g.ToString("X2") + color32.b.ToString("X2");
    }
}
