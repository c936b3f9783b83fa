using UnityEngine;

namespace Assets.Scripts.TableOfContents
{
    /// <summary>
    /// On the contents control prefab beside a mark: its buttons edit or delete that mark.
    /// </summary>
    public class ToCControlData : MonoBehaviour
    {
        public int Id;
        public GameObject TableOfContentManager;

        public void EditButtonClicked()
        {
            Debug.Log("Edit table of contents mark " + Id);
            TableOfContentManager.GetComponent<AlrerixTableOfContentsManager>().ShowTableOfContentsEditWindow(Id);
        }

        public void DeleteButtonClicked()
        {
            Debug.Log("Delete table of contents mark " + Id);
            TableOfContentManager.GetComponent<AlrerixTableOfContentsManager>().DeleteMark(Id);
            // The manager only creates and moves controls; the deleted mark's control goes here,
            // else it stayed beside the text and a new mark given the same id showed its caption.
            Destroy(gameObject);
        }
    }
}
