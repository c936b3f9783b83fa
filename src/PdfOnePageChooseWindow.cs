using Assets.Converters;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Asks for one PDF page, which then opens for cropping like an image.
/// </summary>
public class PdfOnePageChooseWindow : MonoBehaviour, IPdfChooseWindow
{
    public InputField pageInputField;

    public bool Negative { get; set; }
    public bool IsText { get; set; }
    public AlrerixTextImageImporter AlrerixTextImageImporter { get; set; }
    public int NumberOfPages { get; set; }
    public PdfDataConverter PdfDataConverter { get; set; }

    /// <summary>
    /// No pages field: the importer's "1 - N" would not be a page number.
    /// </summary>
    public InputField PagesTextProvider
    {
        get { return null; }
    }

    public void OkClicked()
    {
        int iPage;
        int.TryParse(pageInputField.text.Trim(), out iPage);
        Debug.Log("PDF page chosen: " + iPage);
        AlrerixTextImageImporter.GetOneImageFromPdf(PdfDataConverter, iPage, Negative);
        // The page is a texture by now, so the document is no longer needed.
        PdfDataConverter.Dispose();
        gameObject.SetActive(false);
    }

    public void CancelClicked()
    {
        gameObject.SetActive(false);
        PdfDataConverter.Dispose();
    }
}
