/*
 * A document row that works only after InitText, which stores its paths and the office manager its
 * buttons call, fills the three labels and names the GameObject after the file. Delete goes to the
 * watch handler or the computer one by the isWatchFile flag given to InitText. The tick lives only
 * here: TickButtonClicked flips bIsTicked and ShowTick mirrors it on tickMark.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// One row of a document list (the computer's documents or the watch's). Its buttons call back
/// into the office manager passed to InitText.
/// </summary>
public class FileInfoScrollItem : MonoBehaviour
{
    public string strFileName;
    public string strFullFilePath;
    public string strFullDirPath;

    public TextMeshProUGUI fileName;
    public TextMeshProUGUI creationDate;
    public TextMeshProUGUI fileSize;

    /// <summary>
    /// Default settings until the office manager loads the document's ".json".
    /// </summary>
    public FileData fileData = new FileData();

    public bool bIsTicked;
    public GameObject tickMark;

    private AlrerixOfficeManager officeManager;
    private bool bIsWatchFile;

    public void InitText(string strName, string strFilePath, string strDirPath, string strCreationDate,
        string strSize, AlrerixOfficeManager dravOfficeManager, bool isWatchFile = false)
    {
        strFileName = strName;
        strFullFilePath = strFilePath;
        strFullDirPath = strDirPath;
        officeManager = dravOfficeManager;
        bIsWatchFile = isWatchFile;

        fileName.text = strName;
        creationDate.text = strCreationDate;
        fileSize.text = strSize;

        gameObject.name = strName;
        // InitText leaves bIsTicked as it is; this brings tickMark in line with it.
        ShowTick();
    }

    public FileInfoScrollItem GetFileByName(string strName)
    {
        // An exact, case-sensitive match returns this row, else null, so a caller can test rows
        // one at a time.
        return strFileName == strName ? this : null;
    }

    public void RenameEditorAction()
    {
        // The same call as the rename button, but with true as the second argument.
        officeManager.RenameFile(strFullFilePath, true);
    }

    public void EditButtonClicked()
    {
        Debug.Log("Edit: " + strFullFilePath);
        officeManager.EditFileButtonClicked(this);
    }

    public void DeleteButtonClicked()
    {
        Debug.Log("Delete: " + strFullDirPath);
        if (bIsWatchFile)
        {
            officeManager.DeleteFileInWatchButtonClicked(this);
        }
        else
        {
            officeManager.DeleteFileButtonClicked(this);
        }
    }

    public void RenameButtonClicked()
    {
        officeManager.RenameFile(strFullFilePath);
    }

    public void CopyButtonClicked()
    {
        Debug.Log("Copy: " + strFullFilePath);
        officeManager.CopyFile(strFullFilePath);
    }

    public void TickButtonClicked()
    {
        bIsTicked = !bIsTicked;
        ShowTick();
    }

    private void ShowTick()
    {
        // Watch rows have no tick.
        if (tickMark != null)
        {
            tickMark.SetActive(bIsTicked);
        }
    }
}
