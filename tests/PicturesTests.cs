/*
 * Drives the picture workflow. A file is picked through a dialog fed from console input, then
 * cropped, scaled and accepted. Its place is approved from the part's buttons, which puts a sprite
 * tag at the caret. Test pictures come as PNG through Texture2D or JPG through StbImageWriteSharp,
 * with the same colour layout, so stored RGB565 pixels and sprite sheets can be checked by
 * position. The tests also cover cancelling, moving, deleting, slot and id choice, stored sizes,
 * and saving then reopening a document.
 */
using System;
using System.IO;
using System.Linq;
using StbImageWriteSharp;
using UnityEngine;
using Xunit;

/// <summary>Pictures: insert (dialog, 240, clipboard), crop, scale, place, move, delete, save, open.</summary>
public class PicturesTests : TestScene
{
    const string Doc = "Hello world.";

    // Top half: a green band over the left quarter, red beside it; bottom half blue.
    static Color At(int x, int y, int w, int h) => y < h / 2 ? (x < w / 4 ? Color.green : Color.red) : new Color(0f, 0f, 1f, 1f);

    /// <summary>
    /// Both formats count y from the top. The JPG branch fills interleaved RGB bytes top row first:
    /// i / 3 is the pixel and i % 3 the channel. The PNG branch flips y because Texture2D row 0 is
    /// the bottom.
    /// </summary>
    string Picture(string name, int w, int h)
    {
        string path = Path.Combine(DataFolder, name);
        if (name.EndsWith(".jpg"))
        {
            var rgb = new byte[w * h * 3];
            for (int i = 0; i < w * h * 3; i++) { Color c = At(i / 3 % w, i / 3 / w, w, h); rgb[i] = (byte)(new[] { c.r, c.g, c.b }[i % 3] * 255); }
            // JPG at quality 95 is lossy, so checks on JPG pixels allow some slack.
            using (var f = File.Create(path)) new ImageWriter().WriteJpg(rgb, w, h, ColorComponents.RedGreenBlue, f, 95);
            return path;
        }
        var tex = new Texture2D(w, h);
        for (int y = 0; y < h; y++) for (int x = 0; x < w; x++) tex.SetPixel(x, h - 1 - y, At(x, y, w, h));
        File.WriteAllBytes(path, tex.EncodeToPNG());
        return path;
    }

    void OpenNewDocument()
    {
        Run("click CreateFileButton");
        Run("type FileNameInputField Pics");
        Run("click FileOkButton");
        Run("type MainTextInputField \"" + Doc + "\"");
    }

    // Insert → Image (or the 240 button); the file dialog reads the path from the next input line.
    void Import(string path, bool w240 = false)
    {
        Console.SetIn(new StringReader(path + "\n"));
        Run(w240 ? "click InsertImage240Button" : "set Dropdown[InsertDropdown].value 1");
    }

    /// <summary>
    /// Crops nothing away, accepts the part and approves its place. The returned part is the one
    /// read before approval.
    /// </summary>
    AlrerixTextImageImporter.CImagePartSaved Place(string path, int caret)
    {
        Run("caret MainTextInputField " + caret);
        Import(path);
        Run("click CropButton");
        Run("click AcceptImageButton");
        var part = Scene.Importer.CurrentEditingImagePart;
        Run("click ImageButtons" + part.GetIdString + "/EditImageButton");
        return part;
    }

    // In the scaling step the first right-button release starts the rectangle (240 wide), the next ends it.
    AlrerixTextImageImporter.CImagePartSaved Choose240(string path)
    {
        Import(path, true);
        Run("click CropButton");
        Run("mouse 700 600 1");
        Run("mouse 860 440 1");
        return Scene.Importer.CurrentEditingImagePart;
    }

    string Text => Scene.MainText.text;
    Transform Child(string path) => Scene.EditWindow.transform.Find(path);
    static string Tag(string id) => "<sprite name=\"" + id + "\">";
    /// <summary>
    /// Pixel i of raw RGB565 data starts at byte 2i.
    /// </summary>
    static ushort Px(byte[] raw, int i) => BitConverter.ToUInt16(raw, i * 2);

    /// <summary>
    /// Save and quit are enabled at full alpha outside picture editing and disabled at alpha 0.5
    /// during it.
    /// </summary>
    void AssertEditingButtons(bool on)
    {
        var im = Scene.Importer;
        foreach (var b in new[] { im.saveDocumentBtn, im.quitBtn }) Assert.Equal(on, b.enabled);
        foreach (var i in new[] { im.saveDocumentBtnImg, im.quitBtnImg }) Assert.Equal(on ? 1f : 0.5f, i.color.a);
        // Save to watch is back only with a watch (the uploader dims it again without one).
        if (!on) Assert.False(im.saveToWatchBtn.enabled || im.saveToWatchBtnImg.color.a > 0.5f);
    }

    [Fact]
    public void PictureFromComputerIsCroppedScaledAndPlacedAtTheCaret()
    {
        OpenNewDocument();
        Run("caret MainTextInputField 6");
        Import(Picture("wide.png", 600, 400));
        AssertEditingButtons(false);
        // Zoom in the selecting step: 0.25 shows the picture at 0.6 of its size.
        Scene.Importer.loadedImageZoomSlider.value = 0.25f;
        Assert.Equal(360f, Scene.Importer.loadedImageContent.sizeDelta.x, 3);
        Scene.ImageCropper.SetSelection(0, 200, 300, 200); // the top-left quarter
        Run("click CropButton");
        Run("set Slider[ZoomSlider].value 0.25");
        Assert.Equal(120f, Scene.Importer.CurrentEditingImagePart.fImagePartSize240.y, 3);
        Run("click AcceptImageButton");
        AssertEditingButtons(true);
        var part = Scene.Importer.CurrentEditingImagePart;
        // The 300x200 selection at width 240 is 240x160, and C is three times that.
        Assert.Equal(new Vector2(240f, 160f), part.fImagePartSize240);
        Assert.Equal(new Vector2(720f, 480f), part.fImagePartSizeC);
        Assert.Equal(Doc, Text);
        // imageEditing stays on from accept until the place is approved. Then the tag appears
        // after Hello and a bar item exists.
        Assert.True(Scene.EditorMenu.imageEditing);
        Run("click ImageButtons02/EditImageButton");
        Assert.Equal("Hello " + Tag("02") + "world.", Text);
        Assert.False(Scene.EditorMenu.imageEditing);
        Assert.NotNull(Child("ImageBar/ImageBarItem02"));
    }

    [Fact]
    public void Picture240IsChosenWithTheRightMouseButtonAndStoredOnlyAt240()
    {
        OpenNewDocument();
        var part = Choose240(Picture("small.jpg", 320, 200));
        Assert.Equal(Vector2.zero, part.fImagePartStartPos);
        Assert.Equal(new Vector2(240f, 160f), part.fImagePartSize240);
        Run("click AcceptImageButton");
        // Only the 240 data is kept; neither A nor C is stored.
        Assert.Null(part.rawImage_PartDataA_Lowest);
        Assert.Null(part.rawImage_PartDataC);
        Assert.Equal(240 * 160 * 2, part.rawImage_PartData240_Width.Length);
        // The top-left pixel is green. Red (bits 11 to 15) is under 4 of 31 and green (bits 5 to
        // 10) above 56 of 63, which leaves room for JPG loss.
        Assert.True(Px(part.rawImage_PartData240_Width, 0) >> 11 < 4 && (Px(part.rawImage_PartData240_Width, 0) >> 5 & 63) > 56);
        Run("click ImageButtons02/EditImageButton");
        Assert.Equal(Tag("02") + Doc, Text);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ClipboardPictureIsReadFromItsFileOrIsThePlaceholder(bool present)
    {
        OpenNewDocument();
        string file = Application.persistentDataPath + "\\clipboardImage.png";
        if (present) File.Copy(Picture("clip.png", 300, 100), file); else File.Delete(file);
        Run("set Dropdown[InsertDropdown].value 2");
        File.Delete(file); // read already; it lies beside the data folder
        AssertEditingButtons(false);
        // With the file present, its 300x100 picture is loaded and scales to 240x80. Without it, a
        // placeholder 2 pixels wide is used and ends at 240x240.
        Assert.Equal(present ? 300 : 2, Scene.Importer.loadedImageFromPC.texture.width);
        Run("click CropButton");
        Run("click AcceptImageButton");
        Assert.Equal(new Vector2(240f, present ? 80f : 240f), Scene.Importer.CurrentEditingImagePart.fImagePartSize240);
        Run("click ImageButtons02/EditImageButton");
        Assert.Equal(Tag("02") + Doc, Text);
        AssertEditingButtons(true);
    }

    [Theory]
    [InlineData("dialog")]
    [InlineData("crop")]
    [InlineData("scale")]
    [InlineData("place")]
    public void CancelAtAnyStepLeavesTheDocumentAsItWas(string step)
    {
        OpenNewDocument();
        // The dialog case imports an empty path. Crop and scale cancel at their own buttons, and
        // place accepts and then deletes the part from its buttons.
        Import(step == "dialog" ? "" : Picture("wide.png", 600, 400));
        if (step == "crop") Run("click CancelCropButton");
        if (step != "dialog" && step != "crop") Run("click CropButton");
        if (step == "scale") Run("click CancelImageButton");
        if (step == "place")
        {
            Run("click AcceptImageButton");
            Run("click ImageButtons02/DeleteImageButton");
            Assert.Null(Child("ImageButtonsBar/ImageButtons02"));
        }
        Assert.Equal(Doc, Text);
        Assert.Empty(Scene.Importer.GetImageParts());
        Assert.False(Scene.Importer.imagePartSelectingParent.activeSelf);
        Assert.False(Scene.ImageCropper.IsOpen);
        AssertEditingButtons(true);
        // The right mouse button's menu over the text is not blocked.
        Assert.False(Scene.EditorMenu.imageEditing);
    }

    [Fact]
    public void PicturesAreMovedAndDeletedFromTheirButtonsAndTheBar()
    {
        OpenNewDocument();
        string png = Picture("wide.png", 600, 400);
        // The second placement asks for caret 100, past the 12-character text, and its tag lands
        // at the end.
        Place(png, 0);
        Place(png, 100);
        Assert.Equal(Tag("02") + Doc + Tag("03"), Text);
        // Moving 02 before "world." from the bar; a cancelled move leaves 03 where it was.
        Run("caret MainTextInputField 24");
        // Each tag is 18 characters, so caret 24 is after Hello in the text that begins with 02's
        // tag. Once 02 leaves the start, it goes in right there.
        Run("click ImageBarItem02/MoveImageButton");
        Run("click ImageButtons02/EditImageButton");
        Assert.Equal("Hello " + Tag("02") + "world." + Tag("03"), Text);
        Run("caret MainTextInputField 0");
        Run("click ImageButtons03/EditImageButton");
        Run("click ImageButtons03/DeleteImageButton");
        Assert.Equal("Hello " + Tag("02") + "world." + Tag("03"), Text);
        // The two parts are in slots 0 and 1.
        Assert.Equal(new[] { 0, 1 }, Scene.Importer.GetImageParts().Select(p => p.insertImageIntoMainAtYPos));

        Run("click ImageButtons03/DeleteImageButton");
        Assert.Equal("Hello " + Tag("02") + "world.", Text);
        Run("click ImageBarItem02/DeleteImageButton");
        Assert.Equal(Doc, Text);
        Assert.Empty(Scene.Importer.GetImageParts());
        Assert.Null(Child("ImageButtonsBar/ImageButtons02"));
        Assert.Null(Child("ImageBar/ImageBarItem02"));
    }

    [Fact]
    public void SavedPartsAreReadBackAndShownAtTheViewsSize()
    {
        OpenNewDocument();
        var wide = Place(Picture("wide.png", 600, 400), 0);
        Choose240(Picture("small.jpg", 320, 200));
        Run("click AcceptImageButton");
        Run("click ImageButtons03/EditImageButton");
        string text = Text;
        Run("click SaveButton");
        Run("click QuitButton");
        string dir = Path.Combine(MainDir, "MainDirectory", "Pics_ALL");
        // 68 bytes of sizes, lengths and slot, then RGB565: 02 at 240, A, B and C; 03 at 240 only.
        Assert.Equal(68 + 2 * (240 * 160 * 2 + 480 * 320 + 720 * 480), new FileInfo(Path.Combine(dir, "02.dravDoc_Img")).Length);
        Assert.Equal(68 + 2 * 240 * 160, new FileInfo(Path.Combine(dir, "03.dravDoc_Img")).Length);

        // Reopening from the file list restores the same text and C data, and 03 again has no B
        // data.
        Run("click Pics/EditButton");
        Assert.Equal(text, Text);
        var parts = Scene.Importer.GetImageParts().OrderBy(p => p.Id).ToList();
        Assert.Equal(wide.rawImage_PartDataC, parts[0].rawImage_PartDataC);
        Assert.Equal(new Vector2(240f, 160f), parts[1].fImagePartSize240);
        Assert.Null(parts[1].rawImage_PartDataB);
        // Editor view: 02 at C (720), 03 at 240; watch view: both at 240.
        Assert.Equal(720, Scene.MainText.textComponent.spriteAsset.spriteSheet.width);
        Run("click WatchViewButton");
        // In the watch view the sheet is 240 wide and 320 high, the two parts' 160-pixel heights
        // together.
        Assert.Equal(240, Scene.MainText.textComponent.spriteAsset.spriteSheet.width);
        Assert.Equal(320, Scene.MainText.textComponent.spriteAsset.spriteSheet.height);
    }

    [Theory]
    [InlineData(240, 0, 0, 0)]
    [InlineData(300, 240, 480, 720)]
    [InlineData(1000, 240, 480, 960)]
    [InlineData(1500, 480, 960, 1680)]
    public void PartsGetThe240WidthAndThreeSnappedLargerOnes(int width, int a, int b, int c)
    {
        OpenNewDocument();
        var part = Place(Picture("w.png", width, 20), 0);
        // The 240 height is 20 * 240 / width rounded, so 1000 gives 4.8, rounded to 5. A part only
        // 240 wide gets no A, B or C sizes and no C data.
        Assert.Equal(new Vector2(240f, (float)Math.Round(20.0 * 240 / width)), part.fImagePartSize240);
        Assert.Equal(new float[] { a, b, c }, new[] { part.fImagePartSizeA_Lowest, part.fImagePartSizeB, part.fImagePartSizeC }.Select(v => v.x));
        Assert.Equal(c == 0, part.rawImage_PartDataC == null);
    }

    [Fact]
    public void PartIsStoredTopRowFirstAndItsSpriteShowsItUpright()
    {
        OpenNewDocument();
        var part = Place(Picture("p.png", 240, 100), 0);
        byte[] raw = part.rawImage_PartData240_Width;
        // Pixel 0 is green and pixel 239 red, both in the top row, while 240 * 99 starts the last
        // row, which is blue; rows are stored top first.
        Assert.Equal(new ushort[] { 0x07E0, 0xF800, 0x001F }, new[] { Px(raw, 0), Px(raw, 239), Px(raw, 240 * 99) });
        var sheet = (Texture2D)Scene.MainText.textComponent.spriteAsset.spriteSheet;
        // The sprite sheet has row 0 at the bottom, so the green top-left pixel is at y 99.
        Assert.Equal(Color.green, sheet.GetPixel(0, 99));
        Assert.Equal(new Color(0f, 0f, 1f, 1f), sheet.GetPixel(0, 0));
    }

    [Fact]
    public void NewPartTakesTheLowestFreeSlotUntilPlaced()
    {
        OpenNewDocument();
        string png = Picture("s.png", 240, 20);
        var first = Place(png, 0);
        var second = Place(png, 0);
        // Slots are set by hand to 0 and 2, so 1 is the lowest free one.
        first.insertImageIntoMainAtYPos = 0;
        second.insertImageIntoMainAtYPos = 2;
        Import(png);
        Run("click CropButton");
        Run("click AcceptImageButton");
        Assert.Equal(1, Scene.Importer.CurrentEditingImagePart.insertImageIntoMainAtYPos);
    }

    [Theory]
    [InlineData("02", 4)]
    [InlineData("03", 3)]
    public void NewIdIsOneAboveTheHighestLeft(string deleted, int newId)
    {
        OpenNewDocument();
        string png = Picture("s.png", 240, 20);
        Place(png, 0);
        Place(png, 0);
        // With 02 and 03 placed, deleting 02 leaves 03 and the next id is 4. Deleting 03 leaves 02
        // and the next id is 3.
        Run("click ImageButtons" + deleted + "/DeleteImageButton");
        Import(png);
        Assert.Equal(newId, Scene.Importer.CurrentEditingImagePart.Id);
        Run("click CancelCropButton");
    }
}
