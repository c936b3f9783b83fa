using UnityEngine;

/// <summary>
/// Holds the picked colour and tells the listeners when it changes.
/// </summary>
public class ColorPicker : MonoBehaviour
{
    public ColorChangedEvent onValueChanged = new ColorChangedEvent();

    [SerializeField] private Color currentColor = Color.white;

    public Color CurrentColor
    {
        get { return currentColor; }
        set
        {
            currentColor = value;
            onValueChanged.Invoke(currentColor);
        }
    }
}
