/*
 * Lists the folders in the DOC directory of a connected watch drive as scroll rows and keeps that
 * list in step with the uploader. Update watches the uploader's connection state. It shows and
 * fills the list once on each connect and hides it once on each disconnect. The FilesUploaded
 * handler set up in Start rebuilds the list after every upload or cancel while a watch is
 * connected. Each rebuild destroys the old rows, adds one row per subfolder and resizes the scroll
 * content to the row count, and deleting a row also removes its folder from the disk.
 */
using System;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AlrerixWatchBrowser : MonoBehaviour
{
    public AlrerixWatchUploader watchUploader;

    public GameObject watchFilesScrollView;
    public GameObject computerFilesBrowser;

    public AlrerixOfficeManager dravOfficeManager;

    public FileInfoScrollItem fileScrollPrefab;

    public GameObject scrollListParentContent;

    /// <summary>
    /// Last connection state seen by Update; comparing against it turns the uploader's continuous
    /// flag into one show per connect and one hide per disconnect.
    /// </summary>
    private bool watchConnectFlag;

    private bool bDirectoryExplorerOpened;

    /// <summary>
    /// Kept so OnDestroy can unsubscribe the very delegate that Start added.
    /// </summary>
    private Action<bool> filesUploadedHandler;

    private void Start()
    {
        watchUploader.FilesUploaded += filesUploadedHandler = delegate(bool loaded)
        {
            // With no watch there is no list to read.
            if (watchUploader.IsWatchConnected())
                ShowWatchFiles();
        };

        watchConnectFlag = false;
    }

    private void OnDestroy()
    {
        // Without this, a later upload or cancel would still call ShowWatchFiles on this destroyed
        // object.
        watchUploader.FilesUploaded -= filesUploadedHandler;
    }


    private void Update()
    {
        if (watchUploader.IsWatchConnected() == false)
        {
            if (watchConnectFlag)
            {
                watchConnectFlag = false;
                HideWatchFiles();

            }
        }
        else
        {
            if (watchConnectFlag == false)
            {
                watchConnectFlag = true;
                ShowWatchFiles();
            }
        }
    }

    public void ShowWatchFiles()
    {
        watchFilesScrollView.gameObject.active = true;

        string strWatchDoc_dir = Path.Combine(watchUploader.GetWatchDriveName(), "DOC");
        InitFilesFromDir(strWatchDoc_dir);
    }

    public void HideWatchFiles()
    {
        watchFilesScrollView.gameObject.active = false;
    }

    public void OpenDirectoryExplorer()
    {
        // Toggles its own flag, which Update neither reads nor resets.
        bDirectoryExplorerOpened = !bDirectoryExplorerOpened;
        if (bDirectoryExplorerOpened)
        {
            ShowWatchFiles();
        }
        else
        {
            HideWatchFiles();
        }
    }

    private void DeleteAllChildren()
    {
        // DestroyImmediate detaches the child at once, so childCount falls on each pass; Destroy
        // would leave the count unchanged until frame end and this loop would not finish.
        while (scrollListParentContent.transform.childCount > 0)
        {
            DestroyImmediate(scrollListParentContent.transform.GetChild(0).gameObject);
        }
    }

    private string GetCreationDate(DateTime time)
    {
        return time.ToShortDateString() + " " + time.ToShortTimeString();
    }

    public void InitFilesFromDir(string strDirectoryPath)
    {
        DeleteAllChildren();

        DirectoryInfo dirInfo = new DirectoryInfo(strDirectoryPath);

        DirectoryInfo[] subDirs = dirInfo.GetDirectories();

        for (var i = 0; i < subDirs.Length; i++)
        {
            int sizeKB = 0;
            if (subDirs[i].GetFiles().Length > 0)
            {
                // The size shown is that of the first file GetFiles returns, in thousands of bytes
                // rounded down: 2500 bytes gives 2KB, and a folder with no files shows 0KB.
                sizeKB = (int)(subDirs[i].GetFiles()[0].Length / 1000.0f);

            }
            // Each row stands for a subfolder; its full path plus a trailing slash is passed as
            // the directory path.
            AddFileToList(subDirs[i].Name, subDirs[i].FullName, subDirs[i].FullName + "/", GetCreationDate(subDirs[i].CreationTime), sizeKB + "KB");
        }
    }

    public FileInfoScrollItem[] GetCurrentFiles()
    {
        return scrollListParentContent.transform.GetComponentsInChildren<FileInfoScrollItem>();
    }


    private void AddFileToList(string strFileName, string strFullFilePath, string strFullDirPath, string strCreationDate, string strSize)
    {
        GameObject scrollElement = Instantiate(fileScrollPrefab.gameObject, scrollListParentContent.transform);
        var scrollComponent = scrollElement.GetComponent<FileInfoScrollItem>();
        scrollComponent.InitText(strFileName, strFullFilePath, strFullDirPath, strCreationDate, strSize, dravOfficeManager, true);
        RefreshScrollSize();
    }
    

    internal void DeleteWatchFile(FileInfoScrollItem fileInfo)
    {
        // The folder is removed recursively from the disk before the row goes, so a failing delete
        // throws and leaves the row in place.
        Directory.Delete(fileInfo.strFullDirPath, true);
        RemoveFileFromList(fileInfo);
    }

    public void RemoveFileFromList(FileInfoScrollItem fileInfo)
    {
        // Destroyed immediately so that RefreshScrollSize below already counts one child fewer.
        DestroyImmediate(fileInfo.gameObject);
        RefreshScrollSize();
    }

    private void RefreshScrollSize()
    {
        // Each row takes the prefab height plus 3 units; with 40-unit rows and 5 children the
        // content becomes 215 high, so the scroll range matches the list.
        var fileScrollHeight = fileScrollPrefab.GetComponent<RectTransform>().rect.height + 3;
        var newSizeDelta = scrollListParentContent.GetComponent<RectTransform>().sizeDelta;

        newSizeDelta.y = fileScrollHeight * scrollListParentContent.transform.childCount;
        scrollListParentContent.GetComponent<RectTransform>().sizeDelta = newSizeDelta;
    }
}
