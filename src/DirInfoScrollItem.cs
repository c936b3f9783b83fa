/*
 * A folder row that works only after InitDirInfo, which stores the two managers its buttons call
 * and shows the name. Clicking asks the office manager to browse this row's folder, has the
 * directories manager clear the selection, then highlights this row; since Select runs last, this
 * row keeps selectedColor. Select and Unselect only set the background colour.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One folder row of the directories list. Clicking it browses the folder and highlights the row.
/// </summary>
public class DirInfoScrollItem : MonoBehaviour
{
    public string strDirName;
    public string strFullDirPath;

    public TextMeshProUGUI dirName;
    public GameObject removeButton;
    public Image backgroundImage;
    public Color selectedColor = new Color(0.75f, 0.85f, 1f, 1f);
    public Color unselectedColor = Color.white;
    public float fIndentWidth = 20f;

    private AlrerixOfficeManager officeManager;
    private AlrerixDirectoriesManager directoriesManager;

    public void InitDirInfo(string strName, string strPath, AlrerixOfficeManager dravOfficeManager,
        AlrerixDirectoriesManager dravDirectoriesManager)
    {
        strDirName = strName;
        strFullDirPath = strPath;
        officeManager = dravOfficeManager;
        directoriesManager = dravDirectoriesManager;

        dirName.text = strName;
        gameObject.name = strName;
    }

    /// <summary>
    /// Moves the name right, under the program folder.
    /// </summary>
    public void IndentFolder()
    {
        // Adds fIndentWidth on each call: with the default 20, a name at x 10 moves to 30, and a
        // second call moves it to 50.
        var pos = dirName.rectTransform.anchoredPosition;
        pos.x += fIndentWidth;
        dirName.rectTransform.anchoredPosition = pos;
    }

    /// <summary>
    /// The default folder cannot be removed.
    /// </summary>
    public void SetupAsRoot()
    {
        removeButton.SetActive(false);
    }

    public void Select()
    {
        backgroundImage.color = selectedColor;
    }

    public void Unselect()
    {
        backgroundImage.color = unselectedColor;
    }

    public void DirButtonClicked()
    {
        Debug.Log("Browse directory: " + strFullDirPath);
        officeManager.BrowseDirectory(this);
        directoriesManager.ClearDirectoriesSelection();
        Select();
    }

    public void RemoveButtonClicked()
    {
        Debug.Log("Remove directory: " + strDirName);
        // The manager gets the folder's name, not strFullDirPath.
        directoriesManager.RemoveDirectory(strDirName);
    }
}
