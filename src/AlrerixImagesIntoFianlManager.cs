using System.Collections.Generic;
using Assets.Scripts.Images;
using UnityEngine;

/// <summary>
/// Places image parts into the main text as sprite tags. A part being positioned waits for the
/// approve or cancel button of its edit buttons; approving puts its tag in at the caret. PDF pages
/// go in at the caret at once.
/// </summary>
public class AlrerixImagesIntoFianlManager : MonoBehaviour
{
    public AlrerixTexImagePreviewManager imagePreviewManager;
    public EditorMenu editorMenu;
    public AlrerixTextImageImporter imageImporter;
    public ImageTextEditor ImageTextEditor;
    public GameObject editImageButtonsPrefab;
    public Transform editImageButtonsParent;

    private AlrerixTextImageImporter.CImagePartSaved positioningImagePart;
    private bool bIsPositioningNewPart;

    /// <summary>
    /// With autoPosition the part's tag goes in at the caret at once; otherwise the part waits for
    /// ImagePositioningAccepted or ImagePositioningCanceled, its buttons showing approve and cancel.
    /// </summary>
    public void StartPositioningImagePart(AlrerixTextImageImporter.CImagePartSaved imagePart, bool autoPosition = false)
    {
        CheckCreateImageGUIButtons(imagePart);
        // Only one part is positioned at a time: another one still waiting is canceled.
        if (positioningImagePart != null && positioningImagePart != imagePart)
        {
            ImagePositioningCanceled();
        }
        if (autoPosition)
        {
            PutImagePartIntoText(imagePart);
            EndPositioning();
            return;
        }
        positioningImagePart = imagePart;
        // A part whose tag is not in the text yet is new: canceling drops it.
        bIsPositioningNewPart = !ImageTextEditor.GetImageNamesInText().Contains(imagePart.GetIdString);
        editorMenu.imageEditing = true;
        imagePart.imageEditingOptions.GetComponent<AlrerixEditImageButtons>().ImageIsPositioning(true);
        Debug.Log("Positioning image part " + imagePart.GetIdString + (bIsPositioningNewPart ? " (new)" : " (moved)"));
    }

    public void ImagePositioningAccepted()
    {
        if (positioningImagePart == null)
        {
            return;
        }
        AlrerixTextImageImporter.CImagePartSaved imagePart = positioningImagePart;
        positioningImagePart = null;
        // A part deleted while it waited (from the image bar) is not put back.
        if (imageImporter.GetImageParts().Contains(imagePart))
        {
            imagePart.imageEditingOptions.GetComponent<AlrerixEditImageButtons>().ImageIsPositioning(false);
            PutImagePartIntoText(imagePart);
        }
        EndPositioning();
    }

    /// <summary>
    /// A new part is dropped; a moved one stays where it was in the text.
    /// </summary>
    public void ImagePositioningCanceled()
    {
        if (positioningImagePart == null)
        {
            return;
        }
        AlrerixTextImageImporter.CImagePartSaved imagePart = positioningImagePart;
        positioningImagePart = null;
        if (!imageImporter.GetImageParts().Contains(imagePart))
        {
            // Deleted while it waited (from the image bar): nothing is left to drop or keep.
        }
        else if (bIsPositioningNewPart)
        {
            Debug.Log("New image part " + imagePart.GetIdString + " dropped");
            imageImporter.DeleteImagePart(imagePart);
        }
        else
        {
            Debug.Log("Image part " + imagePart.GetIdString + " stays where it was");
            imagePart.imageEditingOptions.GetComponent<AlrerixEditImageButtons>().ImageIsPositioning(false);
        }
        EndPositioning();
    }

    /// <summary>
    /// Takes the part's tag out of the text and the part out of the importer.
    /// </summary>
    public void DeleteImagePart(AlrerixTextImageImporter.CImagePartSaved imagePart)
    {
        if (positioningImagePart == imagePart)
        {
            positioningImagePart = null;
            EndPositioning();
        }
        // OnImageDeleted normally takes the part out of the importer (the office manager hooks
        // DeleteImagePartById); it is taken out here when nothing did.
        ImageTextEditor.DeleteImage(imagePart.GetIdString);
        if (imageImporter.GetImageParts().Contains(imagePart))
        {
            imageImporter.DeleteImagePart(imagePart);
        }
        UpdateImagePartsOrder();
        imagePreviewManager.RefreshPreview();
        Debug.Log("Image part " + imagePart.GetIdString + " deleted");
    }

    /// <summary>
    /// Creates the part's edit buttons from the prefab once, under editImageButtonsParent.
    /// </summary>
    public void CheckCreateImageGUIButtons(AlrerixTextImageImporter.CImagePartSaved imagePart)
    {
        if (imagePart.imageEditingOptions != null)
        {
            return;
        }
        GameObject buttons = Instantiate(editImageButtonsPrefab, editImageButtonsParent);
        buttons.name = "ImageButtons" + imagePart.GetIdString;
        buttons.GetComponent<AlrerixEditImageButtons>().imagePart = imagePart;
        imagePart.imageEditingOptions = buttons;
    }

    private void PutImagePartIntoText(AlrerixTextImageImporter.CImagePartSaved imagePart)
    {
        ImageTextEditor.InsertImage(imagePart);
        UpdateImagePartsOrder();
        imagePreviewManager.RefreshPreview();
    }

    /// <summary>
    /// Each part's slot becomes its tag's rank in the text, so the parts sorted by slot run in the
    /// order of their images down the document, as the renderer pairs them. Parts not in the text
    /// come after.
    /// </summary>
    private void UpdateImagePartsOrder()
    {
        List<string> imageNames = ImageTextEditor.GetImageNamesInText();
        foreach (AlrerixTextImageImporter.CImagePartSaved imagePart in imageImporter.GetImageParts())
        {
            int iRank = imageNames.IndexOf(imagePart.GetIdString);
            imagePart.insertImageIntoMainAtYPos = iRank >= 0 ? iRank : imageNames.Count + imagePart.Id;
        }
        imageImporter.SortImageParts();
    }

    private void EndPositioning()
    {
        editorMenu.imageEditing = false;
    }
}
