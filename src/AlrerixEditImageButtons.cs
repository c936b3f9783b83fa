/*
 * Gives one image part's pair of buttons two roles. Normally they start moving the part or delete
 * it; while the part is being positioned, they accept or cancel the new place. Both clicks go to
 * the images manager found in the scene at Start. ImageIsPositioning switches the mode flag and
 * the button sprites together.
 */
using UnityEngine;
using UnityEngine.UI;

public class AlrerixEditImageButtons : MonoBehaviour
{
    public Button deleteImageButton;
    public Button editImageButton;
    public AlrerixTextImageImporter.CImagePartSaved imagePart;
    private AlrerixImagesIntoFianlManager imageFinalManager;
    public Sprite deleteItemImg;
    public Sprite moveItemImg;
    public Sprite cancelMoveItemImg;
    public Sprite approveItemPosImg;
    /// <summary>
    /// Read by both click handlers and changed only through ImageIsPositioning, which keeps the
    /// icons in step with the action a click will take.
    /// </summary>
    private bool bIsImagePositioning = false;

    // Start is called before the first frame update
    void Start()
    {
        imageFinalManager = FindObjectOfType<AlrerixImagesIntoFianlManager>();
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void OnApproveButtonClicked()
    {
        if (bIsImagePositioning)
        {
            imageFinalManager.ImagePositioningAccepted();
        }
        else
        {
            imageFinalManager.StartPositioningImagePart(imagePart);
        }
    }

    public void OnCancelDeleteButtonCliecked()
    {
        if (bIsImagePositioning)
        {
            imageFinalManager.ImagePositioningCanceled();
        }
        else
        {
            imageFinalManager.DeleteImagePart(imagePart);
        }
    }

    internal void ImageIsPositioning(bool v)
    {
        bIsImagePositioning = v;
        if (bIsImagePositioning)
        {
            editImageButton.image.sprite = approveItemPosImg;

            editImageButton.image.color = Color.yellow;
            deleteImageButton.image.sprite = cancelMoveItemImg;
        }
        else
        {
            editImageButton.image.sprite = moveItemImg;
            editImageButton.image.color = Color.green;
            deleteImageButton.image.sprite = deleteItemImg;
        }
    }
}
