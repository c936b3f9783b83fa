using Assets.Converters;
using UnityEngine.UI;

/// <summary>
/// A window that asks which PDF pages to import; the importer fills it before showing it.
/// </summary>
public interface IPdfChooseWindow
{
    bool Negative { get; set; }
    bool IsText { get; set; }
    AlrerixTextImageImporter AlrerixTextImageImporter { get; set; }
    int NumberOfPages { get; set; }
    PdfDataConverter PdfDataConverter { get; set; }

    /// <summary>
    /// The pages field, prefilled with "1 - N"; null when the window has none.
    /// </summary>
    InputField PagesTextProvider { get; }
}
