/*
 * Detects a watch mounted as a drive, mirrors its connection in the UI, edits its config file and
 * copies chosen document folders into its DOC folder. DeviceSearcherCoroutine, started in Start,
 * polls every drive twice a second for a config.dkb file. On the first find it reads the password,
 * versions and pen values, and on every poll it sets bWatchConnected through WatchConnected or
 * WatchDisconnected. Upload requests stop any earlier upload coroutine and start
 * LookForDeviceAndUploadToWatch, which waits for that flag, cleans and copies each ticked folder
 * and raises FilesUploaded when done. CancelWaitingForWatch, which also runs when the dialog is
 * canceled, raises FilesUploaded too.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Assets.Scripts.Utils;
using SimpleDiskUtils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AlrerixWatchUploader : MonoBehaviour
{
    public event Action<bool> FilesUploaded;

    public AlrerixProgressBar alrerixProgressBar;

    public AlrerixDialogs alrerixDialogs;

    public AlrerixOfficeManager officeManager;

    public GameObject saveToWatchBtn;

    public Image watchIcon;
    public InputField watchPasswordInputField;
    public InputField penAddressInputField;
    public TMP_InputField penPasswordInputField;
    public GameObject connectedLabel;
    public GameObject watchFiles;

    public TextMeshProUGUI selectDocumentsText;

    public GameObject WatchConnectedIcons;

    public Text softVersionLabel;

    public Button saveToWatchEditModeBtn;
    public Image saveToWatchEditModeBtnImg;



    /// <summary>
    /// Set only by WatchConnected and WatchDisconnected, which the search calls on every poll; the
    /// search also checks it to decide whether to read the config again.
    /// </summary>
    private bool bWatchConnected;

    /// <summary>
    /// Reset to empty at the start of each poll and set to the drive holding config.dkb, so it
    /// stays empty while no watch is found.
    /// </summary>
    string strWatchDriveName = string.Empty;
    string strWatchConfigFile = string.Empty;
    string strWatchConfigText = string.Empty;
    string strWatchCurrentPass = string.Empty;
    string currentPenAddress = string.Empty;

    string hardwareVersion;
    string softVersion;

    /// <summary>
    /// While this is true, the search coroutine skips its drive scan and leaves the connection
    /// state as it is.
    /// </summary>
    bool savingInProces = false;


    /// <summary>
    /// Handle of the running upload coroutine, kept so that a new request or a cancel can stop it;
    /// null when none is running.
    /// </summary>
    Coroutine LookForDeviceCoroutine = null;

    void Start()
    {
        // Canceling the waiting dialog stops the pending upload.
        alrerixDialogs.OnDialogCanceled += CancelWaitingForWatch;
        selectDocumentsText.enabled = false;
        StartCoroutine(DeviceSearcherCoroutine());
    }

    /// <summary>
    /// Runs on every poll that finds the watch, not only on a change, so each call just sets the
    /// same UI state again.
    /// </summary>
    void WatchConnected()
    {
        bWatchConnected = true;
        saveToWatchEditModeBtn.enabled = true;
        saveToWatchEditModeBtnImg.color = saveToWatchEditModeBtnImg.color.EnableImgColor();

        watchIcon.color = Color.white;
        WatchConnectedIcons.active = true;
        saveToWatchBtn.SetActive(true);

        watchFiles.SetActive(true);
        connectedLabel.SetActive(false);
    }
    void WatchDisconnected()
    {
        bWatchConnected = false;

        saveToWatchEditModeBtn.enabled = false;
        saveToWatchEditModeBtnImg.color = saveToWatchEditModeBtnImg.color.DisableImgColor();

        // Greys the watch icon and makes it mostly transparent while no watch is present.
        watchIcon.color = new Color(0.5f, 0.5f, 0.5f, 0.25f);
        WatchConnectedIcons.active = false;
        saveToWatchBtn.SetActive(false);

        watchFiles.SetActive(false);
        connectedLabel.SetActive(true);
    }

    public void UploadFileToWatch(FileInfoScrollItem fileInfoScrollItem)
    {
        FileInfoScrollItem[] fileInfoScrollItems = { fileInfoScrollItem };
        alrerixDialogs.ShowWaitingForWatchDialog();

        // Stops any upload already waiting or running before a new one starts. It hides the dialog
        // just shown and raises FilesUploaded, and the new coroutine shows the dialog again as
        // soon as it starts.
        CancelWaitingForWatch();

        LookForDeviceCoroutine = StartCoroutine(LookForDeviceAndUploadToWatch(fileInfoScrollItems));
    }

    public void UploadFilesToWatch()
    {
        // All rows are passed on, ticked or not; the upload coroutine skips unticked rows, but its
        // progress counts every row.
        var files = officeManager.filesManager.GetCurrentFiles();

        bool bIsAnyFileSelected = false;

        for (var i = 0; i < files.Length; i++)
        {
            if (files[i].bIsTicked)
            {
                bIsAnyFileSelected = true;
                break;
            }
        }

        if (bIsAnyFileSelected == false)
        {
            selectDocumentsText.enabled = true;
            // With nothing ticked, the hint is shown and then hidden again, by method name, after
            // one second.
            Invoke("HideSelectFileInfoText", 1.0f);
        }
        else
        {
            alrerixDialogs.ShowWaitingForWatchDialog();
            CancelWaitingForWatch();

            LookForDeviceCoroutine = StartCoroutine(LookForDeviceAndUploadToWatch(files));
        }
    }

    void HideSelectFileInfoText()
    {
        selectDocumentsText.enabled = false;
    }

    public string GetWatchDriveName()
    {
        return strWatchDriveName;
    }

    public bool IsWatchConnected()
    {
        return bWatchConnected;
    }

    public string GetFile_DkbPath()
    {
        return strWatchConfigFile;
    }

    class CopyDir
    {
        /// <summary>
        /// A missing source folder is skipped without error, so nothing is created on the target.
        /// </summary>
        public static void Copy(string sourceDirectory, string targetDirectory)
        {
            if (Directory.Exists(sourceDirectory) == false)
            {
                return;
            }

            DirectoryInfo diSource = new DirectoryInfo(sourceDirectory);
            DirectoryInfo diTarget = new DirectoryInfo(targetDirectory);

            CopyAll(diSource, diTarget);
        }

        public static void CopyAll(DirectoryInfo source, DirectoryInfo target)
        {
            // Creating a directory that already exists does nothing, so copying onto a folder
            // already on the watch merges into it, and CopyTo with true overwrites files of the
            // same name.
            Directory.CreateDirectory(target.FullName);

            // Copy each file into the new directory.
            foreach (FileInfo fi in source.GetFiles())
            {
                fi.CopyTo(Path.Combine(target.FullName, fi.Name), true);
            }

            // Copy each subdirectory using recursion.
            foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
            {
                DirectoryInfo nextTargetSubDir =
                    target.CreateSubdirectory(diSourceSubDir.Name);
                CopyAll(diSourceSubDir, nextTargetSubDir);
            }
        }
    }
    IEnumerator DeviceSearcherCoroutine()
    {
        // A drive that once threw anything other than an access error is remembered here and
        // skipped on every later poll for as long as the coroutine runs.
        List<string> badDrives = new List<string>();

        while (true)
        {
            if (savingInProces == false)
            {
                // Cleared before the scan so that a watch removed since the last poll leaves it
                // empty and leads to WatchDisconnected below.
                strWatchDriveName = string.Empty;

                string[] driveNames = DiskUtils.GetDriveNames();

                string drive = string.Empty;

                foreach (var drv in driveNames)
                {
                    // skip bad drives
                    bool bSkip = false;

                    for (int b = 0; b < badDrives.Count; b++)
                    {
                        if (drv == badDrives[b])
                        {
                            bSkip = true;
                            break;
                        }
                    }
                    if (bSkip)
                    {
                        continue;
                    }

                    // Recorded before the try so the catch below can mark this drive as bad.
                    drive = drv;

                    try
                    {
                        string[] files = Directory.GetFiles(drv);

                        // Only drives with between 1 and 50 top-level files are searched for the
                        // config file.
                        if (files == null || files.Length == 0 || files.Length > 50)
                        {
                            continue;
                        }

                        for (int f = 0; f < files.Length; f++)
                        {
                            // Matches any path that contains the name, not only an exact file
                            // name.
                            if (files[f].Contains("config.dkb"))
                            {
                                // Config values are read only while no watch is marked connected,
                                // so later polls confirm the drive without reading the file again
                                // or overwriting the input fields.
                                if (bWatchConnected == false)
                                {
                                    strWatchConfigFile = files[f];

                                    using (StreamReader reader = new StreamReader(files[f]))
                                    {
                                        string fileContent = reader.ReadToEnd();

                                        // Each value is a fixed-length slice right after its key:
                                        // four characters for the password, software version and
                                        // pen, three for the hardware version.
                                        int passStart = fileContent.IndexOf("passw=") + "passw=".Length;
                                        string currPass = fileContent.Substring(passStart, 4);

                                        int softVersionStart = fileContent.IndexOf("vsoft=");
                                        softVersion = fileContent.Substring(softVersionStart + "vsoft=".Length, 4);

                                        int hardwareVersionStart = fileContent.IndexOf("vhard=");
                                        hardwareVersion = fileContent.Substring(hardwareVersionStart + "vhard=".Length, 3);


                                        int penStart = fileContent.IndexOf("pseri=");
                                        string penAddress = fileContent.Substring(penStart + "pseri=".Length, 4);

                                        strWatchConfigText = fileContent;
                                        strWatchCurrentPass = currPass;
                                        currentPenAddress = penAddress;

                                        watchPasswordInputField.text = currPass;

                                        softVersionLabel.text = softVersion;

                                        penAddressInputField.text = penAddress;

                                        reader.Close();
                                    }
                                }


                                // The break below ends only the file loop; later drives are still
                                // scanned, and if several hold the config file the last one wins.
                                strWatchDriveName = drv;

                                break;
                            }

                        }
                    }
                    catch (UnauthorizedAccessException e)
                    {
                        // Access errors are logged but do not mark the drive as bad, so it is
                        // tried again on the next poll.
                        UnityEngine.Debug.LogError("Excpetion unauthorized access: " + e.Message);
                    }
                    catch (System.Exception e)
                    {

                        badDrives.Add(drive);
                        UnityEngine.Debug.LogError("Exception ! " + e.Message);
                    }
                }

                try
                {

                    if (strWatchDriveName != string.Empty)
                    {
                        WatchConnected();
                    }
                    else
                    {

                        if (bWatchConnected)
                        {
                            UnityEngine.Debug.Log("Watch disconnected! ");
                        }
                        WatchDisconnected();
                    }

                }
                catch (System.Exception e)
                {
                    UnityEngine.Debug.LogError("Exception ! " + e.Message);
                }
            }


            // Waits half a second between polls, also while the scan is paused.
            yield return new WaitForSeconds(0.5f);
        }
    }

    public void OpenProgramExplorer()
    {
        string path = Application.persistentDataPath + "\\AlrerixOfficeMainDir\\";
        path = path.Replace(@"/", @"\");   // explorer doesn't like front slashes

        // The /select switch makes Explorer open the parent folder with the given entry
        // highlighted.
        Process.Start("explorer.exe", "/select," + @path);
    }

    public void SavePassword()
    {
        // Pauses the drive scan while the file is rewritten; both the normal path and the failing
        // path clear the flag again.
        savingInProces = true;
        try
        {
            // With no watch connected, nothing is written.
            if (bWatchConnected)
            {

                string password = watchPasswordInputField.text;
                string penAddress = penAddressInputField.text;

                string[] lines = File.ReadAllLines(strWatchConfigFile);

                List<string> newLines = new List<string>(lines.Length);
                foreach (string line in lines)
                {
                    // Any line containing a key is replaced whole: with 5678 in the field, a line
                    // passw=1234 becomes passw=5678. Other lines are kept unchanged and in order.
                    if (line.Contains("passw="))
                    {
                        newLines.Add("passw=" + password);
                    }
                    else if (line.Contains("pseri="))
                    {
                        newLines.Add("pseri=" + penAddress);
                    }
                    else
                    {
                        newLines.Add(line);
                    }
                        
                } 

                File.WriteAllText(strWatchConfigFile, string.Empty);
                File.WriteAllLines(strWatchConfigFile, newLines);
            }
            savingInProces = false;
        }
        catch (System.Exception e)
        {
            UnityEngine.Debug.LogException(e);
            savingInProces = false;
        }
    }

    /// <summary>
    /// Waits frame by frame until the search finds the watch, then copies each ticked item into DOC
    /// on the watch; a watch taken away meanwhile ends the copying.
    /// </summary>
    IEnumerator LookForDeviceAndUploadToWatch(FileInfoScrollItem[] filesItems)
    {
        // Runs at once when the coroutine is started, showing again the dialog that the caller's
        // cancel just hid.
        alrerixDialogs.ShowWaitingForWatchDialog();
        // Checked every frame; the search coroutine sets the flag, so the wait ends within one
        // poll of the watch appearing.
        while (bWatchConnected == false)
        {
            yield return new WaitForEndOfFrame();
        }


        alrerixDialogs.HideDialog();

        alrerixProgressBar.ShowProgressBar(false);

        if (filesItems != null)
        {
            int filesCount;

            for (int fileIndex = 0; fileIndex < filesItems.Length; fileIndex++)
            {
                filesCount = filesItems.Length;
                // A single item gets three timed steps over one second so the bar visibly moves.
                // Several items advance evenly: four items show 0.25, 0.5, 0.75 and 1.0.
                if (filesCount == 1)
                {
                    alrerixProgressBar.SetProgress(0.3f);
                    yield return new WaitForSeconds(0.5f);
                    alrerixProgressBar.SetProgress(0.6f);
                    yield return new WaitForSeconds(0.5f);
                    alrerixProgressBar.SetProgress(1.0f);
                }
                else
                {
                    alrerixProgressBar.SetProgress((fileIndex + 1f) / filesItems.Length);

                }

                yield return new WaitForSeconds(0.1f);

                // Checked after the progress step, so the item whose step was just shown is not
                // copied.
                if (bWatchConnected == false)
                    break;

                if (filesItems[fileIndex].bIsTicked)
                {
                    // The source folder is the row's directory path followed by its file name and
                    // a slash.
                    string documentDir = filesItems[fileIndex].strFullDirPath + filesItems[fileIndex].strFileName + "/";

                    string newDocumentDir = filesItems[fileIndex].strFileName;

                    float parsedSoftVer;
                    // Drops the first character of the four-character version and parses the rest.
                    // If the rest reads 2.1, the info.txt entries and the folder name are
                    // shortened; an unparsable version skips the shortening.
                    if (float.TryParse(softVersion.Remove(0, 1), NumberStyles.Number, CultureInfo.InvariantCulture, out parsedSoftVer) && parsedSoftVer < 2.2)
                    {
                        FixInfoTxtForVersion4(documentDir);
                        newDocumentDir = ShrinkUtil.ShrinkFileName(newDocumentDir);
                    }

                    // Rewrites info.txt inside the local source folder, so the copy on the
                    // computer changes as well as the one sent to the watch.
                    ReplacePolishCharsAndRemoveOther(documentDir);

                    // The target folder name gets the same character cleaning as the info.txt
                    // lines.
                    newDocumentDir = SpecialCharsRemoverUtil.ReplacePolishChars(new string[] { newDocumentDir })[0];
                    newDocumentDir = SpecialCharsRemoverUtil.RemoveStrangeChars(new string[] { newDocumentDir })[0];

                    // The target is DOC on the watch drive under the cleaned name; files already
                    // there are overwritten.
                    string destDocDir = Path.Combine(Path.Combine(strWatchDriveName, "DOC"), newDocumentDir);
                    CopyDir.Copy(documentDir, destDocDir);
                }
            }

            yield return new WaitForSeconds(0.1f);
        }

        yield return new WaitForSeconds(0.5f);
        alrerixProgressBar.HideProgressBar();
        // With no listener left (the watch browser takes its own off when destroyed) nothing is raised.
        FilesUploaded?.Invoke(true);
        // With the handle cleared, a later cancel has no coroutine to stop.
        LookForDeviceCoroutine = null;
    }

    private void ReplacePolishCharsAndRemoveOther(string documentDir)
    {
        string infoTxtPath = Path.Combine(documentDir, "info.txt");
        // Throws if the folder has no info.txt, which ends the coroutine here without raising
        // FilesUploaded.
        string[] lines = File.ReadAllLines(infoTxtPath);
        string[] replaced = SpecialCharsRemoverUtil.ReplacePolishChars(lines);
        string[] sentences = SpecialCharsRemoverUtil.RemoveStrangeChars(replaced);

        File.WriteAllText(infoTxtPath, string.Empty);
        File.WriteAllLines(infoTxtPath, sentences);
    }

    private void FixInfoTxtForVersion4(string documentDir)
    {
        string infoTxtPath = Path.Combine(documentDir, "info.txt");

        string[] lines = File.ReadAllLines(infoTxtPath);

        File.WriteAllText(infoTxtPath, string.Empty);
        File.WriteAllLines(infoTxtPath, ShrinkUtil.ShrinkContentEntries(lines));
    }

    public void CancelWaitingForWatch()
    {
        if (LookForDeviceCoroutine != null)
        {
            // StopCoroutine ends it at its current yield, so folders already copied stay on the
            // watch.
            StopCoroutine(LookForDeviceCoroutine);
        }
        alrerixDialogs.HideDialog();
        alrerixProgressBar.HideProgressBar();
        // Raised even when nothing was running, so listeners such as the watch browser refresh on
        // every cancel.
        FilesUploaded?.Invoke(true);
    }
}
