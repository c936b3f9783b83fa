/*
 * Tests the watch updater against a local Python http.server that serves a temp folder, with the
 * watch as a plain folder under DRIVES_ROOT. Each test writes a watch config and files, then
 * serves a version text, a firmware file and an SD zip under AlrerixOS/4.0. It points the updater
 * at the server and drives the check and update buttons through host commands. The assertions read
 * the watch's relative file list, the firmware contents, the updater canvas and the status text.
 * The constructor sets DRIVES_ROOT; Dispose puts it back and stops the server process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

/// <summary>
/// Watch update (AlrerixWatchUpdater) against a static file server on 127.0.0.1 serving a temp folder,
/// with the watch as a folder under DRIVES_ROOT.
/// </summary>
public class UpdaterTests : TestScene
{
    /// <summary>
    /// Read at construction, before the constructor changes the variable, so Dispose can restore
    /// it.
    /// </summary>
    readonly string m_OldDrivesRoot = Environment.GetEnvironmentVariable("DRIVES_ROOT");
    readonly string m_Drives;
    readonly string m_Www;
    /// <summary>
    /// Stays null in tests that never call Serve, and Dispose checks for that.
    /// </summary>
    Process m_Server;

    public UpdaterTests()
    {
        m_Drives = Path.Combine(DataFolder, "drives");
        m_Www = Path.Combine(DataFolder, "www");
        Directory.CreateDirectory(m_Drives);
        Directory.CreateDirectory(m_Www);
        Environment.SetEnvironmentVariable("DRIVES_ROOT", m_Drives);
    }

    string Watch => Path.Combine(m_Drives, "watch");

    /// <summary>
    /// The default config's hardware 4.0 and serial 0000001 match the path and firmware name Serve
    /// writes. The two old.txt files show which files an update removes.
    /// </summary>
    void MakeWatch(string config = "passw=1234\nvsoft=v2.3\nvhard=4.0\npseri=0001\nzseri=0000001\n")
    {
        Directory.CreateDirectory(Path.Combine(Watch, "DOC", "doc1"));
        Directory.CreateDirectory(Path.Combine(Watch, "SYS"));
        File.WriteAllText(Path.Combine(Watch, "config.dkb"), config);
        File.WriteAllText(Path.Combine(Watch, "old.txt"), "old");
        File.WriteAllText(Path.Combine(Watch, "DOC", "doc1", "info.txt"), "doc");
        File.WriteAllText(Path.Combine(Watch, "SYS", "old.txt"), "sys");
    }

    /// <summary>Writes the server's files for hardware 4.0 and serial 0000001 and starts it.</summary>
    void Serve(string vsoftTxt, string version = "2.5", params string[] zipEntries)
    {
        // vsoft.txt sits in the hardware folder. The firmware, named by serial, and SD/SD.zip sit
        // in a folder per version.
        string dir = Path.Combine(m_Www, "AlrerixOS", "4.0");
        Directory.CreateDirectory(Path.Combine(dir, version, "SD"));
        File.WriteAllText(Path.Combine(dir, "vsoft.txt"), vsoftTxt);
        File.WriteAllText(Path.Combine(dir, version, "0000001_firmware.bin"), "FW" + version);
        // With no entries given the zip holds only SYS/fonts.txt. Each entry's content is its own
        // name.
        using (var zip = ZipFile.Open(Path.Combine(dir, version, "SD", "SD.zip"), ZipArchiveMode.Create))
            foreach (string entry in zipEntries.DefaultIfEmpty("SYS/fonts.txt"))
                using (var w = new StreamWriter(zip.CreateEntry(entry).Open()))
                    w.Write(entry);
        int port = FreePort();
        m_Server = Process.Start(new ProcessStartInfo("python3", $"-m http.server --bind 127.0.0.1 {port} --directory \"{m_Www}\"")
        { RedirectStandardOutput = true, RedirectStandardError = true });
        m_Server.BeginOutputReadLine();
        m_Server.BeginErrorReadLine();
        // Polls up to 100 times, 100 ms apart, for about ten seconds at most, until a TCP
        // connection to the server succeeds.
        for (int i = 0; i < 100; i++)
        {
            try { using (new TcpClient("127.0.0.1", port)) break; }
            catch (SocketException) { Thread.Sleep(100); }
        }
        Scene.Updater.strUpdateServerAddress = "http://127.0.0.1:" + port;
    }

    /// <summary>
    /// Port 0 lets the system pick an unused port, which is read back and released for the server
    /// or for an address where nothing listens.
    /// </summary>
    static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// Relative paths with forward slashes in ordinal order compare stably with the expected
    /// arrays. Ordinal order puts upper-case DOC and SYS before config.dkb.
    /// </summary>
    string[] WatchFiles() => Directory.GetFiles(Watch, "*", SearchOption.AllDirectories)
        .Select(f => Path.GetRelativePath(Watch, f).Replace('\\', '/')).OrderBy(f => f, StringComparer.Ordinal).ToArray();

    bool Offered => Scene.Updater.mainWatchUpdaterCanvas.activeSelf && Scene.Updater.newVersionInfoGameobject.activeSelf;
    string Status => Scene.Updater.watchUpdateErrorInfoDebug.text;

    void CheckUpdate()
    {
        Run("wait 1"); // the watch shows up; its update button with it
        Run("click CheckWatchUpdateButton");
        // Five seconds of frames for the version text to download and be compared.
        Run("wait 5");
    }

    [Fact]
    public void NewerVersionOpensUpdaterWithChangeLog_NotNowCloses()
    {
        MakeWatch();
        Serve("version=2.5\nreplaceFiles=1\n\nVersion 2.5:\n- fixes\n");
        CheckUpdate();

        Assert.True(Offered);
        // The watch's "v2.3" is shown without its leading v.
        Assert.Equal("2.3", Scene.Updater.watchVersionText.text);
        // The changelog is the text from the first blank line on, leading newlines kept.
        Assert.Equal("\n\nVersion 2.5:\n- fixes\n", Scene.Updater.watchUpdaterChangelog.text);

        Run("click CancelUpdateButton");
        Assert.False(Scene.Updater.mainWatchUpdaterCanvas.activeSelf);
        // Cancelling closes the canvas and leaves the watch's files as they were.
        Assert.Contains("old.txt", WatchFiles());
    }

    [Fact]
    public void ReplaceFilesUpdate_ReplacesWatchContentWritesFirmware_ClosesWhenWatchTakenAway()
    {
        MakeWatch();
        Serve("version=2.5\nreplaceFiles=1\n\nlog", "2.5", "readme.txt", "SYS/fonts.txt");
        CheckUpdate();
        Run("click UpdateWatchButton");
        Run("wait 15");

        // A replace-files update removes both old.txt files, keeps config.dkb and the DOC tree,
        // unpacks the zip and writes firmware.bin.
        Assert.Equal(new[] { "DOC/doc1/info.txt", "SYS/fonts.txt", "config.dkb", "firmware.bin", "readme.txt" }, WatchFiles());
        Assert.Equal("FW2.5", File.ReadAllText(Path.Combine(Watch, "firmware.bin")));
        // The canvas stays open after the update and asks for the watch to be detached.
        Assert.True(Scene.Updater.detachWatchInfo.enabled);
        Assert.True(Scene.Updater.mainWatchUpdaterCanvas.activeSelf);

        // Moving the folder out of DRIVES_ROOT takes the watch away, and the canvas closes within
        // two seconds.
        Directory.Move(Watch, Path.Combine(DataFolder, "away"));
        Run("wait 2");
        Assert.False(Scene.Updater.mainWatchUpdaterCanvas.activeSelf);
    }

    [Fact]
    public void UpdateWithoutReplaceFiles_OnlyWritesFirmware()
    {
        MakeWatch();
        Serve("version=2.6\nreplaceFiles=0\n\nlog", "2.6");
        CheckUpdate();
        Run("click UpdateWatchButton");
        Run("wait 10");

        // With replaceFiles=0 nothing is removed or unpacked; only firmware.bin is added.
        Assert.Equal(new[] { "DOC/doc1/info.txt", "SYS/old.txt", "config.dkb", "firmware.bin", "old.txt" }, WatchFiles());
        Assert.Equal("FW2.6", File.ReadAllText(Path.Combine(Watch, "firmware.bin")));
    }

    [Theory]
    [InlineData("2.3")]
    [InlineData("2.2")]
    public void SameOrOlderServerVersion_NothingToDo(string version)
    {
        MakeWatch();
        Serve("version=" + version + "\nreplaceFiles=1\n\nlog", version);
        string[] before = WatchFiles();
        CheckUpdate();

        // A server version equal to or below 2.3 offers nothing, and the status reports a
        // successful read.
        Assert.False(Scene.Updater.mainWatchUpdaterCanvas.activeSelf);
        Assert.StartsWith("Reading VSOFT from WWW Path sucess!", Status);
        Assert.Equal(before, WatchFiles());
    }

    [Fact]
    public void ServerNotAnswering_ShowsErrorAndLeavesWatch()
    {
        MakeWatch();
        // A freshly freed port with no server behind it makes the request fail.
        Scene.Updater.strUpdateServerAddress = "http://127.0.0.1:" + FreePort();
        string[] before = WatchFiles();
        CheckUpdate();

        Assert.StartsWith("Error Reading from WWW Path", Status);
        Assert.False(Scene.Updater.mainWatchUpdaterCanvas.activeSelf);
        Assert.Equal(before, WatchFiles());
    }

    [Theory]
    [InlineData(false)]   // SD.zip answers 404
    [InlineData(true)]    // the server is out of reach for SD.zip only, back for the firmware
    public void SdContentNotDownloaded_StopsWithErrorBeforeFirmware(bool networkError)
    {
        MakeWatch();
        Serve("version=2.5\nreplaceFiles=1\n\nlog");
        CheckUpdate();
        string server = Scene.Updater.strUpdateServerAddress;
        // The address is changed only while the update starts, then restored so the firmware could
        // be fetched. The asserts show the update stops anyway.
        if (networkError) Scene.Updater.strUpdateServerAddress = "http://127.0.0.1:" + FreePort();
        else File.Delete(Path.Combine(m_Www, "AlrerixOS", "4.0", "2.5", "SD", "SD.zip"));
        Run("click UpdateWatchButton");
        Scene.Updater.strUpdateServerAddress = server;
        Run("wait 15");

        // The old files are already gone when the zip fails, DOC and config.dkb stay, and no
        // firmware is written.
        Assert.Equal(new[] { "DOC/doc1/info.txt", "config.dkb" }, WatchFiles());
        Assert.Equal("Cant download zip sd content file from server.", Status);
        Assert.True(Scene.Updater.watchUpdateErrorInfo.enabled);
    }

    [Fact]
    public void WaitsForWatch_AndImitatesMissingConfigLines()
    {
        Serve("version=2.5\nreplaceFiles=0\n\nlog");
        // The check starts before any watch folder exists, so the updater waits. The watch then
        // appears with no version, hardware or serial lines.
        Run("AlrerixWatchUpdater.CheckWatchUpdate");
        Run("wait 3");
        Assert.Equal("Waiting for watch connection...", Status);
        Assert.False(Scene.Updater.mainWatchUpdaterCanvas.activeSelf);

        MakeWatch("passw=1234\npseri=0001\n");
        Run("wait 8");
        Assert.True(Offered);
        Assert.Equal("1", Scene.Updater.watchVersionText.text); // imitated vsoft=v1.0 (was read as 0)

        Run("click UpdateWatchButton");
        Run("wait 10");
        Assert.Equal("FW2.5", File.ReadAllText(Path.Combine(Watch, "firmware.bin"))); // hardware 4.0, serial 0000001
    }

    [Theory]
    [InlineData("version=2.5\nreplaceFiles=1\n\nFirst\n\nSecond", true, "\n\nFirst\n\nSecond")]
    [InlineData("replaceFiles=1\nversion=2.5", true, "")]
    [InlineData("version=two\nreplaceFiles=1\n\nlog", false, "Cant parse WWWW Soft number! : two")]
    public void ServerDataParsing(string vsoftTxt, bool offered, string changeLogOrStatus)
    {
        MakeWatch();
        Serve(vsoftTxt);
        CheckUpdate();

        Assert.Equal(offered, Offered);
        // A changelog with its own blank lines is kept whole. With no blank line the changelog is
        // empty but the update is still offered. A version that doesn't parse is not offered, and
        // the status names it.
        Assert.Equal(changeLogOrStatus, offered ? Scene.Updater.watchUpdaterChangelog.text : Status);
    }

    [Fact]
    public void ZipEntriesThatLeaveTheWatchAreSkipped()
    {
        MakeWatch();
        // "../escape.txt" would land beside the watch and must not be written. "SYS/../inside.txt"
        // resolves to the watch root, so it is kept as inside.txt.
        Serve("version=2.5\nreplaceFiles=1\n\nlog", "2.5", "../escape.txt", "SYS/../inside.txt", "SYS/ok.txt");
        CheckUpdate();
        Run("click UpdateWatchButton");
        Run("wait 15");

        Assert.False(File.Exists(Path.Combine(m_Drives, "escape.txt")));
        Assert.Equal(new[] { "DOC/doc1/info.txt", "SYS/ok.txt", "config.dkb", "firmware.bin", "inside.txt" }, WatchFiles());
    }

    /// <summary>
    /// Stops the server first, restores DRIVES_ROOT, then runs the base exception check and folder
    /// cleanup.
    /// </summary>
    public override void Dispose()
    {
        if (m_Server != null && !m_Server.HasExited)
        {
            m_Server.Kill();
            m_Server.WaitForExit();
        }
        Environment.SetEnvironmentVariable("DRIVES_ROOT", m_OldDrivesRoot);
        base.Dispose();
    }
}
