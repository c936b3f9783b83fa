/*
 * Keeps the list of documents in one directory and does their file work: create, delete, rename,
 * copy, and reading or writing each document's side files. A document lives in its own
 * "<name>_ALL" folder holding "<name>.dravDoc". Swapping that extension in its path gives the
 * ".dravToc" and ".json" files beside it, and a subfolder named after the document sits next to
 * them. InitFilesFromDir rebuilds the rows from disk; create and editor rename append a row,
 * delete removes one, and each change resizes the scroll content.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AlrerixFilesManager : MonoBehaviour
{
    public AlrerixOfficeManager dravOfficeManager;
    public FileInfoScrollItem fileScrollPrefab;
    public GameObject scrollListParentContent;
    public FileInfoScrollItem newFile;
    /// <summary>
    /// Swapping this text for tocExt or paramExt in a document path gives the path of its
    /// table-of-contents or parameters file.
    /// </summary>
    private string strExt = ".dravDoc";
    private string tocExt = ".dravToc";
    private string paramExt = ".json";


    // Start is called before the first frame update
    void Start()
    {
    }

    void DeleteAllChildren()
    {
        while (scrollListParentContent.transform.childCount > 0)
        {
            DestroyImmediate(scrollListParentContent.transform.GetChild(0).gameObject);
        }
    }

    // Update is called once per frame
    void Update()
    {
    }

    private string GetCreationDate(DateTime time)
    {
        return time.ToShortDateString() + " " + time.ToShortTimeString();
    }

    internal void CreateFile(string strDirectoryPath, string strNewFileName)
    {
        // A name whose "_ALL" folder exists is numbered (Alpha1, Alpha2 …), so File.Create never
        // empties an existing document; the folder path is taken after the numbering.
        var iCount = 1;
        var baseName = strNewFileName;
        while (Directory.Exists(Path.Combine(strDirectoryPath, strNewFileName + "_ALL")))
        {
            strNewFileName = baseName + iCount;
            iCount++;
        }
        strDirectoryPath = Path.Combine(strDirectoryPath, strNewFileName + "_ALL");
        if (!Directory.Exists(strDirectoryPath))
            Directory.CreateDirectory(strDirectoryPath);

        strNewFileName += strExt;
        using (var f = File.Create(Path.Combine(strDirectoryPath, strNewFileName)))
        {
        }

        // The row name is the file name with the extension text removed. The new document shows
        // the current time and "0KB" because it is empty.
        AddFileToList(strNewFileName.Replace(strExt, string.Empty), Path.Combine(strDirectoryPath, strNewFileName),
            strDirectoryPath + "/", GetCreationDate(DateTime.Now), "0KB");
    }

    public void InitFilesFromDir(string strDirectoryPath)
    {
        DeleteAllChildren();
        DirectoryInfo dirInfo = new DirectoryInfo(strDirectoryPath);
        var dirs = dirInfo.GetDirectories();
        // Folders are walked newest-modified first, so recently changed documents come first.
        // Every .dravDoc inside each folder becomes a row.
        var fullDirsArray = dirs.OrderBy(f => f.LastWriteTime).Reverse().ToArray();
        for (var i = 0; i < fullDirsArray.Length; i++)
        {
            var fileInfos = fullDirsArray[i].GetFiles("*" + strExt);
            for (int j = 0; j < fileInfos.Length; j++)
            {
                // Size is bytes divided by 1000 and truncated: 2500 bytes shows "2KB" and 999
                // bytes shows "0KB".
                AddFileToList(fileInfos[j].Name.Replace(strExt, string.Empty), fileInfos[j].FullName,
                    fullDirsArray[i].FullName + "/", GetCreationDate(fileInfos[j].LastWriteTime),
                    ((int)(fileInfos[j].Length / 1000f)) + "KB");
            }
        }
    }

    public FileInfoScrollItem[] GetCurrentFiles()
    {
        return scrollListParentContent
            .transform.GetComponentsInChildren<FileInfoScrollItem>();
    }

    private void AddFileToList(string strFileName, string strFullFilePath, string strFullDirPath,
        string strCreationDate, string strSize)
    {
        var newScroll = Instantiate(fileScrollPrefab.gameObject, scrollListParentContent.transform)
            .GetComponent<FileInfoScrollItem>();
        newScroll.InitText(strFileName, strFullFilePath, strFullDirPath, strCreationDate, strSize, dravOfficeManager);
        // newFile is set on every add, so it holds the row added last and callers can reach the
        // row just created.
        newFile = newScroll;
        RefreshScrollSize();
    }


    public string LoadTocData(string txtFilePath)
    {
        // Replace swaps every occurrence of ".dravDoc" in the path, not only the ending. A missing
        // file gives an empty string rather than an error.
        var tocPath = txtFilePath.Replace(strExt, tocExt);
        if (File.Exists(tocPath))
        {
            return File.ReadAllText(tocPath);
        }

        return string.Empty;
    }

    public void SaveTocData(string txtFilePath, string data)
    {
        // Empty or null data returns early, so an existing file keeps its old content instead of
        // being emptied.
        if (string.IsNullOrEmpty(data))
            return;
        var tocPath = txtFilePath.Replace(strExt, tocExt);
        if (!File.Exists(tocPath))
            using (var f = File.Create(tocPath))
            {
            }

        // A StreamWriter opened on a path overwrites the whole file, so afterwards the file holds
        // only data.
        using (var writer = new StreamWriter(tocPath))
        {
            writer.Write(data);
            writer.Close();
        }
    }

    public string LoadDocParams(string txtFilePath)
    {
        var paramsPath = txtFilePath.Replace(strExt, paramExt);
        if (File.Exists(paramsPath))
        {
            return File.ReadAllText(paramsPath);
        }

        return string.Empty;
    }

    public void SaveDocParams(string txtFilePath, string data)
    {
        if (string.IsNullOrEmpty(data))
            return;
        var paramsPath = txtFilePath.Replace(strExt, paramExt);
        if (!File.Exists(paramsPath))
            using (var f = File.Create(paramsPath))
            {
            }

        using (var writer = new StreamWriter(paramsPath))
        {
            writer.Write(data);
            writer.Close();
        }
    }


    public void DeleteFile(FileInfoScrollItem fileInfo)
    {
        // Removes the whole "_ALL" folder recursively, so the document, its side files and its
        // image subfolder all go. The row is destroyed at once so that the resize counts the right
        // number of children.
        Directory.Delete(fileInfo.strFullDirPath, true);
        DestroyImmediate(fileInfo.gameObject);
        RefreshScrollSize();
    }

    void RefreshScrollSize()
    {
        var fHeight = fileScrollPrefab.GetComponent<RectTransform>().rect.height + 3f;

        var size = scrollListParentContent.GetComponent<RectTransform>().sizeDelta;
        size.y = fHeight * scrollListParentContent.transform.childCount;
        scrollListParentContent.GetComponent<RectTransform>().sizeDelta = size;
    }

    /// <summary>
    /// Renames everything inside the old "_ALL" folder first, while paths built from that folder
    /// still hold, and moves the folder last. newFileDir only supplies the new name; its folder
    /// part and extension are ignored. Example: ".../Alpha_ALL/Alpha.dravDoc" renamed to "Beta"
    /// gives ".../Beta_ALL/Beta.dravDoc", with Beta.json, Beta.dravToc and a subfolder "Beta"
    /// beside it.
    /// </summary>
    public void RenameFile(string directory, string oldFile, string newFileDir)
    {
        string newFileName = Path.GetFileNameWithoutExtension(newFileDir);
        string newFullDirPath = Path.Combine(directory, newFileName + "_ALL");
        string oldFilePath = Path.GetDirectoryName(oldFile);

        // Directory.Delete without recursion only removes an empty folder and throws otherwise, so
        // a filled folder with the new name stops the rename here.
        if (Directory.Exists(newFullDirPath))
            Directory.Delete(newFullDirPath);

        string changedFileName = Path.Combine(oldFilePath, newFileName + Path.GetExtension(oldFile));
        File.Move(oldFile, changedFileName);

        string newJsonPath = Path.ChangeExtension(changedFileName, paramExt);
        string oldJsonPath = Path.ChangeExtension(oldFile, paramExt);

        if (File.Exists(oldJsonPath))
            File.Move(oldJsonPath, newJsonPath);

        string newTocPath = Path.ChangeExtension(changedFileName, tocExt);
        string oldTocPath = Path.ChangeExtension(oldFile, tocExt);

        if (File.Exists(oldTocPath))
            File.Move(oldTocPath, newTocPath);

        string oldFileNameWithoutExtension = Path.GetFileNameWithoutExtension(oldFile);

        string oldPathImageFolder = Path.Combine(oldFilePath, oldFileNameWithoutExtension);
        string newPathImageFolder = Path.Combine(oldFilePath, newFileName);

        if (Directory.Exists(oldPathImageFolder))
            Directory.Move(oldPathImageFolder, newPathImageFolder);


        Directory.Move(oldFilePath, newFullDirPath);

        // The list is rebuilt from disk so the rows pick up the new paths.
        InitFilesFromDir(directory);
    }

    /// <summary>
    /// Copies a document's folder to "(copy)&lt;name&gt;_ALL" in the same directory, prefixing
    /// names with "(copy)" so the copy reads as a document of its own. For "Alpha" this gives
    /// "(copy)Alpha.dravDoc" and a subfolder "(copy)Alpha". Existing files at the targets are
    /// overwritten.
    /// </summary>
    public void CopyFile(string directory, string filePath)
    {
        string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(filePath);
        string newFileName = fileNameWithoutExtension + "_ALL";

        string directoryToCopy = Path.Combine(directory, newFileName);
        string destinationDirectory = Path.Combine(directory, "(copy)" + newFileName);

        if (!Directory.Exists(destinationDirectory))
        {
            Directory.CreateDirectory(destinationDirectory);
        }

        // Every subfolder, at any depth, is recreated directly under the destination using its
        // last name segment, so nesting is flattened.
        foreach (string dirPath in Directory.GetDirectories(directoryToCopy, "*",
                     SearchOption.AllDirectories))
        {
            string folderName = dirPath.Replace(directoryToCopy, destinationDirectory);
            string targetFolderName = Path.GetFileName(folderName);
            string folderNameNew = Path.Combine(destinationDirectory, "(copy)" + targetFolderName);
            Directory.CreateDirectory(folderNameNew);
        }

        string[] fileNames = Directory.GetFiles(directoryToCopy, "*.*", SearchOption.TopDirectoryOnly);
        // Top-level files whose names contain "_Img" keep their names; all other top-level files
        // get the "(copy)" prefix.
        IEnumerable<string> filesWithoutImg = fileNames.Where(f => Path.GetFileName(f).Contains("_Img") == false);
        IEnumerable<string> imgFiles = fileNames.Except(filesWithoutImg);
        foreach (string fileName in filesWithoutImg)
        {
            string copiedFilePath = fileName.Replace(directoryToCopy, destinationDirectory);
            string targetFileName = Path.GetFileName(copiedFilePath);
            string targetFolder =
                copiedFilePath.Substring(0, copiedFilePath.LastIndexOf(Path.DirectorySeparatorChar));
            string fileNameNew =
                Path.Combine(targetFolder, "(copy)" + targetFileName);
            File.Copy(fileName, fileNameNew, true);
        }

        // These copies overwrite, as the first loop does, so a document can be copied again.
        foreach (var fileName in imgFiles)
        {
            var fileNameCopied = fileName.Replace(directoryToCopy, destinationDirectory);
            File.Copy(fileName, fileNameCopied, true);
        }


        // Only files lying directly inside each top-level subfolder are copied, into that
        // subfolder's "(copy)" twin; deeper files are not copied.
        foreach (var directoryPath in Directory.GetDirectories(directoryToCopy, "*", SearchOption.TopDirectoryOnly))
        {
            foreach (var subFilePath in Directory.GetFiles(directoryPath, "*.*", SearchOption.TopDirectoryOnly))
            {
                string targetPath = Path.Combine(destinationDirectory,
                    "(copy)" + new DirectoryInfo(directoryPath).Name);
                var copiedFilePath = subFilePath.Replace(directoryPath, targetPath);
                File.Copy(subFilePath, copiedFilePath, true);
            }
        }

        InitFilesFromDir(directory);
    }

    /// <summary>
    /// Builds the renamed document as a copy: the new "_ALL" folder is made next to the old one and
    /// filled, and this method leaves the old folder and row in place. Example: a strFullDirPath of
    /// ".../Main/Alpha_ALL/" renamed to "Beta" gives ".../Main/Beta_ALL/".
    /// </summary>
    public void RenameFileFromEditor(FileInfoScrollItem fileInfo, string newName)
    {
        string newFileName;
        string newFileFullDirPath;


        int iIndex = fileInfo.strFullDirPath.IndexOf(fileInfo.strFileName + "_ALL");
        newFileFullDirPath = fileInfo.strFullDirPath.Substring(0, iIndex) + newName + "_ALL/";

        // Subfolders are created only when the target folder is new. A subfolder path containing
        // "/" plus the old name maps to the folder named newName; other subfolders keep their
        // relative path.
        if (!Directory.Exists(newFileFullDirPath))
        {
            Directory.CreateDirectory(newFileFullDirPath);
            string[] directories =
                Directory.GetDirectories(fileInfo.strFullDirPath, "*", SearchOption.AllDirectories);

            string currentDirectory;
            foreach (string fullpath in directories)
            {
                if (fullpath.IndexOf("/" + fileInfo.strFileName) != -1)
                {
                    currentDirectory = Path.Combine(newFileFullDirPath, newName);
                    Directory.CreateDirectory(currentDirectory);
                }
                else
                {
                    Directory.CreateDirectory(fullpath.Replace(fileInfo.strFullDirPath, newFileFullDirPath));
                }
            }
        }


        if (Directory.Exists(fileInfo.strFullDirPath))
        {
            string[] searchedFiles =
                Directory.GetFiles(fileInfo.strFullDirPath, "*.*", SearchOption.AllDirectories);

            int fileNameDiff = 0;

            string fileNameOld;
            string newLocation;
            string suffixAfterOldName;

            foreach (string file in searchedFiles)
            {
                fileNameOld = Path.GetFileName(file);
                if (fileNameOld.Contains(fileInfo.strFileName))
                {
                    // The first strFileName.Length characters are taken as the old name and the
                    // rest is kept, so "Alpha.json" becomes "Beta.json".
                    fileNameDiff = fileNameOld.Length - fileInfo.strFileName.Length;
                    suffixAfterOldName = fileNameOld.Substring(fileInfo.strFileName.Length, fileNameDiff);
                    // A file whose path shows the old-name subfolder followed by a backslash goes
                    // into the newName subfolder; other files land at the top of the folder.
                    if (file.IndexOf("ALL/" + fileInfo.strFileName + "\\") != -1)
                    {
                        newLocation = Path.Combine(newFileFullDirPath,
                            newName + "/" + newName + suffixAfterOldName);
                    }
                    else
                    {
                        newLocation = Path.Combine(newFileFullDirPath,
                            newName + suffixAfterOldName);
                    }
                }
                else
                {
                    if (file.IndexOf("ALL/" + fileInfo.strFileName + "\\") != -1)
                    {
                        newLocation = Path.Combine(newFileFullDirPath,
                            newName + "/" + fileNameOld);
                    }
                    else
                    {
                        newLocation = Path.Combine(newFileFullDirPath,
                            fileNameOld);
                    }
                }

                // Copy overwrites, so repeating a rename onto the same name refreshes the files
                // rather than failing.
                File.Copy(file, newLocation, true);
            }
        }

        // The new row points into the new folder and reuses the old row's date and size text.
        AddFileToList(newName, newFileFullDirPath + newName + strExt, newFileFullDirPath,
            fileInfo.creationDate.text, fileInfo.fileSize.text);
    }
}
