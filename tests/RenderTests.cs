/*
 * Checks what a save writes for the watch under MainDirectory/<doc>_ALL/<doc>. 01.dkb holds one
 * 240x240 RGB565 page after another, a .dkl strip file is written per picture and size (a, b, c),
 * and info.txt holds contents marks and zoom lines for picture tags. Documents come from typed
 * lines, and pictures from colour functions placed through the insert, crop, accept and approve
 * steps. Other tests watch the progress bar, the please-wait canvas and the preview over frames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Pages for the watch: 01.dkb, the pictures' .dkl strips, info.txt, the progress bar and the preview.</summary>
public class RenderTests : TestScene
{
    /// <summary>
    /// Pure red, green and blue in RGB565.
    /// </summary>
    const ushort Red = 0xF800, Green = 0x07E0, Blue = 0x001F;

    string Dir(string doc) => Path.Combine(MainDir, "MainDirectory", doc + "_ALL", doc);
    string[] Info(string doc) => File.ReadAllLines(Path.Combine(Dir(doc), "info.txt"));
    static string Lines(int n) => string.Join("\\n", Enumerable.Range(1, n).Select(i => "Line " + i));

    void OpenNewDocument(string name, string text)
    {
        Run("click CreateFileButton");
        Run("type FileNameInputField " + name);
        Run("click FileOkButton");
        Run("type MainTextInputField \"" + text + "\"");
    }

    // A PNG, top row first as seen: colour(x, y) with y counted from the top.
    string Picture(string name, int w, int h, Func<int, int, Color> colour)
    {
        var tex = new Texture2D(w, h);
        for (int y = 0; y < h; y++) for (int x = 0; x < w; x++) tex.SetPixel(x, h - 1 - y, colour(x, y));
        string path = Path.Combine(DataFolder, name);
        File.WriteAllBytes(path, tex.EncodeToPNG());
        return path;
    }

    // Insert → Image (the dialog reads the path), Crop, Accept, then approve its place at the caret.
    void Place(string path, int caret)
    {
        Run("caret MainTextInputField " + caret);
        Console.SetIn(new StringReader(path + "\n"));
        Run("EditorMenu.InsertSwitch 1");
        Run("click CropButton");
        Run("click AcceptImageButton");
        // Approves the place of the part just accepted, using its id to find its buttons.
        Run("click ImageButtons" + Scene.Importer.CurrentEditingImagePart.GetIdString + "/EditImageButton");
    }

    // Left of x 250 red, else green, over the top half; the bottom half blue.
    string Coded() => Picture("coded.png", 600, 100, (x, y) => y < 50 ? (x < 250 ? Color.red : Color.green) : new Color(0f, 0f, 1f, 1f));

    void TwoPictures()
    {
        // The first picture's tag starts at 6, where the cut test below selects it. The green
        // picture goes at the very end.
        OpenNewDocument("Pics", "Above\\n\\nMiddle\\n\\nBelow");
        Place(Coded(), 6);
        Place(Picture("green.png", 480, 60, (x, y) => Color.green), Scene.MainText.text.Length);
    }

    static byte[] Dkl(string path, out int w, out int h)
    {
        byte[] d = File.ReadAllBytes(path);
        // Width and height are stored big-endian in the first four bytes, so 720 is 0x02 0xD0.
        w = d[0] * 256 + d[1];
        h = d[2] * 256 + d[3];
        return d;
    }

    // Pixel v of row y of strip s: strips 240 wide, each whole before the next, RGB565 little-endian.
    static ushort Px(byte[] dkl, int h, int s, int y, int v) => BitConverter.ToUInt16(dkl, 4 + 2 * (s * h * 240 + y * 240 + v));

    [Theory]
    [InlineData("save", true, false, false)]
    [InlineData("back", true, false, false)]
    [InlineData("paste", false, true, true)]
    [InlineData("rename", false, true, false)]
    [InlineData("tag", false, true, true)]
    public void RunsShowTheProgressBarOrThePleaseWaitCanvas(string run, bool bar, bool wait, bool rendered)
    {
        // 25 lines make three pages.
        OpenNewDocument("Doc", Lines(25));
        if (run == "rename")
        {
            Scene.EditorMenu.FileSwitch(3);
            Run("type RenameEditorFileNameInputField New");
        }
        var slider = new List<float>();
        bool barSeen = false, waitSeen = false;
        switch (run)
        {
            case "save": Scene.Find("SaveButton").GetComponent<Button>().onClick.Invoke(); break;
            case "back": Scene.EditorMenu.FileSwitch(1); break;
            case "paste":
                GUIUtility.systemCopyBuffer = new string('x', 501);
                Scene.EditorMenu.EditSwitch(3);
                break;
            case "rename": Scene.Find("RenameEditorOkButton").GetComponent<Button>().onClick.Invoke(); break;
            case "tag": Scene.Renderer.GenerateImages(Scene.Office.currentEditingFile, false, false, true); break;
        }
        // Runs 150 frames, noting whether the bar or the canvas ever shows, and each new slider
        // value while the bar is up.
        for (int f = 0; f < 150; f++)
        {
            StandIn.RunFrame();
            if (Scene.ProgressBar.uiProgressObj.activeSelf)
            {
                barSeen = true;
                Assert.True(Scene.ProgressBar.textGeneratingImages.gameObject.activeSelf);
                Assert.False(Scene.ProgressBar.textUploadingToWatch.gameObject.activeSelf);
                if (slider.Count == 0 || slider.Last() != Scene.ProgressBar.progressSlider.value) slider.Add(Scene.ProgressBar.progressSlider.value);
            }
            waitSeen |= Scene.Renderer.pleaseWaitCanvas.activeSelf;
        }
        Assert.Equal(bar, barSeen);
        Assert.Equal(wait, waitSeen);
        Assert.Equal(rendered, AlrerixImageRenderer.isRendered);
        Assert.False(Scene.ProgressBar.uiProgressObj.activeSelf);
        if (bar)
        {
            // It fills: a sixth (half a page of three) first, then page by page up to full.
            Assert.Equal(1f / 6f, slider[0], 3);
            Assert.Equal(slider.OrderBy(v => v), slider);
            Assert.Equal(1f, slider.Last());
        }
        // Whatever ran, 01.dkb holds three 240x240 pages at two bytes a pixel, 345600 bytes. After
        // a rename the file sits under the new name.
        Assert.Equal(3 * 240 * 240 * 2, new FileInfo(Path.Combine(Dir(run == "rename" ? "New" : "Doc"), "01.dkb")).Length);
    }

    /// <summary>
    /// Ten lines fit one page, while 11 need two and 25 need three.
    /// </summary>
    [Theory]
    [InlineData(1, 1)]
    [InlineData(10, 1)]
    [InlineData(11, 2)]
    [InlineData(25, 3)]
    public void PagesFileHoldsEveryPageAndThePreviewFollows(int lines, int pages)
    {
        OpenNewDocument("Doc", Lines(lines));
        Assert.Equal(pages, Scene.RenderText.textComponent.textInfo.pageCount);
        Run("click SaveButton");
        byte[] dkb = File.ReadAllBytes(Path.Combine(Dir("Doc"), "01.dkb"));
        Assert.Equal(pages * 240 * 240 * 2, dkb.Length);
        // The render texture is a plain target: its pixels stay as cleared.
        Assert.All(dkb, b => Assert.Equal(0, b));
        Assert.Equal(new[] { "[Zoom]" }, Info("Doc"));
        // OnImageBytesGenerated: the preview shows all the pages, the scroll content as high.
        Assert.Equal(240, Scene.Preview.previewImage.texture.width);
        // The preview is 240 wide and 240 high per page, and the scroll content is as high.
        Assert.Equal(pages * 240, Scene.Preview.previewImage.texture.height);
        Assert.Equal(pages * 240f, Scene.Preview.scrollViewContentRect.sizeDelta.y);
    }

    [Fact]
    public void InfoListsTheMarksBeforeTheZoomLines()
    {
        OpenNewDocument("Doc", "Intro text\\n" + Lines(10) + "\\nlater");
        Run("select MainTextInputField 0 5");
        Run("click AddToContentsButton");
        Run("type TocCaptionInputField Intro");
        Run("click TocAddOkButton");
        Run("click SaveButton");
        // The selected Intro becomes a [Content] entry with its caption and 0 before [Zoom], which
        // stays empty without pictures.
        Assert.Equal(new[] { "[Content]", "Intro;0", "[Zoom]" }, Info("Doc"));
    }

    [Fact]
    public void EachPictureGetsThreeStripFilesAndAZoomLineTopToBottom()
    {
        TwoPictures();
        Run("click SaveButton");
        // 600x100 gives A 240x40, B 480x80, C 720x120; 480x60 gives 240x30, 480x60, 720x90:
        // 2*(width/240)-1 strips overlapping by 120.
        var sizes = new Dictionary<string, (int w, int h, int strips)>
        {
            ["02a"] = (240, 40, 1), ["02b"] = (480, 80, 3), ["02c"] = (720, 120, 5),
            ["03a"] = (240, 30, 1), ["03b"] = (480, 60, 3), ["03c"] = (720, 90, 5),
        };
        foreach (var kv in sizes)
        {
            byte[] d = Dkl(Path.Combine(Dir("Pics"), kv.Key + ".dkl"), out int w, out int h);
            Assert.Equal((kv.Value.w, kv.Value.h), (w, h));
            // A file is 4 header bytes plus strips * 240 * height * 2, so 02c is 4 + 5 * 240 * 120
            // * 2 = 288004.
            Assert.Equal(4 + kv.Value.strips * 240 * h * 2, d.Length);
        }
        byte[] c = Dkl(Path.Combine(Dir("Pics"), "02c.dkl"), out _, out int hc);
        // C is 1.2 times the source width and strip s starts at x 120s, so strip 2 covers C x 240
        // to 479.
        Assert.Equal(Red, Px(c, hc, 0, 0, 0));      // top row first, x 0
        Assert.Equal(Red, Px(c, hc, 2, 0, 0));      // strip 2 starts at x 240 (picture x 200)
        Assert.Equal(Green, Px(c, hc, 3, 0, 0));    // strip 3 starts at x 360 (picture x 300)
        // Pixel 239 of strip 2 is C x 479, source x about 399, which is green.
        Assert.Equal(Green, Px(c, hc, 2, 0, 239));
        Assert.Equal(Blue, Px(c, hc, 4, 119, 239)); // bottom row last
        byte[] g = Dkl(Path.Combine(Dir("Pics"), "03a.dkl"), out _, out int hg);
        Assert.Equal(Green, Px(g, hg, 0, 29, 239));
        // Each zoom line is the part id and two positions as far apart as its A height, 40 for 02
        // and 30 for 03, with the upper picture first.
        Assert.Equal(new[] { "[Zoom]", "02;24;64", "03;136;166" }, Info("Pics"));
    }

    [Fact]
    public void PicturesMovedOutOfPlacingOrderKeepTheirOwnStrips()
    {
        TwoPictures();
        // 02's tag cut from the second line and pasted after 03: 03 is now the upper one.
        Run("select MainTextInputField 6 24");
        Run("EditorMenu.EditSwitch 1");
        Run("caret MainTextInputField " + Scene.MainText.text.Length);
        Run("EditorMenu.EditSwitch 3");
        Assert.EndsWith("Below<sprite name=\"03\"><sprite name=\"02\">", Scene.MainText.text);
        Run("click SaveButton");
        // 03 now comes first, and its range ends at 150, where 02's begins.
        Assert.Equal(new[] { "[Zoom]", "03;120;150", "02;150;190" }, Info("Pics"));
        Dkl(Path.Combine(Dir("Pics"), "02a.dkl"), out _, out int h02);
        byte[] d03 = Dkl(Path.Combine(Dir("Pics"), "03a.dkl"), out _, out int h03);
        // The strips still come from each part: 02's are 40 high, and 03's are 30 high and green.
        Assert.Equal((40, 30), (h02, h03));
        Assert.Equal(Green, Px(d03, h03, 0, 0, 0));
    }

    [Fact]
    public void APictureTwiceInTheTextStillRenders()
    {
        OpenNewDocument("Pics", "Above\\nBelow");
        Place(Coded(), 6);
        // Selects 02's 18-character tag at 6. EditSwitch 2 leaves it there, so pasting at 0 gives
        // a second tag.
        Run("select MainTextInputField 6 24");
        Run("EditorMenu.EditSwitch 2");
        Run("caret MainTextInputField 0");
        Run("EditorMenu.EditSwitch 3");
        Run("click SaveButton");
        Assert.Equal(new[] { "[Zoom]", "02;0;40", "02;64;104" }, Info("Pics"));
        Assert.True(File.Exists(Path.Combine(Dir("Pics"), "02c.dkl")));
        Assert.False(Scene.ProgressBar.uiProgressObj.activeSelf);
    }

    [Fact]
    public void ATagWhosePictureWasDeletedIsSkipped()
    {
        OpenNewDocument("Pics", "Above\\nBelow");
        Place(Coded(), 6);
        Run("select MainTextInputField 6 24");
        Run("EditorMenu.EditSwitch 2");
        // The tag is kept on the clipboard and its picture deleted, so the tag pasted at 0 refers
        // to no part.
        Run("click ImageButtons02/DeleteImageButton");
        Run("caret MainTextInputField 0");
        Run("EditorMenu.EditSwitch 3");
        Assert.StartsWith("<sprite name=\"02\">", Scene.MainText.text);
        Run("click SaveButton");
        // Only [Zoom] heads info.txt, no strip file is written for 02, and the render still ends
        // with the bar closed.
        Assert.Equal("[Zoom]", Info("Pics")[0]);
        Assert.False(File.Exists(Path.Combine(Dir("Pics"), "02a.dkl")));
        Assert.False(Scene.ProgressBar.uiProgressObj.activeSelf);
    }
}
