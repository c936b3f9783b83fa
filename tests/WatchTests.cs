/*
 * Tests the watch-upload feature by faking a removable drive as a folder under a temporary
 * DRIVES_ROOT, then driving the scene through Run commands and advancing simulated time with
 * StandIn. Most tests create a WATCH folder holding a DOC subfolder and config.dkb, let a second
 * pass so the scene notices it, then check uploader state, files written under DOC and the browser
 * rows. Unplug and Replug move the folder to a sibling outside the drives root and back, so the
 * scene sees the watch vanish and return with its contents intact. Dispose clears the environment
 * variable and deletes the whole temporary tree.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Assets.Scripts.Utils;
using UnityEngine;
using Xunit;

/// <summary>The watch: a folder under DRIVES_ROOT holding config.dkb; connect, settings, upload, browse.</summary>
public class WatchTests : TestScene
{
    // Set before the scene is built: field initialisers run before the base constructor.
    readonly string Drives = MakeDrivesRoot();
    string Watch => Path.Combine(Drives, "WATCH");
    /// <summary>
    /// Sits beside the drives root rather than inside it, so a watch moved here is no longer found
    /// as a drive.
    /// </summary>
    string Away => Path.Combine(Path.GetDirectoryName(Drives), "away");

    static string MakeDrivesRoot()
    {
        // The "N" GUID format gives 32 hex digits, so each test gets its own tree. The extra
        // "drives" level leaves the parent free for the away folder and the explorer wrapper
        // files.
        string root = Path.Combine(Path.GetTempPath(), "alrerix-drives-" + Guid.NewGuid().ToString("N"), "drives");
        Directory.CreateDirectory(root);
        Environment.SetEnvironmentVariable("DRIVES_ROOT", root);
        return root;
    }

    /// <summary>
    /// Uses "\n" line ends; the save-settings test expects exactly these five lines, in this order,
    /// with only two of them changed.
    /// </summary>
    const string Config = "passw=1234\nvsoft=v2.3\nvhard=4.0\npseri=0001\nzseri=0000001\n";

    void PlugWatch(string version = "v2.3")
    {
        Directory.CreateDirectory(Path.Combine(Watch, "DOC"));
        // Swapping the version string fakes older firmware; for example, "v2.1" writes vsoft=v2.1.
        File.WriteAllText(Path.Combine(Watch, "config.dkb"), Config.Replace("v2.3", version));
        // One simulated second lets the scene's drive check see the new folder.
        StandIn.RunSeconds(1);
    }

    /// <summary>
    /// Moving rather than deleting keeps DOC for Replug; Replug itself advances no time, so callers
    /// run the clock.
    /// </summary>
    void Unplug() { Directory.Move(Watch, Away); StandIn.RunSeconds(1); }
    void Replug() { Directory.Move(Away, Watch); }
    string Doc(string name) => Path.Combine(Watch, "DOC", name);

    // Made, written (a contents entry on the first word when caption is given), saved and closed.
    void MakeDocument(string name, string text, string caption = null)
    {
        OpenNewDocument(name, text);
        if (caption != null)
        {
            // Selects from 0 to the first space, which is the first word; for "Wstęp tekst" that
            // is 0 to 5.
            Run("select MainTextInputField 0 " + text.IndexOf(' '));
            Run("click AddToContentsButton");
            Run("type TocCaptionInputField " + caption);
            Run("click TocAddOkButton");
        }
        Run("click SaveButton");
        Run("click QuitButton");
    }

    void OpenNewDocument(string name, string text)
    {
        Run("click CreateFileButton");
        Run("type FileNameInputField " + name);
        Run("click FileOkButton");
        Run("type MainTextInputField " + text);
    }

    /// <summary>
    /// The path is quoted because document names contain spaces; each row is named after its
    /// document.
    /// </summary>
    void Tick(string name) => Run("click \"FilesList/Viewport/Content/" + name + "/TickButton\"");

    [Fact]
    public void ConnectFillsTheSettingsAndUnplugTurnsTheWatchOff()
    {
        PlugWatch();
        var u = Scene.Uploader;
        Assert.True(u.IsWatchConnected());
        // The password field is filled from the passw line of config.dkb.
        Assert.Equal("1234", u.watchPasswordInputField.text);
        Assert.True(u.WatchConnectedIcons.activeInHierarchy);
        Assert.True(u.saveToWatchBtn.activeInHierarchy);
        Assert.True(u.saveToWatchEditModeBtn.enabled);
        Assert.Equal(1f, u.saveToWatchEditModeBtnImg.color.a);

        Unplug();
        Assert.False(u.IsWatchConnected());
        Assert.False(u.WatchConnectedIcons.activeInHierarchy);
        Assert.False(u.watchFiles.activeInHierarchy);
        Assert.True(u.connectedLabel.activeInHierarchy);
        Assert.False(u.saveToWatchEditModeBtn.enabled);
        Assert.Equal(0.5f, u.saveToWatchEditModeBtnImg.color.a);
    }

    [Theory]
    [InlineData(true, 49, true)]    // config.dkb + 49 files: 50 at the root, still a watch
    [InlineData(true, 50, false)]   // 51 files: passed over
    [InlineData(false, 1, false)]   // a stick with no config.dkb
    public void OnlyADriveWithConfigAndAtMost50RootFilesIsTheWatch(bool config, int otherFiles, bool connected)
    {
        // DOC is a folder, so the root holds config.dkb plus otherFiles files, which are counted
        // against the limit of 50.
        Directory.CreateDirectory(Path.Combine(Watch, "DOC"));
        if (config) File.WriteAllText(Path.Combine(Watch, "config.dkb"), Config);
        for (int i = 0; i < otherFiles; i++) File.WriteAllText(Path.Combine(Watch, "f" + i + ".txt"), "x");
        StandIn.RunSeconds(1);
        Assert.Equal(connected, Scene.Uploader.IsWatchConnected());
    }

    [Fact]
    public void ConfigIsReadAtFixedWidthsAndABrokenConfigDropsTheDriveForGood()
    {
        Directory.CreateDirectory(Path.Combine(Watch, "DOC"));
        // Lines are out of order and end in "\r\n", yet each value is cut to a fixed width: passw
        // "123456" gives "1234", pseri "00012" gives "0001", and vsoft "v2.10" gives "v2.1".
        File.WriteAllText(Path.Combine(Watch, "config.dkb"), "vhard=4.01\r\npseri=00012\r\npassw=123456\r\nvsoft=v2.10\r\n");
        StandIn.RunSeconds(1);
        Assert.Equal("1234", Scene.Uploader.watchPasswordInputField.text);
        Assert.Equal("0001", Scene.Uploader.penAddressInputField.text);
        Assert.Equal("v2.1", Scene.Uploader.softVersionLabel.text);

        string other = Path.Combine(Drives, "OTHER");   // a config too short to read marks the drive bad: passed over, also once whole
        Unplug();
        Directory.CreateDirectory(other);
        // "passw=12" is too short to read, which marks OTHER as bad.
        File.WriteAllText(Path.Combine(other, "config.dkb"), "passw=12");
        StandIn.RunSeconds(1);
        // A whole config written a second later still does not make the drive a watch.
        File.WriteAllText(Path.Combine(other, "config.dkb"), Config);
        StandIn.RunSeconds(1);
        Assert.False(Scene.Uploader.IsWatchConnected());
    }

    [Fact]
    public void SaveSettingsRewritesOnlyThePasswordAndPenLines()
    {
        // Runs before any watch exists; this only has to leave later detection working.
        Run("AlrerixWatchUploader.SavePassword");   // no watch yet: nothing to write, the search goes on
        PlugWatch();
        Run("type WatchPasswordInputField 9876");
        Run("type PenAddressInputField 0042");
        Run("click SavePasswordButton");
        // Only passw and pseri change. Because the file ends with "\n", ReadAllLines returns five
        // lines.
        Assert.Equal(new[] { "passw=9876", "vsoft=v2.3", "vhard=4.0", "pseri=0042", "zseri=0000001" },
            File.ReadAllLines(Path.Combine(Watch, "config.dkb")));
    }

    [Fact]
    public void SaveToWatchFromTheEditorCopiesTheRenderedFolderWithPlainLetters()
    {
        PlugWatch();
        // "Zażółć gęślą jaźń ©" becomes "Zazolc gesla jazn ": the Polish letters turn plain and
        // "©" is dropped, but the space before it stays.
        OpenNewDocument("Zażółć gęślą jaźń ©", "Dzień dobry");
        Run("click SaveToWatchEditButton");
        // Three seconds allows for rendering plus the copy to DOC.
        StandIn.RunSeconds(3);
        Assert.True(File.Exists(Path.Combine(Doc("Zazolc gesla jazn "), "01.dkb")));
        // With no contents entry, info.txt holds only the [Zoom] section.
        Assert.Equal(new[] { "[Zoom]" }, File.ReadAllLines(Path.Combine(Doc("Zazolc gesla jazn "), "info.txt")));
        Run("click QuitButton");
        Assert.Equal(new[] { "Zazolc gesla jazn " }, Scene.Browser.GetCurrentFiles().Select(f => f.strFileName));
        Assert.False(Scene.ProgressBar.uiProgressObj.activeInHierarchy);
    }

    [Theory]
    [InlineData("v2.1", "Rozdzial", "Wstep do zolwia i je;0")]   // old firmware: name and caption shrunk
    [InlineData("v2.2", "Rozdzial drugi", "Wstep do zolwia i jego historii;0")]
    public void TickedDocumentsGoToDocShrunkOnlyBelowFirmware22(string version, string folder, string entry)
    {
        // Below v2.2 the folder name is cut to "Rozdzial" and the caption to 20 characters, "Wstep
        // do zolwia i je". The number after ';' is kept as it is.
        PlugWatch(version);
        MakeDocument("Rozdział drugi", "Wstęp tekst", "Wstęp do żółwia i jego historii");
        MakeDocument("Plain", "Just text");
        Tick("Rozdział drugi");
        Tick("Plain");
        Scene.Uploader.UploadFilesToWatch();
        // A single frame starts the upload, so the progress shows the first of the two files.
        StandIn.RunFrame();
        Assert.False(Scene.Dialogs.dialogsCanvas.activeSelf);
        Assert.True(Scene.ProgressBar.textUploadingToWatch.gameObject.activeInHierarchy);
        Assert.Equal(0.5f, Scene.ProgressBar.progressSlider.value);   // 1 of 2 files
        StandIn.RunSeconds(1);

        Assert.Equal(new[] { "[Content]", entry, "[Zoom]" }, File.ReadAllLines(Path.Combine(Doc(folder), "info.txt")));
        Assert.True(File.Exists(Path.Combine(Doc("Plain"), "01.dkb")));
        Assert.Equal(new[] { "Plain", folder }, Scene.Browser.GetCurrentFiles().Select(f => f.strFileName).OrderBy(n => n));
    }

    [Fact]
    public void NothingTickedShowsTheHintForOneSecond()
    {
        PlugWatch();
        MakeDocument("Plain", "Just text");
        Scene.Uploader.UploadFilesToWatch();
        // The hint is still on at 0.9 s and off by 1.1 s.
        StandIn.RunSeconds(0.9f);
        Assert.True(Scene.Uploader.selectDocumentsText.enabled);
        Assert.False(Scene.Dialogs.dialogsCanvas.activeSelf);
        StandIn.RunSeconds(0.2f);
        Assert.False(Scene.Uploader.selectDocumentsText.enabled);
        // Nothing was copied, because no document was ticked.
        Assert.Empty(Directory.GetDirectories(Path.Combine(Watch, "DOC")));
    }

    // Save to watch clicked in the editor, and the watch pulled out while the document renders.
    void SaveToWatchAndUnplugWhileRendering()
    {
        PlugWatch();
        OpenNewDocument("Plain", "Just text");
        // Invokes the button handler directly; the folder is then moved with no time passing, so
        // the watch is gone while rendering runs.
        Scene.Uploader.saveToWatchEditModeBtn.onClick.Invoke();
        Directory.Move(Watch, Away);
        StandIn.RunSeconds(1.5f);
        Assert.True(Scene.Dialogs.waitingForWatchDialog.activeInHierarchy);
    }

    [Fact]
    public void WaitingDialogShowsUntilTheWatchComesThenUploads()
    {
        SaveToWatchAndUnplugWhileRendering();
        // After Replug the waiting upload goes ahead without any further click.
        Replug();
        StandIn.RunSeconds(3);
        Run("click QuitButton");
        Assert.False(Scene.Dialogs.dialogsCanvas.activeSelf);
        Assert.True(File.Exists(Path.Combine(Doc("Plain"), "01.dkb")));
        Assert.Single(Scene.Browser.GetCurrentFiles());
    }

    [Fact]
    public void CancelOnTheWaitingDialogStopsTheUpload()
    {
        SaveToWatchAndUnplugWhileRendering();
        // Cancel closes the dialog; the watch reconnects after Replug, but no document folder is
        // written.
        Run("click WaitingCancelButton");
        Assert.False(Scene.Dialogs.dialogsCanvas.activeSelf);
        Replug();
        StandIn.RunSeconds(3);
        Run("click QuitButton");
        Assert.True(Scene.Uploader.IsWatchConnected());
        Assert.False(Directory.Exists(Doc("Plain")));
    }

    [Fact]
    public void WatchListShowsSizesDeletesAndToggles()
    {
        Directory.CreateDirectory(Doc("Notes"));
        // 2500 bytes shows as "2KB" and the empty folder as "0KB".
        File.WriteAllBytes(Path.Combine(Doc("Notes"), "01.dkb"), new byte[2500]);
        Directory.CreateDirectory(Doc("Empty"));
        // A loose file in DOC is not listed; only folders become rows.
        File.WriteAllText(Path.Combine(Watch, "DOC", "loose.txt"), "not a document");
        // Plugged after the contents exist, so they are present when the watch is first detected.
        PlugWatch();
        var rows = Scene.Browser.GetCurrentFiles().OrderBy(r => r.strFileName).ToArray();
        Assert.Equal(new[] { "Empty", "Notes" }, rows.Select(r => r.strFileName));
        Assert.Equal(new[] { "0KB", "2KB" }, rows.Select(r => r.fileSize.text));

        // Delete removes both the folder on disk and its row.
        Run("click \"WatchFiles/WatchFilesScrollView/Viewport/Content/Notes/DeleteButton\"");
        Assert.False(Directory.Exists(Doc("Notes")));
        Assert.Equal(new[] { "Empty" }, Scene.Browser.GetCurrentFiles().Select(r => r.strFileName));

        Run("click WatchFilesButton");
        Assert.True(Scene.Browser.watchFilesScrollView.activeSelf);
        Run("click WatchFilesButton");
        Assert.False(Scene.Browser.watchFilesScrollView.activeSelf);
    }

    [Fact]
    public void DialogsShowInfoLayerDebugAndHide()
    {
        Run("click WatchInfoButton");
        Assert.True(Scene.Dialogs.watchInfoDialog.activeInHierarchy);
        // The debug dialog opens while the info dialog stays active.
        Run("AlrerixDialogs.ShowDebugInfoDialog \"Page 2\"");
        Assert.True(Scene.Dialogs.watchInfoDialog.activeInHierarchy);
        Assert.Equal("Page 2", Scene.Dialogs.debugWorkingInfoText.text);
        // Its OK button hides the whole dialogs canvas.
        Run("click DebugInfoOkButton");
        Assert.False(Scene.Dialogs.dialogsCanvas.activeSelf);
        Assert.False(Scene.Dialogs.debugWorkingInfoDialog.activeSelf);
    }

    [Fact]
    public void ShowFilesStartsTheExplorerOnTheProgramsFolder()
    {
        // The repo's explorer.exe stand-in, reached through PATH by a wrapper that keeps what it prints.
        string stubs = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(stubs, "stubs", "explorer.exe"))) stubs = Path.GetDirectoryName(stubs);
        // The wrapper goes in the parent of the drives root, which is put first in PATH so it is
        // found before any other explorer.exe.
        string bin = Path.GetDirectoryName(Drives), output = Path.Combine(bin, "out.txt"), wrapper = Path.Combine(bin, "explorer.exe");
        // Output is written to a .tmp file and then renamed, so the poll below never reads a
        // half-written file.
        File.WriteAllText(wrapper, $"#!/bin/sh\n'{stubs}/stubs/explorer.exe' \"$@\" > '{output}.tmp'; mv '{output}.tmp' '{output}'\n");
        File.SetUnixFileMode(wrapper, (UnixFileMode)0x1ED);   // 755
        string path = Environment.GetEnvironmentVariable("PATH");
        // Unix PATH entries are separated by ':'. PATH is restored in finally, even if the click
        // throws.
        Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
        try { Run("click OpenExplorerButton"); }
        finally { Environment.SetEnvironmentVariable("PATH", path); }

        // Polls every 50 ms for up to 10 s; if the file never appears, ReadAllLines throws and the
        // test fails.
        for (var clock = Stopwatch.StartNew(); !File.Exists(output) && clock.Elapsed.TotalSeconds < 10;) System.Threading.Thread.Sleep(50);
        string[] lines = File.ReadAllLines(output);
        // The first printed line must be the program's main folder with a trailing slash.
        Assert.Equal("[explorer] show: " + MainDir + "/", lines[0]);
        Assert.Contains(lines, l => l.EndsWith(" MainDirectory"));
    }

    [Fact]
    public void WatchTextRules()
    {
        // "©" and "€" are removed but their spaces stay, leaving two trailing spaces; the tab in
        // "t\tab" is dropped, giving "tab".
        Assert.Equal(new[] { "Zazolc GESLA jazn  ", "tab" },
            SpecialCharsRemoverUtil.RemoveStrangeChars(SpecialCharsRemoverUtil.ReplacePolishChars(new[] { "Zażółć GĘŚLĄ jaźń © €", "t\tab" })));
        // Only the content caption longer than 20 characters is cut; short entries and [Zoom]
        // lines pass unchanged.
        Assert.Equal(new[] { "[Content]", "Short;10", "A caption far too lo;250", "[Zoom]", "01;a long long zoom line;0;240" },
            ShrinkUtil.ShrinkContentEntries(new[] { "[Content]", "Short;10", "A caption far too long;250", "[Zoom]", "01;a long long zoom line;0;240" }));
    }

    public override void Dispose()
    {
        Environment.SetEnvironmentVariable("DRIVES_ROOT", null);
        // Deleting the parent also removes the away folder, the wrapper and out.txt. An
        // IOException from a file still in use is ignored so base.Dispose still runs.
        try { Directory.Delete(Path.GetDirectoryName(Drives), true); } catch (IOException) { }
        base.Dispose();
    }
}
