/*
 * A bar entry for one image: deleting asks the editor to delete that image by name and then
 * destroys this entry, while moving starts the editor's move mode for it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.Images
{
    public class ImageBarItemController : MonoBehaviour
    {
        public string ImageName;
        public ImageTextEditor ImageTextEditor;

        public void DeleteImage()
        {
            ImageTextEditor.DeleteImage(ImageName, false);
            Destroy(gameObject);
        }

        public void MoveImage()
        {
            ImageTextEditor.TurnOnMoveMode(ImageName);
        }
    }
}
