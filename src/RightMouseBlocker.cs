using UnityEngine;

/// <summary>
/// On the text area: the editor menu opens on a right click only while the pointer is over it.
/// </summary>
public class RightMouseBlocker : MonoBehaviour
{
    public static bool mouseOver;

    private void OnMouseOver()
    {
        mouseOver = true;
    }

    private void OnMouseExit()
    {
        mouseOver = false;
    }
}
