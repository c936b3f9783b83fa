/*
 * Checks two pointer effects, one timed pulse and the BMP-to-texture conversion by driving the
 * scene through Run commands and then reading component state. The tilt and picture-view tests
 * first open a new document named Fx. The spinner test steps frames itself through
 * StandIn.RunFrame. The BMP test builds a BMPImage by hand and needs no scene.
 */
using System;
using System.IO;
using System.Reflection;
using TELVOZO.Image.BMP;
using UnityEngine;
using Xunit;

/// <summary>Pointer effects (TiltWindow, AnimScale, ImageModesDisabler) and BMPImage.ToTexture2D.</summary>
public class EffectsTests : TestScene
{
    /// <summary>
    /// Goes through the create-file dialog (button, name, OK) so the editor is open on an empty
    /// document named Fx.
    /// </summary>
    void OpenNewDocument()
    {
        Run("click CreateFileButton");
        Run("type FileNameInputField Fx");
        Run("click FileOkButton");
    }

    /// <summary>
    /// Each row is a pointer position on a 1920x1080 screen and the expected tilt. The centre gives
    /// none, and the left edge at mid-height gives y -5. A point far outside the screen is held at
    /// the same full (-3, 5) tilt as the corner rather than growing.
    /// </summary>
    [Theory]
    [InlineData(1920f, 1080f, -3f, 5f)]   // top right: the full tilt of range (5, 3)
    [InlineData(0f, 540f, 0f, -5f)]
    [InlineData(960f, 540f, 0f, 0f)]      // the screen's centre: no tilt
    [InlineData(5000f, -2000f, 3f, 5f)]   // off the screen: held at the full tilt
    public void ColourPickerWindowTiltsWithThePointer(float x, float y, float tiltX, float tiltY)
    {
        OpenNewDocument();
        Run("click TextColorButton");
        var picker = Scene.ColorPicker.gameObject;
        Assert.True(picker.activeInHierarchy);
        Assert.NotNull(picker.GetComponent<TiltWindow>());
        Run("mouse " + x + " " + y);
        Run("wait 2");
        // Quaternion components are compared to three decimals instead of eulerAngles, which Unity
        // reports in 0..360, so a tilt of -3 would read back as 357.
        Quaternion q = picker.transform.localRotation, want = Quaternion.Euler(tiltX, tiltY, 0f);
        Assert.Equal(want.x, q.x, 3);
        Assert.Equal(want.y, q.y, 3);
        Assert.Equal(want.z, q.z, 3);
        Assert.Equal(want.w, q.w, 3);
    }

    [Fact]
    public void PleaseWaitSpinnerPulsesBetween07And1()
    {
        var spinner = Scene.Renderer.pleaseWaitCanvas.transform.Find("Spinner");
        Assert.NotNull(spinner.GetComponent<AnimScale>());
        Scene.Renderer.pleaseWaitCanvas.SetActive(true);
        // min starts above and max below the expected range, so the first frame sets both.
        float min = 2f, max = 0f;
        // One period of sin(Time.time) and a little more.
        for (int f = 0; f < 400; f++)
        {
            StandIn.RunFrame();
            Vector3 s = spinner.localScale;
            Assert.Equal(s.x, s.y);
            Assert.Equal(s.x, s.z);
            float sin = Mathf.Sin(Time.time);
            // The expected scale is the same on all axes and equals abs(0.7 * sign(sin) + 0.3 *
            // sin). Both sin 1 and sin -1 give 1.0, sin 0.5 gives 0.85, and sin just off 0 gives
            // about 0.7.
            Assert.Equal(Math.Abs(0.7f * Math.Sign(sin) + 0.3f * sin), s.x, 3);
            min = Math.Min(min, s.x);
            max = Math.Max(max, s.x);
        }
        Assert.InRange(min, 0.7f, 0.705f);
        Assert.InRange(max, 0.995f, 1f);
    }

    [Fact]
    public void PictureSelectingViewTracksThePointerOverIt()
    {
        OpenNewDocument();
        var tex = new Texture2D(300, 100);
        string path = Path.Combine(DataFolder, "p.png");
        File.WriteAllBytes(path, tex.EncodeToPNG());
        // The insert dialog reads the picture path from this input line.
        Console.SetIn(new StringReader(path + "\n"));
        Run("EditorMenu.InsertSwitch 1");
        var disabler = Scene.Importer.imagePartSelectingParent.GetComponent<ImageModesDisabler>();
        Assert.True(disabler.gameObject.activeInHierarchy);
        // blockMouseOver is private, so it is read through reflection.
        var over = typeof(ImageModesDisabler).GetField("blockMouseOver", BindingFlags.NonPublic | BindingFlags.Instance);
        Assert.False((bool)over.GetValue(disabler));
        // The view spans x 360..1360, y 30..930 on the screen.
        Run("mouse 860 480");
        Assert.True((bool)over.GetValue(disabler));
        Run("mouse 100 100");
        Assert.False((bool)over.GetValue(disabler));
        // A point just inside the lower-right corner of the view still counts as over it.
        Run("mouse 1350 920");
        Assert.True((bool)over.GetValue(disabler));
    }

    [Fact]
    public void BmpImageGivesATextureOfItsPixels()
    {
        var pixels = new[]
        {
            new Color32(255, 0, 0, 255), new Color32(0, 255, 0, 255), new Color32(0, 0, 255, 255),
            new Color32(10, 20, 30, 255), new Color32(40, 50, 60, 128), new Color32(255, 255, 255, 0),
        };
        // A negative height (rows top-down in the file) still gives a texture of its magnitude.
        var bmp = new BMPImage
        {
            header = new BMPFileHeader { magic = 0x4D42, offset = 54 },
            info = new BitmapInfoHeader { width = 3, height = -2, nBitsPerPixel = 32, compressionMethod = BMPComressionMode.BI_RGB },
            imageData = pixels,
        };
        Texture2D tex = bmp.ToTexture2D();
        Assert.Equal((3, 2), (tex.width, tex.height));
        Assert.Equal(pixels, tex.GetPixels32());
        // Index 5 of imageData is x 2, y 1 (1 * 3 + 2), so the data fills the texture row by row
        // from row 0. The zero alpha of that pixel is kept.
        Assert.Equal((Color)pixels[5], tex.GetPixel(2, 1));
    }
}
