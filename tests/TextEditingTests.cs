/*
 * Drives the text editor through host commands. Each test opens a new document named Letter, types
 * text into the main field, selects a range by raw character index and runs a button, dropdown,
 * key or mouse command. It then compares the raw rich-text string and the selected substring.
 * Indices count tag characters, so the expected strings show exactly where tags are inserted,
 * replaced, moved or removed. Some tests also read the files saved in the document's folder, to
 * check what saving writes and what reopening reads back.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Text editing and formatting in the editor, as a user reaches it from the host.</summary>
public class TextEditingTests : TestScene
{
    /// <summary>
    /// Tags count as characters: "Hello " is 0..6, "&lt;b&gt;big&lt;/b&gt;" is 6..16 and the space
    /// is 16, so the word starts at 17.
    /// </summary>
    const string Words = "Hello <b>big</b> world of many words"; // "world" is 17..22

    string Text => Scene.MainText.text;
    /// <summary>
    /// The folder where the document made by Open is expected on disk, inside the default
    /// directory.
    /// </summary>
    string DocFolder => Path.Combine(MainDir, "MainDirectory", "Letter_ALL");

    /// <summary>
    /// Every test starts here, so the edit window is open on a fresh document holding exactly the
    /// typed text.
    /// </summary>
    void Open(string text)
    {
        Run("AlrerixOfficeManager.CreateFile");
        Run("type FileNameInputField Letter");
        Run("click FileOkButton");
        Run("type MainTextInputField " + text);
    }

    /// <summary>
    /// Start and end pass through as given, so a start above the end makes a backwards selection.
    /// </summary>
    void Select(int start, int end) => Run($"select MainTextInputField {start} {end}");

    string Selected()
    {
        // Anchor and focus may come in either order. Min and Abs take the span between them, so a
        // backwards selection still returns its text and a bare caret returns an empty string.
        int a = Scene.MainText.selectionStringAnchorPosition, f = Scene.MainText.selectionStringFocusPosition;
        return Text.Substring(Mathf.Min(a, f), Mathf.Abs(a - f));
    }

    [Theory]
    [InlineData("BoldButton", "b")]
    [InlineData("ItalicButton", "i")]
    [InlineData("UnderlineButton", "u")]
    public void StyleButtonWrapsSelectionAndSecondPressTakesItOff(string button, string tag)
    {
        Open(Words);
        Select(17, 22);
        // The first click wraps exactly the selected characters in the tag pair and keeps the word
        // selected inside the tags. The second click finds that pair around the selection and
        // takes it off, giving back the typed text.
        Run("click " + button);
        Assert.Equal($"Hello <b>big</b> <{tag}>world</{tag}> of many words", Text);
        Assert.Equal("world", Selected());
        Run("click " + button);
        Assert.Equal(Words, Text);
        Assert.Equal("world", Selected());
    }

    [Fact]
    public void FontAndSizeDropdownsTagSelectionAndReplaceTheOldTag()
    {
        Open(Words);
        Select(17, 22);
        // Dropdown values are raw indices. Value 1 gives the Arial tag here and value 2 the Roboto
        // one, as the expected strings show.
        Run("set Dropdown[FontDropdown].value 1");
        Assert.Equal("Hello <b>big</b> <font=\"Arial SDF\">world</font> of many words", Text);
        Assert.Equal("world", Selected()); // the selection is past the long tag, not on it
        // A second font choice replaces the font tag instead of nesting another. The size tag then
        // goes inside the font tag.
        Run("set Dropdown[FontDropdown].value 2");
        Run("set Dropdown[FontSizeDropdown].value 7");
        Assert.Equal("Hello <b>big</b> <font=\"Roboto SDF\"><size=32>world</size></font> of many words", Text);
    }

    [Fact]
    public void AlignmentIsAnOpeningTagOnlyAndMarginWrapsSelection()
    {
        Open(Words);
        Select(17, 22);
        // Alignment inserts only an opening tag, and the second alignment replaces the first
        // instead of adding one. The margin button wraps the selection in a full pair.
        Run("click AlignCenterButton");
        Run("click AlignRightButton");
        Run("click MarginButton");
        Assert.Equal("Hello <b>big</b> <align=\"right\"><margin=20>world</margin> of many words", Text);
    }

    [Fact]
    public void ColourPanelAndPickerColourTextMarkAndUnmark()
    {
        Open(Words);
        Select(17, 22);
        Run("click TextColorButton");
        Assert.True(Scene.TextColors.colorPanel.activeSelf);
        // Swatch 20 is hidden while colouring text. It shows only in the mark mode, where picking
        // it takes the mark off, as checked at the end.
        Assert.False(Scene.TextColors.colorButtons[20].gameObject.activeSelf);
        Run("click Color5");
        Assert.Equal("Hello <b>big</b> <color=#FF0000>world</color> of many words", Text);
        Assert.False(Scene.TextColors.colorPanel.activeSelf);

        // Setting the picker's colour directly and clicking the hex field applies that colour as a
        // mark. Both marks below end in the same alpha part, 77.
        Scene.ColorPicker.CurrentColor = new Color(0x12 / 255f, 0xAB / 255f, 0x34 / 255f);
        Run("click MarkColorButton");
        Assert.True(Scene.TextColors.colorButtons[20].gameObject.activeSelf);
        Run("click HexColorField");
        // The mark goes inside the existing colour tag rather than replacing it.
        Assert.Equal("Hello <b>big</b> <color=#FF0000><mark=#12AB3477>world</mark></color> of many words", Text);

        Run("click MarkColorButton");
        Run("click Color7"); // the text colour's swatch listeners are gone
        // Color7 gives the mark its own swatch colour, not the red text colour, and leaves the
        // colour tag alone.
        Assert.Equal("Hello <b>big</b> <color=#FF0000><mark=#FFFF0077>world</mark></color> of many words", Text);
        Run("click MarkColorButton");
        Run("click Color20");
        // Color20 in the mark mode removes the mark pair and keeps the text colour.
        Assert.Equal("Hello <b>big</b> <color=#FF0000>world</color> of many words", Text);
    }

    [Fact]
    public void OpeningTheColourPanelTwiceClosesIt()
    {
        Open(Words);
        Run("click TextColorButton");
        // The second click on the colour button toggles the panel off and hides the picker with
        // it.
        Run("click TextColorButton");
        Assert.False(Scene.TextColors.colorPanel.activeSelf);
        Assert.False(Scene.TextColors.colorPicker.activeSelf);
    }

    [Fact]
    public void BackgroundColourTintsBothFieldsIsSavedAndComesBackOnOpen()
    {
        Open(Words);
        Run("click BackgroundColorButton");
        Run("click BackgroundColor4");
        // The swatch colour tints both the editing field and the rendered field. Its sprite is
        // copied to the indicator image, and the panel closes.
        Assert.Equal(Scene.Colors[4], Scene.MainText.image.color);
        Assert.Equal(Scene.Colors[4], Scene.RenderText.image.color);
        Assert.Same(Scene.BackgroundColors.colorButtons[4].image.sprite, Scene.BackgroundColors.bgColorImage.sprite);
        Assert.False(Scene.BackgroundColors.colorPanel.activeSelf);

        // File dropdown value 1 saves. The settings file then holds the custom flag and the swatch
        // index as JSON.
        Run("set Dropdown[FileDropdown].value 1");
        Assert.Equal("{\"customBG\":true,\"bgColorNumber\":4}", File.ReadAllText(Path.Combine(DocFolder, "Letter.json")));
        // Resetting the colour by hand and reopening the listed row shows that the index is read
        // back from the settings file.
        Scene.MainText.image.color = Color.white;
        Run("click Letter/EditButton");
        Assert.Equal(Scene.Colors[4], Scene.MainText.image.color);

        Run("click BackgroundColorButton");
        Run("click BackgroundColor9");
        Run("click SaveButton");
        // With swatch 9 the saved flag is false, while the index is still written.
        Assert.Equal("{\"customBG\":false,\"bgColorNumber\":9}", File.ReadAllText(Path.Combine(DocFolder, "Letter.json")));
    }

    [Fact]
    public void EditMenuCutsCopiesPastesAndErases()
    {
        Open(Words);
        Select(17, 22);
        // As the asserts trace, Edit values are 1 cut, 2 copy, 3 paste and 4 erase. After each
        // action the dropdown falls back to 0.
        Run("set Dropdown[EditDropdown].value 2");
        Assert.Equal("world", GUIUtility.systemCopyBuffer);
        // 6..16 covers "<b>big</b>" with its tags. Cutting it puts the tags on the clipboard and
        // leaves two spaces where it stood.
        Select(6, 16);
        Run("set Dropdown[EditDropdown].value 1");
        Assert.Equal("<b>big</b>", GUIUtility.systemCopyBuffer);
        Assert.Equal("Hello  world of many words", Text);
        Run("caret MainTextInputField 0");
        // A paste at caret 0 inserts the clipboard text with its tags, as raw text.
        Run("set Dropdown[EditDropdown].value 3");
        Assert.Equal("<b>big</b>Hello  world of many words", Text);
        // The text after the paste is 36 characters long, so 31..36 is the last word, "words".
        Select(31, 36);
        Run("set Dropdown[EditDropdown].value 4");
        Assert.Equal("<b>big</b>Hello  world of many ", Text);
        Assert.Equal(0, Scene.EditorMenu.editDropdown.value);
    }

    [Fact]
    public void LongPasteIsWrittenIntoTheSavedFileCutAtTheLimitAndReopened()
    {
        Open(Words);
        Select(17, 22);
        string clip = new string('x', 600);
        GUIUtility.systemCopyBuffer = clip;
        // The limit is lowered to 550, so only the first 550 of the 600 clipboard characters are
        // used.
        Scene.Office.MaxCharsLimitForPasteText = 550;
        Run("set Dropdown[EditDropdown].value 3");
        Run("wait 2");
        // The cut clip goes in at the selection start, 17, and "world" stays after it rather than
        // being replaced.
        string expected = Words.Insert(17, new string('x', 550));
        // The saved file and the field must match, and after the two-second wait the editor is
        // open again with no paste running.
        Assert.Equal(expected, File.ReadAllText(Path.Combine(DocFolder, "Letter.dravDoc")));
        Assert.Equal(expected, Text);
        Assert.True(Scene.EditWindow.activeInHierarchy);
        Assert.False(Scene.TextEditing.pasteInProgress);
        // The reopened document is the listed row, so its settings are saved.
        Run("click BackgroundColorButton");
        Run("click BackgroundColor4");
        Run("click SaveButton");
        Assert.Equal("{\"customBG\":true,\"bgColorNumber\":4}", File.ReadAllText(Path.Combine(DocFolder, "Letter.json")));
    }

    [Fact]
    public void CtrlShortcutsSelectAllCopyCutAndPaste()
    {
        Open(Words);
        // Select-all covers the whole raw text, tags included.
        Run("key LeftControl+A");
        Assert.Equal(Words, Selected());
        Select(17, 22);
        Run("key LeftControl+C");
        Assert.Equal("world", GUIUtility.systemCopyBuffer);
        // 23..25 is "of". RightControl cuts just as LeftControl does.
        Select(23, 25);
        Run("key RightControl+X");
        Assert.Equal("Hello <b>big</b> world  many words", Text);
        Run("caret MainTextInputField 0");
        // Pasting at 0 puts "of" before everything, and focus stays on the main field.
        Run("key LeftControl+V");
        Assert.Equal("ofHello <b>big</b> world  many words", Text);
        Assert.True(Scene.MainText.isFocused);
    }

    [Fact]
    public void ViewsSetTheWidthAndTheRightClickMenuOpensAtThePointer()
    {
        Open(Words);
        var view = (RectTransform)Scene.EditorMenu.editView.transform;
        // View value 1 narrows the edit view to 240 and dims the editor indicator to alpha 0.4.
        // The editor view button brings back width 800 and dims the watch indicator instead.
        Run("set Dropdown[ViewDropdown].value 1");
        Assert.Equal(240f, view.sizeDelta.x);
        Assert.Equal(0.4f, Scene.EditorMenu.editorImage.color.a, 3);
        Run("click EditorViewButton");
        Assert.Equal(800f, view.sizeDelta.x);
        Assert.Equal(0.4f, Scene.EditorMenu.watchImage.color.a, 3);

        var menu = Scene.EditorMenu.rightMouseButtonMenu;
        // Mouse takes x, y and button. A right click at 1900,1000 leaves the menu shut. One at
        // 860,480 opens it with its position half its width right of and half its height below the
        // pointer.
        Run("mouse 1900 1000 1");
        Assert.False(menu.activeSelf);
        Run("mouse 860 480 1");
        Assert.True(menu.activeSelf);
        var size = ((RectTransform)menu.transform).sizeDelta;
        Assert.Equal(new Vector3(860f + size.x / 2, 480f - size.y / 2, 0f), menu.transform.position);
        Run("click CloseMenuButton");
        Assert.False(menu.activeSelf);
    }

    [Fact]
    public void PickerPartsFollowThePickedColour()
    {
        Open(Words);
        Run("click TextColorButton"); // the picker wakes, and its swatch (ColorImage) with it
        // A tester object with a renderer is hooked to the picker. After a short wait the renderer
        // shows red, and after a hex colour is set the renderer, the PickedColor image and the hex
        // field all report the new colour.
        var tester = new GameObject("Tester");
        var renderer = tester.AddComponent<Renderer>();
        var colorPickerTester = tester.AddComponent<ColorPickerTester>();
        colorPickerTester.renderer = renderer;
        colorPickerTester.picker = Scene.ColorPicker;
        Run("wait 0.1");
        Assert.Equal(Color.red, renderer.material.color);
        Run("set ColorPicker.CurrentColor #12AB34");
        Assert.Equal(Scene.ColorPicker.CurrentColor, renderer.material.color);
        Assert.Equal(Scene.ColorPicker.CurrentColor, Scene.Find("PickedColor").GetComponent<Image>().color);
        Assert.Equal("#12AB34", Scene.HexColorField.PickedColor());
    }

    [Theory]
    [InlineData("click BoldButton")]
    [InlineData("set Dropdown[FontDropdown].value 2")]
    [InlineData("set Dropdown[FontSizeDropdown].value 0")]
    [InlineData("click AlignLeftButton")]
    [InlineData("click MarginButton")]
    [InlineData("click Color5")]
    [InlineData("set Dropdown[EditDropdown].value 4")]
    public void EmptySelectionChangesNothing(string command)
    {
        Open(Words);
        // The colour panel is opened first so the swatch command reaches a live button. With only
        // a caret at 3 and no selection, every command in the data leaves the text as typed.
        Run("click TextColorButton");
        Run("caret MainTextInputField 3");
        Run(command);
        Assert.Equal(Words, Text);
    }

    [Theory]
    // the middle of a run is split out of it
    [InlineData("<b>Hello big world</b> of words", 9, 12, "<b>Hello</b> big <b>world</b> of words", "big")]
    // the start and the end of a run: no empty pair left, the word stays selected
    [InlineData("<b>Hello big world</b> of words", 3, 8, "Hello <b>big world</b> of words", "Hello")]
    [InlineData("<b>Hello big world</b> of words", 13, 18, "<b>Hello big</b> world of words", "world")]
    // a neighbour's tags stay
    [InlineData("<b>Hello</b> <i>big</i> world", 16, 19, "<b>Hello</b> <i><b>big</b></i> world", "big")]
    [InlineData("<b>one</b> two three", 11, 14, "<b>one</b> <b>two</b> three", "two")]
    // bounds: backwards, tags and a trailing space in the selection, a pair inside it
    [InlineData("Hello <b>big</b> world", 16, 6, "Hello big world", "big")]
    [InlineData("Hello big world", 6, 10, "Hello <b>big</b> world", "big")]
    [InlineData("Hello <b>big</b> world", 0, 22, "Hello big world", "Hello big world")]
    [InlineData("<b>one<br>two</b> x", 3, 13, "one<br>two x", "one<br>two")] // "<br>" is no "<b>"
    // a start inside the first word, a lone space after a tag or at the start, a '<' or '>' of no tag
    [InlineData("Hello big world", 1, 5, "H<b>ello</b> big world", "ello")]
    [InlineData("Hello <b>big</b> world", 16, 17, "Hello <b>big</b> world", "")]
    [InlineData("\" Hello\"", 0, 1, " Hello", "")]
    [InlineData("I <3 you", 2, 4, "I <b><3</b> you", "<3")]
    [InlineData("a -> b", 0, 4, "<b>a -></b> b", "a ->")]
    // split out of a run with spaces around the word: both empty pairs go, the word stays selected
    [InlineData("<b>Hello  big world</b> of words", 10, 13, "<b>Hello</b>  big <b>world</b> of words", "big")]
    [InlineData("<b> big </b>", 4, 7, " big ", "big")]
    public void BoldTagRules(string text, int start, int end, string expected, string selected)
    {
        Open(text);
        Select(start, end);
        // For example, "<b>" plus "Hello " make 9 characters, so 9..12 is "big" in the middle of
        // the first run. Bold then closes the run before it and reopens it after it.
        Run("click BoldButton");
        Assert.Equal(expected, Text);
        Assert.Equal(selected, Selected());
    }

    [Fact]
    public void CaretPlacedBeforeTheBoldRunsLeavesTheText()
    {
        Open("Hello<b>big</b> world");
        // Caret 0 and caret 5 both lie before the bold run, which starts at 5 with "<b>".
        foreach (int caret in new[] { 0, 5 })
        {
            Select(8, 11);
            // Bold is called directly and the caret is then set with SelectRaw, not a host
            // command. Half a second of frames must still leave the text as typed.
            Scene.TextEditing.BoldSelection();
            Scene.MainText.SelectRaw(caret, caret); // a click in the text before the bold's frame
            StandIn.RunSeconds(0.5f);
            Assert.Equal("Hello<b>big</b> world", Text);
        }
    }

    [Fact]
    public void ColourAfterJoiningTwoBoldWordsWrapsTheLastWord()
    {
        Open("<b>one</b> two <b>three</b> four");
        // 3..22 runs from "one" into "three", so bold joins the two runs into one. In the joined
        // text 21..25 is "four", and the colour wraps only that word.
        Select(3, 22);
        Run("click BoldButton");
        Assert.Equal("<b>one two three</b> four", Text);
        Select(21, 25);
        Run("click TextColorButton");
        Run("click Color5");
        Assert.Equal("<b>one two three</b> <color=#FF0000>four</color>", Text);
    }
}
