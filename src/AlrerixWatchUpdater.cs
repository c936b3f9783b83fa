/*
 * Checks a connected watch against an update server and, once the user approves, rewrites the
 * watch drive and its firmware. StartUpdatingWatch does the work as one coroutine: it waits for
 * the watch, reads the version lines of its DKB config, fetches vsoft.txt for the hardware version
 * and compares software versions. UI buttons drive it through shared fields: CheckWatchUpdate
 * starts it, StartUpdateWatch sets the approval flag it polls, and CancelWatchUpdating stops and
 * disposes it. When the server asks for file replacement, the drive is cleared and SD.zip is
 * unpacked onto it before firmware.bin is written; the routine then waits for the watch to be
 * unplugged.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class AlrerixWatchUpdater : MonoBehaviour
{
    public AlrerixWatchUploader watchUploader;
    public GameObject mainWatchUpdaterCanvas;
    public TMP_InputField watchUpdaterChangelog;
    public GameObject newVersionInfoGameobject;
    public GameObject watchUpdaterProgress;
    public Slider watchUpdatingProgress;

    public TextMeshProUGUI watchCurrentlyUpdatingInfo;
    public TextMeshProUGUI watchUpdateSuccessInfo;
    public TextMeshProUGUI watchUpdateErrorInfo;
    public TextMeshProUGUI detachWatchInfo;
    public TextMeshProUGUI watchUpdateErrorInfoDebug;

    public GameObject cancelWatchUpdateButton;

    public TextMeshProUGUI watchVersionText;

    /// <summary>
    /// The update server's address, set in the scene; the paths /AlrerixOS/... follow it.
    /// </summary>
    public string strUpdateServerAddress = "https://alrerix.example";

    /// <summary>
    /// The handle is what StopCoroutine needs, while the enumerator is kept separately so
    /// CancelWatchUpdating can dispose the same routine.
    /// </summary>
    Coroutine watchUpdaterCoroutine;
    IEnumerator watchUpdaterRoutine;
    private void Start()
    {
        // All three update panels start hidden and are only shown by StartUpdatingWatch once the
        // server has a newer version.
        mainWatchUpdaterCanvas.active = false;
        newVersionInfoGameobject.active = false;
        watchUpdaterProgress.active = false;
    }
    public void OfficeLicenseIsCorrect()
    {
        // Each call starts another endless watcher loop; nothing here stops it.
        StartCoroutine(WatchConnectionChecker());
    }

    public void CheckWatchUpdate()
    {
        // A second check restarts the routine from the beginning instead of running two updates at
        // once.
        if (watchUpdaterCoroutine != null)
            StopCoroutine(watchUpdaterCoroutine);

        watchUpdaterCoroutine = StartCoroutine(watchUpdaterRoutine = StartUpdatingWatch());
    }

    /// <summary>
    /// Values parsed from the server's vsoft.txt; a field whose line is absent keeps its default
    /// (0, false, or the changelog rule below).
    /// </summary>
    struct ServerUpdateData
    {
        public float SoftVersion;
        public bool ReplaceFiles;
        public string ChangeLog;
    };

    ServerUpdateData ReadServerData(string serverFile)
    {
        // Splitting on '\r' and '\n' separately leaves empty entries for CRLF text; they match no
        // key and are ignored.
        string[] serverLines = serverFile.Split(new[] { '\r', '\n' });

        //We should have data in thos lines
        ServerUpdateData serverData = new ServerUpdateData();

        //Each line
        foreach (var serverLine in serverLines)
        {
            if (serverLine.Contains("version="))
            {
                // Removing the key length assumes the key starts the line, e.g. "version=2.4"
                // leaves "2.4".
                string strServerVersion = serverLine.Remove(0, "version=".Length);

                float fSoftNrInServer = 0;
                if (!float.TryParse(strServerVersion, NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fSoftNrInServer))
                {
                    ShowCurrentStatusText(string.Format("Cant parse WWWW Soft number! : {0}", strServerVersion));

                    // An unparsable version becomes 0, so the local version never compares lower
                    // and no update is offered.
                    serverData.SoftVersion = 0;
                }
                else
                {
                    serverData.SoftVersion = fSoftNrInServer;
                }
            }
            else if (serverLine.Contains("replaceFiles="))
            {
                string strShouldReplaceFiles = serverLine.Remove(0, "replaceFiles=".Length);
                serverData.ReplaceFiles = false;
                // Only the exact text "1" turns replacement on; "true" or "1 " leave it false.
                if (strShouldReplaceFiles == "1")
                    serverData.ReplaceFiles = true;

            }

        }

        // Only an LF blank line ("\n\n") starts the changelog, and the changelog keeps those two
        // newlines. With none found, the start is the text length and the changelog is empty.
        int changeLogStart = serverFile.IndexOf("\n\n");
        if (changeLogStart < 0)
            changeLogStart = serverFile.Length;
        serverData.ChangeLog = serverFile.Substring(changeLogStart, serverFile.Length - changeLogStart);
        return serverData;
    }

    /// <summary>
    /// Set by StartUpdateWatch, polled by StartUpdatingWatch while the new-version prompt is shown,
    /// and cleared by FinishWatchUpdating so a later run asks again.
    /// </summary>
    bool bWatchUpdateApproved = false;
    public void StartUpdateWatch()
    {
        bWatchUpdateApproved = true;
    }

    public void CancelWatchUpdating()
    {
        FinishWatchUpdating();
        // Stopping a coroutine skips its using blocks; disposing it runs them, releasing its web requests.
        (watchUpdaterRoutine as IDisposable)?.Dispose();
    }

    IEnumerator WatchConnectionChecker()
    {
        // Remembers the previous frame's state so the message is logged once per plug-in, on the
        // change from disconnected to connected, not every frame.
        bool bLastWatchConnection = false;
        while (true)
        {
            yield return new WaitForEndOfFrame();

            if (!bLastWatchConnection && watchUploader.IsWatchConnected())
            {
                Debug.Log("macOS - updating watch is disabled.");
            }

            bLastWatchConnection = watchUploader.IsWatchConnected();
        }
    }

    void FinishWatchUpdating()
    {
        // Hides the updater UI and clears approval before stopping the routine, so a cancelled run
        // leaves the panels closed and the next run asks for approval again.
        mainWatchUpdaterCanvas.active = false;
        
        bWatchUpdateApproved = false;

        if (watchUpdaterCoroutine != null)
            StopCoroutine(watchUpdaterCoroutine);

        newVersionInfoGameobject.active = false;
        watchUpdaterProgress.active = false;
    }

    private static bool IsInsideFolder(string baseFolder, string candidate)
    {
        // An empty base means the current directory; GetFullPath resolves ".." segments, so an
        // entry like "../x" resolves above the base.
        string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
        // The trailing separator keeps a sibling such as "/Volumes/WATCH2" from passing as inside
        // "/Volumes/WATCH".
        if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) && !basePath.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            basePath += Path.DirectorySeparatorChar;
        string fullPath = Path.GetFullPath(candidate);
        // Case is ignored in the prefix match.
        return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
    }

    void ShowCurrentStatusText(string strText, bool bShowOnStatus = false)
    {
        // Every message goes to the debug label and the log; the main status label changes only
        // when bShowOnStatus is true.
        watchUpdateErrorInfoDebug.text = strText;
        Debug.Log("Watch Update: " + strText);
        if (bShowOnStatus)
            watchCurrentlyUpdatingInfo.text = strText;
    }

    IEnumerator StartUpdatingWatch()
    {
        ShowCurrentStatusText("Updating watch...");
        yield return new WaitForSeconds(1);

        ShowCurrentStatusText("Waiting for watch connection...");

        // Polls once per frame; there is no timeout, so the routine waits until a watch appears or
        // it is stopped.
        while (!watchUploader.IsWatchConnected())
        {
            yield return new WaitForEndOfFrame();
        }

        string[] lines = File.ReadAllLines(watchUploader.GetFile_DkbPath());

        string strVHardString = string.Empty;
        string strVSoftString = string.Empty;
        string strZSeriString = string.Empty;

        // Each key is found by substring anywhere in the line, and a later matching line
        // overwrites an earlier one.
        foreach (var line in lines)
        {
            if (line.Contains("vhard"))
                strVHardString = line;
            if (line.Contains("vsoft"))
                strVSoftString = line;

            if (line.Contains("zseri"))
                strZSeriString = line;
        }

        #region Imitating Dkb files if it doesn't exist.

        if (strVHardString == string.Empty)
        {
            ShowCurrentStatusText("No VHARD line i DKB... imitate it", false);
            yield return new WaitForSeconds(1);
            strVHardString = "vhard=4.0";
        }
        if (strVSoftString == string.Empty)
        {
            ShowCurrentStatusText("No vsoft line i DKB... imitate it", false);
            yield return new WaitForSeconds(1);
            // The imitated line has the "v" that config.dkb has (vsoft=v2.3) and that the read below skips.
            strVSoftString = "vsoft=v1.0";
        }
        if (strZSeriString == string.Empty)
        {
            ShowCurrentStatusText("No vzeri line i DKB... imitate it", false);
            yield return new WaitForSeconds(1);
            strZSeriString = "vzeri=0000001";
        }

        #endregion

        // Everything after the first '=' is kept, e.g. "vhard=4.0" gives "4.0".
        int iEqualIndex = strVHardString.IndexOf('=') + 1;
        string strVHARDVersionNumber = strVHardString.Substring(iEqualIndex, strVHardString.Length - iEqualIndex);

        // The extra +1 skips the "v" after '=', e.g. "vsoft=v2.3": IndexOf gives 5, start 7, value
        // "2.3".
        iEqualIndex = strVSoftString.IndexOf('=') + 1 + 1;
        string strVSoftVersionNumber = strVSoftString.Substring(iEqualIndex, strVSoftString.Length - iEqualIndex);

        iEqualIndex = strZSeriString.IndexOf('=') + 1;
        string strVZeriVersionNumber = strZSeriString.Substring(iEqualIndex, strZSeriString.Length - iEqualIndex);

        // With hardware "4.0" this asks for <server>/AlrerixOS/4.0/vsoft.txt.
        string strWWWPathSoft = strUpdateServerAddress + "/AlrerixOS/" + strVHARDVersionNumber + "/vsoft.txt";

        float fSoftNrInDKB = 0;
        // Invariant culture makes "2.3" parse the same whatever the machine's locale; the double
        // parse is tried only if the float parse fails.
        if (!float.TryParse(strVSoftVersionNumber, NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fSoftNrInDKB))
        {
            double val;
            if (!double.TryParse(strVSoftVersionNumber, NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out val))
            {
                ShowCurrentStatusText("Cant parse DKB Soft number! : ");
                yield return new WaitForSeconds(1);
            }
            fSoftNrInDKB = (float)val;
        }


        watchVersionText.text = fSoftNrInDKB.ToString();

        watchUpdatingProgress.value = 0.1f;
        ShowCurrentStatusText("Aktualizacja zegarka w toku...", true);
        // The using block disposes the request even when CancelWatchUpdating disposes the routine
        // mid-download.
        using (WWW pathWWW = new WWW(strWWWPathSoft))
        {
            yield return pathWWW;

            // On a failed fetch the routine shows the error and falls through to its end; the
            // updater UI is never opened.
            if (!string.IsNullOrEmpty(pathWWW.error))
            {
                ShowCurrentStatusText("Error Reading from WWW Path : " + strWWWPathSoft + " do you have internet? error: " + pathWWW.error);
                yield return new WaitForSeconds(1);
            }
            else
            {
                ShowCurrentStatusText("Reading VSOFT from WWW Path sucess! : " + strWWWPathSoft);
                yield return new WaitForSeconds(1);


                //Return softServerData struct
                ServerUpdateData serverData = ReadServerData(pathWWW.text);

                float fZeriNrInDKB = 0;
                // The parsed number is only used to report a parse failure; the URL below uses the
                // zeri text as it stands, leading zeros kept.
                if (!float.TryParse(strVZeriVersionNumber, NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fZeriNrInDKB))
                {
                    ShowCurrentStatusText("Cant parse ZERI DKB number! : ");
                    yield return new WaitForSeconds(1);
                }

                //IF THIS VERSION IS MINOR THEN SERVER VERSION
                if (fSoftNrInDKB < serverData.SoftVersion)
                {
                    mainWatchUpdaterCanvas.active = true;
                    newVersionInfoGameobject.active = true;

                    watchUpdaterChangelog.text = serverData.ChangeLog;

                    // Blocks here, one frame at a time, until the user approves through
                    // StartUpdateWatch or the routine is stopped.
                    while (bWatchUpdateApproved == false)
                    {
                        yield return new WaitForEndOfFrame();
                    }

                    // All status labels are hidden first so only the in-progress label is turned
                    // back on for the update phase.
                    watchCurrentlyUpdatingInfo.enabled = false;
                    watchUpdateSuccessInfo.enabled = false;
                    watchUpdateErrorInfo.enabled = false;
                    watchUpdateErrorInfoDebug.enabled = false;

                    detachWatchInfo.enabled = false;


                    newVersionInfoGameobject.active = false;
                    watchUpdaterProgress.active = true;
                    cancelWatchUpdateButton.active = true;

                    watchCurrentlyUpdatingInfo.enabled = true;

                    ShowCurrentStatusText("Usuwanie starej wersji z zegarka...", true);
                    watchUpdatingProgress.value = 0.2f;

                    //delete Directories
                    string watchPath = watchUploader.GetWatchDriveName();

                    if (serverData.ReplaceFiles == true)
                    {
                        DirectoryInfo watchDirectory = new DirectoryInfo(watchPath);
                        DirectoryInfo[] dirs = watchDirectory.GetDirectories();

                        // Hidden directories are left untouched, and of the rest, "DOC" and any
                        // name containing ".Spotlight" survive; everything else is deleted
                        // recursively.
                        foreach (DirectoryInfo dir in dirs.Where(x => !x.Attributes.HasFlag(FileAttributes.Hidden)))
                        {
                            if (dir.Name != "DOC" && !dir.Name.Contains(".Spotlight"))
                                Directory.Delete(dir.FullName, true);

                            // Each deleted entry nudges the bar by 0.01 while it is below 0.3, so
                            // deletion fills 0.2 to 0.3 at most.
                            if (watchUpdatingProgress.value < 0.3f)
                                watchUpdatingProgress.value += 0.01f;

                            // The pause lets a frame render between deletions, so the bar visibly
                            // moves.
                            yield return new WaitForSeconds(0.1f);
                        }


                        //delete files in main folder
                        string[] fileEntries = Directory.GetFiles(watchPath);
                        foreach (string fileName in fileEntries)
                        {
                            // config.dkb is kept so the version lines survive the wipe; the check
                            // is an exact string match against the GetFiles result.
                            string path = Path.Combine(watchPath, "config.dkb");
                            if (fileName != path)
                                File.Delete(fileName);

                            if (watchUpdatingProgress.value < 0.3f)
                                watchUpdatingProgress.value += 0.01f;

                            yield return new WaitForSeconds(0.1f);
                        }


                        // With hardware "4.0" and server version 2.4 this is
                        // <server>/AlrerixOS/4.0/2.4/SD/SD.zip; the invariant format keeps the dot
                        // in the version.
                        string strSdContentPathWWW = strUpdateServerAddress + "/AlrerixOS/" + strVHARDVersionNumber + "/" + string.Format(CultureInfo.InvariantCulture, "{0}", serverData.SoftVersion) + "/SD/SD.zip";
                        //Download and unpack new version...
                        ShowCurrentStatusText("Pobieranie nowej wersji z serwera...", true);
                        watchUpdatingProgress.value = 0.3f;
                        
                        string downloadingPath = Path.Combine(watchPath, "newVersion.zip");
                        using (UnityWebRequest webRequest = UnityWebRequest.Get(strSdContentPathWWW))
                        {
                            // The body is streamed straight into newVersion.zip on the watch drive
                            // instead of being held in memory.
                            webRequest.downloadHandler = new DownloadHandlerFile(downloadingPath);

                            yield return webRequest.SendWebRequest();
                            
                            // On failure the partial zip is removed and the routine ends here with
                            // the error labels showing; the updater canvas stays open until
                            // cancelled.
                            if (webRequest.isNetworkError || webRequest.isHttpError)
                            {
                                watchCurrentlyUpdatingInfo.enabled = false;
                                watchUpdateErrorInfo.enabled = true;
                                watchUpdateErrorInfoDebug.enabled = true;
                                ShowCurrentStatusText("Cant download zip sd content file from server.");
                                File.Delete(downloadingPath);
                                yield return new WaitForSeconds(1);
                                yield break;
                            }
                            else
                            {
                                ShowCurrentStatusText("Rozpakowywanie nowej wersji... Prosimy o cierpliwość, może to chwilę potrwać.", true);
                                ShowCurrentStatusText("Reading ZIP file from : " + strSdContentPathWWW);

                                yield return new WaitForSeconds(0.5f);

                                //Unpacking Zip file
                                using (ZipInputStream zipStream = new ZipInputStream(File.OpenRead(downloadingPath)))
                                {
                                    ZipEntry ze;
                                    // Entries are read in sequence from one stream; GetNextEntry
                                    // positions Read at the start of each entry's data.
                                    while ((ze = zipStream.GetNextEntry()) != null)
                                    {
                                        // Get the file name of the file within the zip.
                                        string entry = ze.Name;

                                        // Skip entries that would land outside the watch drive.
                                        string entryTargetPath = Path.Combine(watchPath, entry);
                                        // An entry whose resolved path falls outside the drive is
                                        // logged and skipped, and extraction continues with the
                                        // next entry.
                                        if (!IsInsideFolder(watchPath, entryTargetPath))
                                        {
                                            ShowCurrentStatusText("Skipping zip entry outside watch drive: " + entry);
                                            continue;
                                        }

                                        // Get the path of the file within the zip.
                                        string entryDirPath = Path.GetDirectoryName(entry);
                                        string entryFileName = Path.GetFileName(entry);

                                        // Create a directory matching the zip file directory.
                                        if (entryDirPath.Length > 0)
                                        {
                                            Directory.CreateDirectory(Path.Combine(watchPath, entryDirPath));
                                        }

                                        // A directory entry has an empty file name, so only its
                                        // folder is created.
                                        if (entryFileName != string.Empty)
                                        {
                                            using (FileStream streamWriter = File.Create(entryTargetPath))
                                            {
                                                int size = 2048;
                                                byte[] buff = new byte[2048];
                                                while (true)
                                                {
                                                    // Read returns 0 at the end of the current entry,
                                                    // which ends the copy for that file.
                                                    size = zipStream.Read(buff, 0, buff.Length);
                                                    if (size > 0)
                                                    {
                                                        streamWriter.Write(buff, 0, size);
                                                    }
                                                    else
                                                    {
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        ShowCurrentStatusText("Wgrywanie plików do zegarka...", true);
                        watchUpdatingProgress.value = 0.6f;
                        yield return new WaitForSeconds(0.5f);

                        // The downloaded archive sits in the drive root, so it is removed after
                        // unpacking to leave only the unpacked files.
                        if (File.Exists(downloadingPath))
                        {
                            File.Delete(downloadingPath);
                        }
                    }

                    // Same base as SD.zip plus the zeri text, e.g.
                    // .../4.0/2.4/0000001_firmware.bin; this step runs whether or not files were
                    // replaced.
                    string strFirmwareWWPath =strUpdateServerAddress + "/AlrerixOS/" + strVHARDVersionNumber + "/" + string.Format(CultureInfo.InvariantCulture, "{0}", serverData.SoftVersion) + "/" + strVZeriVersionNumber + "_firmware.bin";

                    ShowCurrentStatusText("Aktualizowanie firmware...", true);
                    watchUpdatingProgress.value = 0.8f;

                    yield return new WaitForSeconds(1);

                    //Get new firmware.bin
                    using (WWW firmwareWWW = new WWW(strFirmwareWWPath))
                    {
                        yield return firmwareWWW;

                        // A failed firmware fetch shows the error labels and ends the routine
                        // without writing firmware.bin; the canvas stays open.
                        if (!string.IsNullOrEmpty(firmwareWWW.error))
                        {
                            watchCurrentlyUpdatingInfo.enabled = false;
                            watchUpdateErrorInfo.enabled = true;
                            watchUpdateErrorInfoDebug.enabled = true;
                            ShowCurrentStatusText("Error Reading FIRMWARE WWW Path : " + strFirmwareWWPath + " do you have internet? error: " + firmwareWWW.error);
                        }
                        else
                        {
                            ShowCurrentStatusText("Reading FIRMWARE from WWW Path sucess! : ");

                            ////Now replace current firmware.bin with new one... and restart watch

                            Byte[] newFirmware = firmwareWWW.bytes;

                            // FileMode.Create overwrites an existing firmware.bin; the drive name
                            // is joined by plain concatenation rather than Path.Combine.
                            using (BinaryWriter bw = new BinaryWriter(File.Open(watchUploader.GetWatchDriveName() + "firmware.bin", FileMode.Create)))
                            {
                                bw.Write(newFirmware);
                                bw.Flush();
                                bw.Close();

                                ShowCurrentStatusText("Saving FIRMWARE sucess! : ");

                                watchUpdatingProgress.value = 0.9f;

                                yield return new WaitForSeconds(1);
                                watchUpdatingProgress.value = 1f;

                                watchCurrentlyUpdatingInfo.enabled = false;
                                watchUpdateSuccessInfo.enabled = true;
                                yield return new WaitForSeconds(3);
                            }

                            //restart watch. Check it is restarted and finish whole this operation.
                            watchCurrentlyUpdatingInfo.enabled = false;
                            watchUpdateSuccessInfo.enabled = false;
                            watchUpdateErrorInfo.enabled = false;

                            // Only the detach prompt is left on screen, and cancelling is removed,
                            // while the routine waits for the unplug below.
                            detachWatchInfo.enabled = true;

                            cancelWatchUpdateButton.active = false;


                            yield return new WaitForSeconds(1);

                            // The update counts as finished only once the watch disconnects, after
                            // which the UI is closed.
                            while (watchUploader.IsWatchConnected())
                            {
                                yield return new WaitForEndOfFrame();
                            }

                            FinishWatchUpdating();

                        }
                    }



                }
            }
        }

        yield return null;
    }
}
