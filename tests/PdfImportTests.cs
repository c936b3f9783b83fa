/*
 * Writes small, complete PDF files by hand and drives the editor's PDF paths: pages inserted as
 * pictures or as text, one page taken through the crop step, and a new document started from a
 * PDF. Each test picks an insert dropdown entry, queues the file path on console input for the
 * dialog, then clicks a PDF button. Results are read from the main text, the image parts' sizes
 * and first pixel, the pages window, and PdfDataConverter's rendering.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Assets.Converters;
using UnityEngine;
using Xunit;

/// <summary>PDF import: Insert → PDF (options, pages, one page), a new document from a PDF.</summary>
public class PdfImportTests : TestScene
{
    // Pages 200 pt wide and 100, 120, 140 pt high render at scale 2 (400x200, 400x240, 400x280), so
    // each part's 240-wide size (240x120, 240x144, 240x168) tells which page it is.
    static readonly string[] Texts = { "First page", "Second page", "Third page" };

    /// <summary>
    /// Writes a PDF of up to three pages, the count of Texts. Object 1 is the catalog and object 2
    /// the page tree. Page i is object 3 + 2i with its content stream at 4 + 2i, and the shared
    /// font comes last at 3 + 2 * pages. For 2 pages the kids are 3 and 5, the streams 4 and 6, and
    /// the font 7.
    /// </summary>
    string Pdf(int pages)
    {
        var objects = new[] { "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [" + string.Join(" ", Enumerable.Range(0, pages).Select(i => (3 + 2 * i) + " 0 R")) + "] /Count " + pages + " >>" }.ToList();
        for (int i = 0; i < pages; i++)
        {
            string content = "BT /F1 24 Tf 20 40 Td (" + Texts[i] + ") Tj ET";
            objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 200 " + (100 + 20 * i) + "] /Resources << /Font << /F1 " + (3 + 2 * pages) + " 0 R >> >> /Contents " + (4 + 2 * i) + " 0 R >>");
            // /Length counts characters, which equals bytes here because the file is written as
            // ASCII.
            objects.Add("<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream");
        }
        objects.Add("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>");
        var pdf = new StringBuilder("%PDF-1.4\n");
        // Each offset is taken just before its object is appended. ToList runs this Select at
        // once, so every object is in the builder before the xref position is read.
        var offsets = objects.Select((o, i) => { int at = pdf.Length; pdf.Append(i + 1).Append(" 0 obj\n").Append(o).Append("\nendobj\n"); return at; }).ToList();
        int xref = pdf.Length;
        // The xref table starts at object 0, the free entry with generation 65535, so its count
        // and /Size are one more than the objects.
        pdf.Append("xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n");
        foreach (int at in offsets) pdf.Append(at.ToString("D10")).Append(" 00000 n \n");
        pdf.Append("trailer\n<< /Size " + (objects.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
        // The file is named after the page count, so a second call with the same count overwrites
        // it.
        return Write(pages + ".pdf", Encoding.ASCII.GetBytes(pdf.ToString()));
    }

    string Write(string name, byte[] bytes)
    {
        string path = Path.Combine(DataFolder, name);
        File.WriteAllBytes(path, bytes);
        return path;
    }

    void OpenNewDocument(string text = "")
    {
        Run("click CreateFileButton");
        Run("type FileNameInputField Doc");
        Run("click FileOkButton");
        if (text.Length > 0) Run("type MainTextInputField \"" + text + "\"");
    }

    // The file dialog reads the path from the next input line.
    void Click(string button, string dialogAnswer)
    {
        Console.SetIn(new StringReader(dialogAnswer + "\n"));
        Run("click " + button);
    }

    string Text => Scene.MainText.text;
    static string Tag(string id) => "<sprite name=\"" + id + "\">";
    /// <summary>
    /// Single throws unless exactly one part has the id.
    /// </summary>
    AlrerixTextImageImporter.CImagePartSaved Part(string id) => Scene.Importer.GetImageParts().Single(p => p.GetIdString == id);
    /// <summary>
    /// Reads the first stored pixel of the part's 240-wide RGB565 data, where 0xFFFF is white and
    /// 0x0000 black.
    /// </summary>
    static ushort Corner(AlrerixTextImageImporter.CImagePartSaved part) => BitConverter.ToUInt16(part.rawImage_PartData240_Width, 0);

    [Fact]
    public void PagesAsPicturesPlacesEveryPageFirstPageFirst()
    {
        OpenNewDocument();
        Run("set Dropdown[InsertDropdown].value 3");
        Click("PdfImagesButton", Pdf(3));
        Assert.Equal("1 - 3", Scene.PdfPages.pagesInputField.text);
        Run("click PdfPagesOkButton");
        Run("wait 2");

        // Pages go in last to first at the caret, so the last part made (page 1) comes first.
        Assert.Equal(Tag("04") + Tag("03") + Tag("02"), Text);
        // Page 1 (100 pt, rendered 400x200) scales to 240x120 and page 3 (140 pt) to 240x168. Page
        // 3's C size, 720x504, is three times that.
        Assert.Equal(new Vector2(240, 120), Part("04").fImagePartSize240);
        Assert.Equal(new Vector2(240, 168), Part("02").fImagePartSize240);
        Assert.Equal(new Vector2(720, 504), Part("02").fImagePartSizeC);
        // A white first pixel means pages inserted as pictures are not inverted.
        Assert.Equal(0xFFFF, Corner(Part("04")));
        Assert.False(Scene.Find("PdfPagesChooseWindow").activeSelf);
    }

    [Fact]
    public void PagesAsTextGoInAtTheCaret()
    {
        OpenNewDocument("Hello world");
        Run("caret MainTextInputField 5");
        Run("set Dropdown[InsertDropdown].value 3");
        Click("PdfTextButton", Pdf(2));
        Run("type PdfPagesInputField 2");
        Run("click PdfPagesOkButton");

        // Caret 5 sits after Hello. The page text goes in after a line break, and the space before
        // world stays after it.
        Assert.Equal("Hello" + Environment.NewLine + "Second page world", Text);
        Assert.False(Scene.Find("PdfPagesChooseWindow").activeSelf);
    }

    [Fact]
    public void OnePageNegativeGoesThroughCropAndScale()
    {
        OpenNewDocument();
        Run("set Dropdown[InsertDropdown].value 4");
        Click("PdfOnePageButton", Pdf(2));
        Run("type PdfPageInputField 2");
        Run("click PdfPageOkButton");
        // A single page goes on to the same crop and accept steps as a picture.
        Assert.True(Scene.Find("TopToolbarCrop").activeSelf);
        Run("click CropButton");
        Run("click AcceptImageButton");
        Run("wait 2");
        Run("click ImageButtons02/EditImageButton");

        Assert.Equal(Tag("02"), Text);
        Assert.Equal(new Vector2(240, 144), Part("02").fImagePartSize240);
        // The negative path inverts the page.
        Assert.Equal(0x0000, Corner(Part("02")));   // white paper inverted
    }

    [Fact]
    public void NewDocumentFromPdfOpensAndStartsTheImport()
    {
        Run("click ImportPdfButton");
        Run("type PdfFileNameInputField FromPdf");
        Run("click PdfFileOkButton");
        Assert.True(Scene.EditWindow.activeInHierarchy);
        Assert.True(File.Exists(Path.Combine(MainDir, "MainDirectory", "FromPdf_ALL", "FromPdf.dravDoc")));
        Click("PdfTextButton", Pdf(2));
        Run("click PdfPagesOkButton");

        // With no page list typed, both pages are taken, joined with no separator after one
        // leading line break.
        Assert.Equal(Environment.NewLine + "First pageSecond page", Text);
    }

    [Fact]
    public void AFileThatIsNoPdfIsLoggedAndTheEditorGoesOn()
    {
        OpenNewDocument("Kept");
        Run("set Dropdown[InsertDropdown].value 3");
        Click("PdfTextButton", Write("not.pdf", Encoding.ASCII.GetBytes("plain text, no PDF")));

        // Exactly one InvalidPdfDocumentException is recorded. The pages window stays closed and
        // the text is unchanged; the second import then works as usual.
        Assert.IsType<InvalidPdfDocumentException>(Assert.Single(StandIn.Exceptions));
        StandIn.Exceptions.Clear();
        Assert.False(Scene.Find("PdfPagesChooseWindow").activeSelf);
        Assert.Equal("Kept", Text);

        Run("caret MainTextInputField 4");
        Run("set Dropdown[InsertDropdown].value 3");
        Click("PdfTextButton", Pdf(2));
        Run("type PdfPagesInputField 1");
        Run("click PdfPagesOkButton");
        Assert.Equal("Kept" + Environment.NewLine + "First page", Text);
    }

    /// <summary>
    /// Ranges keep the typed order. A range running downward gives nothing. An entry with a
    /// non-number, even at one end of a range, is dropped whole. Even an empty pick still inserts
    /// the line break.
    /// </summary>
    [Theory]
    [InlineData("1 - 3", "First pageSecond pageThird page")]
    [InlineData("3, 1", "Third pageFirst page")]
    [InlineData("2-3,1", "Second pageThird pageFirst page")]
    [InlineData("2 - 9, 0, -1", "Second pageThird page")]   // past the end and below 1: skipped
    [InlineData("x, 3 - y, 2", "Second page")]              // not numbers: skipped
    [InlineData("3 - 1", "")]
    public void PageListsPickThePages(string pages, string text)
    {
        OpenNewDocument();
        Run("set Dropdown[InsertDropdown].value 3");
        Click("PdfTextButton", Pdf(3));
        Run("type PdfPagesInputField \"" + pages + "\"");
        Run("click PdfPagesOkButton");

        Assert.Equal(Environment.NewLine + text, Text);
    }

    [Fact]
    public void PicturesStopAtTheImagesLimitCountingThoseInTheDocument()
    {
        OpenNewDocument();
        // The limit counts parts already in the document. After the two-page import, the second
        // one, asked for pages 7 and 1 to 3, still leaves three parts in all.
        Scene.Importer.ImagesLimit = 3;
        Run("set Dropdown[InsertDropdown].value 3");
        Click("PdfImagesButton", Pdf(2));
        Run("click PdfPagesOkButton");
        Run("set Dropdown[InsertDropdown].value 3");
        Click("PdfImagesButton", Pdf(3));
        Run("type PdfPagesInputField \"7, 1 - 3\"");
        Run("click PdfPagesOkButton");
        Run("wait 2");

        Assert.Equal(3, Scene.Importer.GetImageParts().Count);
        // Counts the sprite tags by splitting the text on their opening.
        Assert.Equal(3, Text.Split("<sprite").Length - 1);
        Assert.False(Scene.Find("PdfPagesChooseWindow").activeSelf);
    }

    [Fact]
    public void CancelClosesThePagesWindowWithoutImporting()
    {
        OpenNewDocument();
        Run("set Dropdown[InsertDropdown].value 3");
        Click("PdfImagesButton", Pdf(2));
        Run("click PdfPagesCancelButton");

        Assert.False(Scene.Find("PdfPagesChooseWindow").activeSelf);
        Assert.Equal("", Text);
        Assert.Empty(Scene.Importer.GetImageParts());
    }

    [Fact]
    public void InversionFlipsEveryColourAndMakesItOpaque()
    {
        byte[] bytes = File.ReadAllBytes(Pdf(1));
        using (var plain = new PdfDataConverter(bytes))
        using (var inverted = new PdfDataConverter(bytes))
        {
            var p = plain.ConvertPdfPageToTexture2D(0).GetPixels32();
            // The second argument asks for the inverted rendering. Both converters read the same
            // bytes, so their pixels line up one for one.
            var n = inverted.ConvertPdfPageToTexture2D(0, true).GetPixels32();
            Assert.Equal(p.Length, n.Length);
            // A dark pixel shows the page is not blank, so the loop checks text as well as paper.
            Assert.Contains(p, c => c.r < 128);   // the text is there
            for (int i = 0; i < p.Length; i++)
                Assert.Equal(new Color32((byte)(255 - p[i].r), (byte)(255 - p[i].g), (byte)(255 - p[i].b), 255), n[i]);
        }
    }
}
