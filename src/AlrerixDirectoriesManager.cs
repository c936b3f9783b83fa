/*
 * Mirrors the folders under a program directory as a scrollable list of selectable rows, and
 * creates or deletes those folders on disk. InitializeDirectoryBrowser must run first: it stores
 * the program directory that RemoveDirectory combines with, makes sure the default folder exists,
 * and rebuilds the rows. CreateDirectory then appends rows, and every row is given the office
 * manager and this manager. The content area's height is recomputed from its child count on each
 * add.
 */
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AlrerixDirectoriesManager : MonoBehaviour
{
    public const string DefaultDirName = "MainDirectory";
    public AlrerixOfficeManager dravOfficeManager;
    public DirInfoScrollItem dirScrollPrefab;
    public GameObject scrollListParentContent;
    private string programDir;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    void DeleteAllChildren()
    {
        // DestroyImmediate removes the child at once, so childCount falls on each pass. With a
        // deferred destroy the count would not change and the loop would not end.
        while (scrollListParentContent.transform.childCount > 0)
        {
            DestroyImmediate(scrollListParentContent.transform.GetChild(0).gameObject);
        }
    }

    /// <summary>
    /// Paths are joined by plain concatenation, so strDirectoryPath must end with a separator. A
    /// taken name gets a growing number: if "Notes" and "Notes1" exist, the folder becomes
    /// "Notes2". Afterwards the new row is the only selected one.
    /// </summary>
    public DirInfoScrollItem CreateDirectory(string strDirectoryPath, string strDirectory)
    {
        var iCount = 1;
        var baseName = strDirectory;
        while (Directory.Exists(strDirectoryPath + strDirectory))
        {
            strDirectory = baseName + iCount;
            iCount++;
        }

        Directory.CreateDirectory(strDirectoryPath + strDirectory);
        var newScroll = AddDirectoryToList(strDirectory, strDirectoryPath + strDirectory);
        newScroll.IndentFolder();
        ClearDirectoriesSelection();
        newScroll.Select();

        return newScroll;
    }

    public DirInfoScrollItem InitializeDirectoryBrowser(string strProgramDir)
    {
        DeleteAllChildren();
        programDir = strProgramDir;
        // Also joined by concatenation, so strProgramDir needs a trailing separator. The default
        // folder is listed first, as root and selected, and every other subfolder is added after
        // it unselected.
        var defaultDir = strProgramDir + DefaultDirName + "/";
        if (!Directory.Exists(defaultDir))
        {
            Directory.CreateDirectory(defaultDir);
        }

        var defaultItem = AddDirectoryToList(DefaultDirName, defaultDir);
        defaultItem.SetupAsRoot();
        defaultItem.IndentFolder();
        defaultItem.Select();

        var programDirInfo = new DirectoryInfo(strProgramDir);
        var subDirs = programDirInfo.GetDirectories();
        for (var i = 0; i < subDirs.Length; i++)
        {
            if (subDirs[i].Name == DefaultDirName)
                continue;
            var newScroll = AddDirectoryToList(subDirs[i].Name, subDirs[i].FullName + "/");
            newScroll.IndentFolder();
            newScroll.Unselect();
        }

        return defaultItem;
    }

    private DirInfoScrollItem AddDirectoryToList(string strDirectoryName, string strFullDirPath)
    {
        var newScroll = Instantiate(dirScrollPrefab.gameObject, scrollListParentContent.transform)
            .GetComponent<DirInfoScrollItem>();
        newScroll.InitDirInfo(strDirectoryName, strFullDirPath, dravOfficeManager, this);
        // Each row takes the prefab's height plus 3 units of spacing: with a 40-unit prefab and 5
        // rows, the content becomes 215 high.
        var fHeight = dirScrollPrefab.GetComponent<RectTransform>().rect.height + 3f;

        var size = scrollListParentContent.GetComponent<RectTransform>().sizeDelta;
        size.y = fHeight * scrollListParentContent.transform.childCount;
        scrollListParentContent.GetComponent<RectTransform>().sizeDelta = size;
        return newScroll;
    }

    public void ClearDirectoriesSelection()
    {
        for (int i = 0; i < scrollListParentContent.transform.childCount; i++)
        {
            var childDir = scrollListParentContent.transform.GetChild(i);
            var dirInfo = childDir.GetComponent<DirInfoScrollItem>();
            dirInfo.Unselect();
        }
    }

    /// <summary>
    /// Files are deleted first, then subfolders recursively, and then the now-empty folder itself.
    /// The office manager restarts even when the folder did not exist.
    /// </summary>
    public void RemoveDirectory(string dirName)
    {
        string directoryPath = Path.Combine(programDir, dirName);
        if (Directory.Exists(directoryPath))
        {
            DirectoryInfo dirInfo = new DirectoryInfo(directoryPath);

            // Delete all files in the directory
            foreach (FileInfo file in dirInfo.GetFiles())
            {
                file.Delete();
            }

            // Delete all subdirectories in the directory
            foreach (DirectoryInfo subDir in dirInfo.GetDirectories())
            {
                subDir.Delete(true); // true to recursively delete subdirectories
            }

            // Finally, delete the main directory
            Directory.Delete(directoryPath);
        }

        dravOfficeManager.Restart();
    }
}
