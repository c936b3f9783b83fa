/*
 * Drives a scene through TestScene's text commands (click, type, select, set, wait) and its Scene
 * handles to check marks for a table of contents. The checks cover the markup a mark puts in the
 * main text, the control built for each mark, the "id;caption." save string, the .dravToc file and
 * info.txt, plus an older helper named Spis that logs to standard error. Most tests begin with
 * NewDocument, which makes a document named Doc, so saved files land under MainDirectory/Doc_ALL.
 * Selections look up the first occurrence in the current text, markup included.
 */
using System;
using System.IO;
using System.Linq;
using Assets.Scripts.TableOfContents;
using UnityEngine;
using Xunit;

/// <summary>The table of contents: marks in the text, their controls, their save data and info.txt.</summary>
public class ContentsTests : TestScene
{
    /// <summary>
    /// Each \\n here is a literal backslash and n; the type command turns it into a newline, so the
    /// assertions compare against real \n.
    /// </summary>
    const string Lines = "Chapter one\\nThe morning was cold.\\nChapter two\\nShe walked home.";

    /// <summary>
    /// The text is typed in quotes so its spaces survive, and the fixed name Doc is what DocFolder
    /// relies on.
    /// </summary>
    void NewDocument(string text)
    {
        Run("click CreateFileButton");
        Run("type FileNameInputField Doc");
        Run("click FileOkButton");
        Run("type MainTextInputField \"" + text + "\"");
    }

    string Text => Scene.MainText.text;
    ToCControlData[] Controls => Scene.Toc.TableOfContentsDisplayPanel.GetComponentsInChildren<ToCControlData>();
    string DocFolder => Path.Combine(MainDir, "MainDirectory", "Doc_ALL");

    /// <summary>
    /// Indices come from the text as it stands, mark tags included, so part must be present and its
    /// first occurrence must be the one meant.
    /// </summary>
    void Select(string part) => Run($"select MainTextInputField {Text.IndexOf(part)} {Text.IndexOf(part) + part.Length}");
    /// <summary>
    /// A zero-length selection only places the caret, which quick add uses to find its line.
    /// </summary>
    void Click(int at) => Run($"select MainTextInputField {at} {at}");

    void AddFromSelection(string part, string caption)
    {
        Select(part);
        Run("click AddToContentsButton");
        Run($"type TocCaptionInputField \"{caption}\"");
        Run("click TocAddOkButton");
    }

    [Fact]
    public void AddFromSelectionPrefillsFiftyCharactersAndOkWrapsTheSelection()
    {
        // 30 a's, a space and 29 b's make 60 characters; the caption is prefilled with the first
        // 50, cutting inside the b's.
        string longLine = new string('a', 30) + " " + new string('b', 29);
        NewDocument("Intro\\n" + longLine);
        Select(longLine);
        Run("click AddToContentsButton");
        Assert.Equal(longLine.Substring(0, 50), Scene.Find("TocCaptionInputField").GetComponent<UnityEngine.UI.InputField>().text);
        // Cancel closes the window and changes neither the text nor the controls.
        Run("click TocAddCancelButton");
        Assert.False(Scene.Toc.AddToTableOfContentsWindow.activeSelf);
        Assert.Equal("Intro\n" + longLine, Text);
        Assert.Empty(Controls);

        AddFromSelection("Intro", "Start");
        // A mark wraps the selection in a red color tag around a link tag carrying the entry id,
        // repeated in the closing link tag.
        Assert.Equal("<color=#FF0000><link=mrk Id=0>Intro</link Id=0></color>\n" + longLine, Text);
        Assert.Equal("Start", Assert.Single(Controls).GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
        Assert.Equal("0;Start.", Scene.Toc.GenerateTocSaveData());
    }

    [Fact]
    public void QuickAddMarksTheWordEndingTheCaretsLineOrPutsAnEmptyMark()
    {
        NewDocument(Lines);
        // The caret sits in the line "Chapter two"; quick add marks the word that ends that line.
        Click(Text.IndexOf("two"));
        Run("click TocQuickAdd");
        Run("type TocCaptionInputField \"Two\"");
        Run("click TocAddOkButton");
        Assert.Contains("Chapter <color=#FF0000><link=mrk Id=0>two</link Id=0></color>\n", Text);

        // "She walked home." ends in '.', so no word ends the line: "<>" goes in at the caret.
        Click(Text.IndexOf("walked"));
        Run("click TocQuickAdd");
        Run("click TocAddOkButton");
        Assert.Contains("She <color=#FF0000><link=mrk Id=1><></link Id=1></color>walked home.", Text);
        // An empty caption saves as "1;."; ids count up from 0 in the order marks are added.
        Assert.Equal("0;Two.1;.", Scene.Toc.GenerateTocSaveData());
    }

    [Fact]
    public void AtTheLimitTheLimitWindowOpensInstead()
    {
        NewDocument(Lines);
        // Once the single allowed entry exists, quick add opens the limit window instead of the
        // add window and adds nothing.
        Run("set AlrerixTableOfContentsManager.MaximumTocEntries 1");
        AddFromSelection("Chapter one", "One");
        Click(Text.IndexOf("two"));
        Run("click TocQuickAdd");
        Assert.True(Scene.Toc.MaximumTocEntriesReachedWindow.activeSelf);
        Assert.False(Scene.Toc.AddToTableOfContentsWindow.activeSelf);
        Assert.Equal("0;One.", Scene.Toc.GenerateTocSaveData());
    }

    [Fact]
    public void EditCleansTheCaptionAndDeleteDropsTagsAndControl()
    {
        NewDocument(Lines);
        AddFromSelection("Chapter one", "One");
        Run("click TocControls/TocControl(Clone)/EditButton");
        Assert.Equal("One", Scene.Find("TocEditCaptionInputField").GetComponent<UnityEngine.UI.InputField>().text);
        // The "." and ";" that delimit save data are removed along with the tab, so "Part 1.2;
        // the\tstart" becomes "Part 12 thestart"; the space after ";" stays.
        Run("type TocEditCaptionInputField \"Part 1.2; the\\tstart\"");
        Run("click TocEditOkButton");
        Assert.Equal("0;Part 12 thestart.", Scene.Toc.GenerateTocSaveData());
        Assert.Equal("Part 12 thestart", Controls[0].GetComponentInChildren<TMPro.TextMeshProUGUI>().text);

        Run("click TocControls/TocControl(Clone)/DeleteButton");
        // Deleting strips the mark's tags but keeps the words they wrapped.
        Assert.StartsWith("Chapter one\n", Text);
        Assert.Empty(Controls);
        Assert.Equal("", Scene.Toc.GenerateTocSaveData());

        // The next mark takes id 0 again; its control shows its own caption.
        AddFromSelection("two", "New");
        Assert.Equal("New", Assert.Single(Controls).GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
    }

    [Fact]
    public void ControlsFollowTheirMarksAndLeavingTheEditorClearsThem()
    {
        NewDocument(Lines);
        AddFromSelection("Chapter two", "Two");
        float y = Assert.Single(Controls).transform.position.y;
        // Two lines typed ahead push the mark down; its control follows by two lines of 1.2 × 20 =
        // 24 units, 48 lower, checked to three decimals.
        Run("type MainTextInputField \"Added\\nlines\\n" + Text.Replace("\n", "\\n") + "\"");
        Assert.Equal(y - 2 * 1.2f * 20f, Assert.Single(Controls).transform.position.y, 3);

        Run("click QuitButton");
        Run("click QuitNoSaveButton");
        Assert.False(Scene.EditWindow.activeSelf);
        // Leaving without saving empties both the control container under the display panel and
        // the contents data.
        Assert.Empty(Scene.Toc.TableOfContentsDisplayPanel.transform.GetChild(0).Cast<Transform>());
        Assert.Equal("", Scene.Toc.GenerateTocSaveData());
    }

    [Fact]
    public void SavedMarksComeBackOnOpen()
    {
        NewDocument(Lines);
        AddFromSelection("Chapter one", "One");
        AddFromSelection("two", "Two");
        Run("click SaveButton");
        Run("click QuitButton");
        Assert.Equal("0;One.1;Two.", File.ReadAllText(Path.Combine(DocFolder, "Doc.dravToc")));

        Run("click Doc/EditButton");
        Run("wait 1");
        // After the reopen and a wait, the save string and the captions, sorted by id, must match
        // what was saved.
        Assert.Equal("0;One.1;Two.", Scene.Toc.GenerateTocSaveData());
        Assert.Equal(new[] { "One", "Two" }, Controls.OrderBy(c => c.Id).Select(c => c.GetComponentInChildren<TMPro.TextMeshProUGUI>().text));
    }

    [Fact]
    public void InfoTxtHoldsCaptionsWithPositionsRunningOnAcrossPages()
    {
        // The watch page: 240 high, lines 24 high, so ten lines a page; line 11 is page 2's second.
        NewDocument(string.Join("\\n", Enumerable.Range(0, 12).Select(i => "Line" + i)));
        AddFromSelection("Line1", "Early");
        AddFromSelection("Line11", "Late");
        Run("click SaveButton");
        Run("wait 2");
        var info = File.ReadAllLines(Path.Combine(DocFolder, "Doc", "info.txt"));
        // Positions run at 24 per line and keep counting across pages: Line1 gives 1 × 24 = 24,
        // Line11 gives 11 × 24 = 264, page 2's start at 240 plus one line.
        Assert.Equal(new[] { "[Content]", "Early;24", "Late;264", "[Zoom]" }, info);
    }

    [Fact]
    public void NewIdIsOneAboveTheHighest()
    {
        NewDocument(Lines);
        // Ids 0 and 2 leave a gap; the new mark takes 3, one above the highest, not the count 2 or
        // the free id 1. The limit is raised to 3 so a third entry fits.
        Scene.Toc.SetTocData("0;A.2;B.");
        Scene.Toc.MaximumTocEntries = 3;
        AddFromSelection("two", "C");
        Assert.Equal("0;A.2;B.3;C.", Scene.Toc.GenerateTocSaveData());
        Assert.Contains("<link=mrk Id=3>two</link Id=3>", Text);
    }

    /// <summary>
    /// A missing final "." is accepted, but an entry with a second ";" stops reading, dropping it
    /// and every entry after it.
    /// </summary>
    [Theory]
    [InlineData("0;A.1;B.", "0;A.1;B.")]
    [InlineData("0;A.1;B", "0;A.1;B.")]
    [InlineData("0;A.1;B;C.2;D.", "0;A.")]
    public void SaveDataRoundTripsAndStopsAtAMalformedEntry(string saved, string kept)
    {
        Scene.Toc.SetTocData(saved);
        Assert.Equal(kept, Scene.Toc.GenerateTocSaveData());
    }

    [Fact]
    public void UpgradeMarksAndRemovingMarksRewriteOnlyTheMarkTags()
    {
        const string old = "a<mark=#FF000033 Id=0>b</mark Id=0> c<mark=#FF000033 Id=5>d</mark Id=5>";
        // With no contents data loaded, UpgradeMarks returns the old mark tags unchanged; after
        // loading, they are rewritten into the color-and-link form.
        Assert.Equal(old, Scene.Toc.UpgradeMarks(old));
        Scene.Toc.SetTocData("0;B.");
        Assert.Equal("a <color=#FF0000><link=mrk Id=0>b</link Id=0></color> c <color=#FF0000><link=mrk Id=5>d</mark Id=5>",
            Scene.Toc.UpgradeMarks(old));

        // Only the link tags and their ids go; the red color tags and the wrapped text stay.
        Assert.Equal("x<color=#FF0000>b</color> <color=#FF0000>d</color>",
            Scene.Toc.RemoveTocMarksFromText("x<color=#FF0000><link=mrk Id=0>b</link Id=0></color> <color=#FF0000><link=mrk Id=7>d</link Id=7></color>"));
    }

    [Fact]
    public void ShorteningTheTextDuringAPassLeavesTheControlsWorking()
    {
        NewDocument(Lines);
        AddFromSelection("Chapter one", "One");
        AddFromSelection("home", "Home");
        string marked = Text;
        // Each phase restores the marked text, runs half a second, waits 0 to 3 more frames, then
        // cuts the text to "x", so the cut lands at a different frame of the work under way.
        for (int phase = 0; phase < 4; phase++)
        {
            Scene.MainText.text = marked;
            StandIn.RunSeconds(0.5f);
            for (int i = 0; i < phase; i++) StandIn.RunFrame();
            Scene.MainText.text = "x";
            StandIn.RunSeconds(0.5f);
        }
        Scene.MainText.text = marked;
        StandIn.RunSeconds(0.5f);
        // After every control is destroyed, two come back, one per mark, so the controls are
        // rebuilt from the text.
        foreach (var control in Controls) UnityEngine.Object.DestroyImmediate(control.gameObject);
        StandIn.RunSeconds(0.5f);
        Assert.Equal(2, Controls.Length);
    }

    [Fact]
    public void OldHelperOpensItsDialogAfterAClickAndFindsMarks()
    {
        NewDocument(Lines);
        // The old helper writes to standard error; it is captured in log and restored in finally,
        // even when an assertion fails.
        var log = new StringWriter();
        var stderr = Console.Error;
        Console.SetError(log);
        try
        {
            Scene.Spis.StartAddingToSpis();
            // The dialog is still closed 0.1 seconds after the caret lands at 12 but open by 0.3,
            // so it follows the click with a delay.
            Scene.MainText.SelectRaw(12, 12);
            StandIn.RunSeconds(0.1f);
            Assert.False(Scene.Spis.spisAddDialog.activeSelf);
            StandIn.RunSeconds(0.2f);
            Assert.True(Scene.Spis.spisAddDialog.activeSelf);
            Run("click SpisCancelButton");
            Assert.False(Scene.Spis.spisAddDialog.activeSelf);

            // Tags are found in the raw string: "<mark=3>" at 1, after "a", and "<mark=12>" at 19,
            // after "a", 8-character "<mark=3>", "b", 7-character "</mark>", a space and "c".
            Scene.RenderText.text = "a<mark=3>b</mark> c<mark=12>d";
            Scene.Spis.CalculateSpisPositions();
        }
        finally { Console.SetError(stderr); }
        Assert.Contains("carret pos: 12", log.ToString());
        Assert.Contains("Found spis Index: 3 char index:  1", log.ToString());
        Assert.Contains("Found spis Index: 12 char index:  19", log.ToString());
    }

    [Fact]
    public void OldHelperStopsWhenTheClickMissesTheText()
    {
        NewDocument(Lines);
        Scene.Spis.StartAddingToSpis();
        StandIn.RunSeconds(0.3f);
        // A mouse press after the helper starts, with no selection change following it, ends its
        // wait, so the later caret move opens no dialog.
        StandIn.PressMouse(0);
        StandIn.RunSeconds(0.5f);
        Scene.MainText.SelectRaw(5, 5);
        StandIn.RunSeconds(0.5f);
        Assert.False(Scene.Spis.spisAddDialog.activeSelf);
    }
}
