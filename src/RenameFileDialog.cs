/*
 * Fills the rename field with the given file name minus its last extension, so "Alpha.dravDoc"
 * shows "Alpha".
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class RenameFileDialog : MonoBehaviour
{
    public InputField folderNameInput;

    public void SetOldFileName(string oldFileName)
    {
        folderNameInput.text = Path.GetFileNameWithoutExtension(oldFileName);
    }
}
