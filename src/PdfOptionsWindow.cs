using UnityEngine;

/// <summary>
/// The PDF import options: pages as images, pages as text, or one page to crop.
/// </summary>
public class PdfOptionsWindow : MonoBehaviour
{
    public AlrerixTextImageImporter AlrerixTextImageImporter;

    public void ImagesButtonClicked()
    {
        Debug.Log("PDF pages as images");
        AlrerixTextImageImporter.StartChoosingPages(false);
    }

    public void TextButtonClicked()
    {
        Debug.Log("PDF pages as text");
        AlrerixTextImageImporter.StartChoosingPages(true);
    }

    public void OnePageButtonClicked()
    {
        Debug.Log("PDF one page");
        AlrerixTextImageImporter.SelectOnePage();
    }
}
