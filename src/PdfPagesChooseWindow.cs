using System.Collections.Generic;
using Assets.Converters;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Asks for the pages to import, e.g. "1 - 3, 5", and imports them as text or as images.
/// </summary>
public class PdfPagesChooseWindow : MonoBehaviour, IPdfChooseWindow
{
    public InputField pagesInputField;

    public bool Negative { get; set; }
    public bool IsText { get; set; }
    public AlrerixTextImageImporter AlrerixTextImageImporter { get; set; }
    public int NumberOfPages { get; set; }
    public PdfDataConverter PdfDataConverter { get; set; }

    public InputField PagesTextProvider
    {
        get { return pagesInputField; }
    }

    public void OkClicked()
    {
        List<int> pages = ParsePages(pagesInputField.text);
        Debug.Log("PDF pages chosen: " + string.Join(", ", pages));
        if (IsText)
        {
            AlrerixTextImageImporter.ConvertToText(PdfDataConverter, pages);
        }
        else
        {
            AlrerixTextImageImporter.StartCoroutine(
                AlrerixTextImageImporter.ConvertPdfImageWorker(PdfDataConverter, pages, Negative));
        }
    }

    public void CancelClicked()
    {
        gameObject.SetActive(false);
        PdfDataConverter.Dispose();
    }

    /// <summary>
    /// "1 - 3, 5" gives 1, 2, 3, 5. Entries are split on ',', a range on '-'; spaces do not matter
    /// and entries that are not numbers are skipped.
    /// </summary>
    private List<int> ParsePages(string strPages)
    {
        var pages = new List<int>();
        foreach (string entry in strPages.Split(','))
        {
            string[] range = entry.Split('-');
            int iFirst;
            if (!int.TryParse(range[0].Trim(), out iFirst))
                continue;
            int iLast = iFirst;
            if (range.Length == 2 && !int.TryParse(range[1].Trim(), out iLast))
                continue;
            for (int page = iFirst; page <= iLast; page++)
            {
                pages.Add(page);
            }
        }

        return pages;
    }
}
