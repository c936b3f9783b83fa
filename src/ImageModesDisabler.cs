/*
 * Sets blockMouseOver while the pointer is over this object's collider, through Unity's mouse
 * callbacks, and clears it on exit.
 */
using UnityEngine;

public class ImageModesDisabler : MonoBehaviour
{
    public EditorMenu editorMenu;
    private bool blockMouseOver;

    void Update()
    {
    }

    private void OnMouseOver()
    {
        blockMouseOver = true;
    }
    private void OnMouseExit()
    {
        blockMouseOver = false;
    }
}
