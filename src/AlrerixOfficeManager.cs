/*
 * Runs the office UI as a state machine in which each EDravState value picks the panels and
 * dialogs that ShowWindow enables. Opening a document fires the async OpenFile, which loads the
 * text, table-of-contents data, document parameters, background and images before switching to the
 * editing state. Saving writes everything into the document's folder, then image generation runs
 * as a coroutine. When it finishes, QuitEditingText rebuilds the file list, returns to the main
 * window and can go on to a clipboard paste or a tag rewrite. currentBrowsingDirectory,
 * currentEditingFile and the pending name strings are shared by every handler, so a name must be
 * used before the next ShowWindow call resets it.
 */
using Assets.Scripts;
using Assets.Scripts.Extensions;
using Assets.Scripts.Images;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AlrerixOfficeManager : MonoBehaviour
{
    /// <summary>
    /// Each value maps to one panel layout in ShowWindow; eCurrentState holds the value last passed
    /// there, except that FileNameCanceledEditor sets it back to editing directly.
    /// </summary>
    public enum EDravState
    {
        E_MAIN_WINDOW,
        E_CREATE_DIRECTORY,
        E_CREATE_FILE,
        E_FILE_EDITING,
        E_FILE_RENAME,
        E_IMPORT_PDF,
        E_FILE_RENAME_FROM_EDITOR,
    }

    public string strOfficeMainDirPath;

    public EDravState eCurrentState;

    public AlrerixTextEditingManager textEditManager;

    public ImageTextEditor ImageTextEditor;

    public AlrerixTableOfContentsManager tocManager;

    public AlrerixImageRenderer dravImageRenderer;

    public AlrerixDirectoriesManager directoriesManager;

    public GameObject directoryCreateDialog;
    public InputField directoryInputField;

    public AlrerixWatchUploader alrerixWatchUploader;
    public AlrerixTextImageImporter alrerixImageMnagaer;

    public GameObject quitPopup;

    /// <summary>
    /// Set true on entering the editing state and false by SaveEditingText and SaveToWatch;
    /// ShowQuitPopup asks for confirmation only while it is true.
    /// </summary>
    private bool shouldShowQuitPopup = false;
    public AlrerixFilesManager filesManager;

    public GameObject fileCreateDialog;
    public GameObject fileCreateForPDFDialog;
    public GameObject fileRenameDialog;
    public GameObject fileRenameEditorDialog;
    public InputField fileCreateInputField;

    /// <summary>
    /// Clipboard text longer than this is truncated before WriteAndReturn inserts it into the saved
    /// document.
    /// </summary>
    public int MaxCharsLimitForPasteText = 99000;

    public GameObject editWindowParent;
    public GameObject mainWindowParent;

    public DirInfoScrollItem currentBrowsingDirectory;
    public FileInfoScrollItem currentEditingFile;

    public AlrerixWatchBrowser watchBrowser;

    /// <summary>
    /// Sentinel name; ShowWindow resets both pending names to it on every state change, and
    /// NewFileNameEdited falls back to it on empty input.
    /// </summary>
    string strNewFileName = "notInitialized name";
    /// <summary>
    /// Holds the full path passed to RenameFile; only its file name is shown, and its extension is
    /// carried over to the new name.
    /// </summary>
    string oldFileNameForRename = string.Empty;
    string strNewDirectoryName = "notInitialized name";

    public TextMeshProUGUI versionNumberTmpro;

    public TextMeshProUGUI fileNameTextMesh;

    public float fAlrerixVersion = 1f;

    /// <summary>
    /// SetTags waits until tagInProgress is false before rewriting the file and clears it again
    /// when done.
    /// </summary>
    public static bool tagInProgress = false;
    public static string strMidText;
    public static int iStart;

    // Use this for initialization
    void Start()
    {
        // With fAlrerixVersion at 1 the label reads "v1.0"; the ".0" is always appended after the
        // float.
        versionNumberTmpro.text = "v" + fAlrerixVersion + ".0";

        #region init office main directory

        // The main document folder sits under Application.persistentDataPath and is created on
        // first run.
        strOfficeMainDirPath = Application.persistentDataPath + "/AlrerixOfficeMainDir/";
        if (!System.IO.Directory.Exists(strOfficeMainDirPath))
        {
            System.IO.Directory.CreateDirectory(strOfficeMainDirPath);
        }
        UnityEngine.Debug.Log("Alrerix office Main directory: " + strOfficeMainDirPath);

        #endregion

        ShowWindow(EDravState.E_MAIN_WINDOW);

        // Removing an image in the text editor also removes its stored image part in the importer.
        ImageTextEditor.OnImageDeleted += alrerixImageMnagaer.DeleteImagePartById;

        Restart();
    }

    /// <summary>
    /// Rebuilds the directory browser from the main folder and lists that folder's files.
    /// </summary>
    public void Restart()
    {
        DirInfoScrollItem initialDir = directoriesManager.InitializeDirectoryBrowser(strOfficeMainDirPath);
        BrowseDirectory(initialDir);
    }

    private void Update()
    {

    }



    public void CreateDirectory()
    {
        ShowWindow(EDravState.E_CREATE_DIRECTORY);
    }

    public void NewDirectoryNameEdited(string strName)
    {
        strNewDirectoryName = strName;
    }

    /// <summary>
    /// The new directory is always created under the main folder, not under the directory being
    /// browsed, and becomes the browsed one.
    /// </summary>
    public void DirectoryNameChoosed()
    {
        DirInfoScrollItem createdDir = directoriesManager.CreateDirectory(strOfficeMainDirPath, strNewDirectoryName);
        BrowseDirectory(createdDir);
        ShowWindow(EDravState.E_MAIN_WINDOW);
    }

    public void DirectoryNameCanceled()
    {
        ShowWindow(EDravState.E_MAIN_WINDOW);
    }


    public void CreateFile()
    {
        ShowWindow(EDravState.E_CREATE_FILE);
    }

    public void ImportPDF()
    {
        ShowWindow(EDravState.E_IMPORT_PDF);
    }


    /// <summary>
    /// isEditor picks the dialog variant; the editor variant keeps the edit window visible behind
    /// the dialog.
    /// </summary>
    public void RenameFile(string filePath, bool isEditor = false)
    {
        oldFileNameForRename = filePath;
        string fileName = Path.GetFileName(filePath);
        if (!isEditor)
        {
            fileRenameDialog.GetComponent<RenameFileDialog>().SetOldFileName(fileName);
            ShowWindow(EDravState.E_FILE_RENAME);
        }
        else
        {
            fileRenameEditorDialog.GetComponent<RenameFileDialog>().SetOldFileName(fileName);
            ShowWindow(EDravState.E_FILE_RENAME_FROM_EDITOR);
        }
        UnityEngine.Debug.Log(filePath);
    }

    public void CopyFile(string filePath)
    {
        filesManager.CopyFile(currentBrowsingDirectory.strFullDirPath, filePath);
    }


    /// <summary>
    /// The file list is rebuilt before currentBrowsingDirectory is updated, so both describe the
    /// same folder afterwards.
    /// </summary>
    public void BrowseDirectory(DirInfoScrollItem dirInfo)
    {
        filesManager.InitFilesFromDir(dirInfo.strFullDirPath);

        currentBrowsingDirectory = dirInfo;
    }

    public void DeleteFileButtonClicked(FileInfoScrollItem fileInfo)
    {
        filesManager.DeleteFile(fileInfo);
    }

    public void DeleteFileInWatchButtonClicked(FileInfoScrollItem fileInfo)
    {
        watchBrowser.DeleteWatchFile(fileInfo);
    }

    public void NewFileNameEdited(string strName)
    {
        if (!String.IsNullOrEmpty(strName))
        {
            strNewFileName = strName;
        }
        else
        {
            UnityEngine.Debug.LogWarning("Nazwa pliku pusta. Zostanie ona zastąpiona");
            strNewFileName = "notInitialized name";
        }
    }

    /// <summary>
    /// CreateFile must run before ShowWindow, which would reset strNewFileName; the file just made,
    /// filesManager.newFile, is then opened for editing.
    /// </summary>
    public void FileNameChoosed()
    {
        filesManager.CreateFile(currentBrowsingDirectory.strFullDirPath, strNewFileName);
        ShowWindow(EDravState.E_MAIN_WINDOW);
        EditFileButtonClicked(filesManager.newFile);
    }

    /// <summary>
    /// Same as FileNameChoosed, but PDF import from the computer also starts once opening has
    /// begun.
    /// </summary>
    public void FileNameForPDFChoosed()
    {
        filesManager.CreateFile(currentBrowsingDirectory.strFullDirPath, strNewFileName);
        ShowWindow(EDravState.E_MAIN_WINDOW);
        EditFileButtonClicked(filesManager.newFile, true);
    }

    public void FileNameCanceled()
    {
        ShowWindow(EDravState.E_MAIN_WINDOW);
    }

    /// <summary>
    /// The new path keeps the old extension, e.g. old path ".../a.txt" and new name "b" give
    /// ".../b.txt" in the browsed folder.
    /// </summary>
    public void FileNameRenamed()
    {
        string newFilePath = Path.Combine(currentBrowsingDirectory.strFullDirPath, strNewFileName + Path.GetExtension(oldFileNameForRename));
        filesManager.RenameFile(currentBrowsingDirectory.strFullDirPath, oldFileNameForRename, newFilePath);
        ShowWindow(EDravState.E_MAIN_WINDOW);
    }

    /// <summary>
    /// The title is restored to the current name, since the rename dialog may have changed it.
    /// </summary>
    public void FileNameCanceledEditor()
    {
        fileNameTextMesh.text = currentEditingFile.strFileName;
        fileRenameEditorDialog.SetActive(false);
        // Back to editing, so the editor's Ctrl shortcuts work again.
        eCurrentState = EDravState.E_FILE_EDITING;
    }

    public void FileNameRenamedEditor()
    {
        StartCoroutine(RenameFileEditor());
    }

    /// <summary>
    /// Quitting with isChangingName saves the document and generates images; the loop waits until
    /// the quit callback's ShowWindow(main) hides the edit window. Only then is the file renamed.
    /// The rebuilt list is searched for an item whose GetFileByName finds the new name, and that
    /// item is reopened. If none matches, currentEditingFile keeps its old value.
    /// </summary>
    IEnumerator RenameFileEditor()
    {
        string newFilePath = Path.Combine(currentBrowsingDirectory.strFullDirPath, strNewFileName + Path.GetExtension(oldFileNameForRename));
        QuitEditingText(false, true, false);
        while (editWindowParent.activeInHierarchy)
        {
            yield return null;
        }
        filesManager.RenameFile(currentBrowsingDirectory.strFullDirPath, oldFileNameForRename, newFilePath);
        FileInfoScrollItem[] items = filesManager.GetCurrentFiles();
        for (int i = 0; i < items.Length; i++)
        {
            if(items[i].GetFileByName(Path.GetFileNameWithoutExtension(newFilePath)) != null)
            {
                currentEditingFile = items[i].GetFileByName(Path.GetFileNameWithoutExtension(newFilePath));
                break;
            }
        }
        EditFileButtonClicked(currentEditingFile);
        fileRenameEditorDialog.SetActive(false);
    }



    /// <summary>
    /// Every call resets both pending names and both input fields and hides all panels and dialogs,
    /// then enables only those of the chosen state. fileRenameEditorDialog is not hidden here; its
    /// own handlers close it.
    /// </summary>
    private void ShowWindow(EDravState _eType)
    {
        eCurrentState = _eType;

        strNewFileName = "notInitialized name";
        strNewDirectoryName = "notInitialized name";
        directoryInputField.text = string.Empty;
        fileCreateInputField.text = string.Empty;

        fileCreateForPDFDialog.gameObject.active = false;
        fileCreateDialog.gameObject.active = false;
        fileRenameDialog.gameObject.active = false;
        directoryCreateDialog.gameObject.active = false;
        mainWindowParent.active = false;
        editWindowParent.active = false;

        fileNameTextMesh.text = string.Empty;

        switch (eCurrentState)
        {
            case EDravState.E_MAIN_WINDOW:
                {
                    mainWindowParent.active = true;
                    break;
                }
            case EDravState.E_CREATE_DIRECTORY:
                {
                    mainWindowParent.active = true;
                    directoryCreateDialog.gameObject.active = true;
                    break;
                }
            case EDravState.E_CREATE_FILE:
                {
                    mainWindowParent.active = true;
                    fileCreateDialog.gameObject.active = true;
                    break;
                }
            case EDravState.E_IMPORT_PDF:
                {
                    mainWindowParent.active = true;
                    fileCreateForPDFDialog.gameObject.active = true;
                    break;
                }
            // Needs currentEditingFile to be set; it is handed to textEditManager.OpenFile each
            // time this state is entered.
            case EDravState.E_FILE_EDITING:
                {
                    shouldShowQuitPopup = true;
                    fileNameTextMesh.text = currentEditingFile.strFileName;
                    textEditManager.OpenFile(currentEditingFile);
                    editWindowParent.active = true;
                    break;
                }
            case EDravState.E_FILE_RENAME:
                {
                    mainWindowParent.active = true;
                    fileRenameDialog.gameObject.active = true;
                    break;
                }
            case EDravState.E_FILE_RENAME_FROM_EDITOR:
                {
                    editWindowParent.active = true;
                    fileRenameEditorDialog.gameObject.active = true;
                    break;
                }
        }
    }



    /// <summary>
    /// The wait canvas is shown first and hidden at the end of OpenFile. OpenFile is started
    /// without awaiting, so this method returns, and a PDF import starts, before the document has
    /// been read.
    /// </summary>
    public void EditFileButtonClicked(FileInfoScrollItem fileInfo, bool importPDF = false)
    {
        dravImageRenderer.pleaseWaitCanvas.SetActive(true);
        currentEditingFile = fileInfo;

        #pragma warning disable 4014
        OpenFile();
        #pragma warning restore 4014


        if (importPDF)
        {
            alrerixImageMnagaer.ImportPdfFromComputer(false);
        }
    }

    public void SaveEditingText()
    {
        shouldShowQuitPopup = false;
        SaveDocument();
        dravImageRenderer.GenerateImages(currentEditingFile);
    }

    /// <summary>
    /// The 50 ms delay lets the caller return first. Steps run in a fixed order: read text, load
    /// TOC data, load parameters, set background, load images and build sprites from the text, then
    /// switch to the editing state. Entering that state calls textEditManager.OpenFile.
    /// </summary>
    async void OpenFile()
    {
        await Task.Delay(50);

        using (StreamReader sr = new StreamReader(currentEditingFile.strFullFilePath))
        {
            textEditManager.mainTextInputField.text = sr.ReadToEnd();
            sr.Close();
        }

        if (tocManager != null)
        {
            tocManager.SetTocData(filesManager.LoadTocData(currentEditingFile.strFullFilePath));
        }
        else
        {
            Debug.LogError("TableOfContentManager not set in editor!");
        }

        // Stored parameters replace fileData only when non-empty; otherwise the existing fileData
        // is kept.
        if (!string.IsNullOrEmpty(filesManager.LoadDocParams(currentEditingFile.strFullFilePath)))
        {
            currentEditingFile.fileData = FileData.LoadFromJson(filesManager.LoadDocParams(currentEditingFile.strFullFilePath));
        }

        // Without a custom background the fixed index 9 is used.
        if (currentEditingFile.fileData.customBG)
        {
            textEditManager.SetBackgroundColor((int)currentEditingFile.fileData.bgColorNumber);
        }
        else
        {
            textEditManager.SetBackgroundColor(9);
        }
        alrerixImageMnagaer.DocumentOpened_LoadImagesDravDoc(currentEditingFile.strFullDirPath);
        List<AlrerixTextImageImporter.CImagePartSaved> savedImages = alrerixImageMnagaer.GetImageParts();
        ImageTextEditor.LoadAllImageToSpriteAsset(textEditManager.mainTextInputField.text, savedImages);
        ShowWindow(EDravState.E_FILE_EDITING);

        dravImageRenderer.pleaseWaitCanvas.SetActive(false);
    }
 

    /// <summary>
    /// Runs after a paste-triggered quit. It waits until the renderer reports isRendered, reads the
    /// saved file and inserts the truncated clipboard text at pastePosition, then writes it back
    /// and reopens the file. Example: text "abcdef", pastePosition 2, clipboard "XY" gives
    /// "abXYcdef" with the caret at 4.
    /// </summary>
    IEnumerator WriteAndReturn()
    {
        while (!AlrerixImageRenderer.isRendered)
        {
            yield return null;
        }

        string txt;
        string pastedText;
        using (StreamReader sr = new StreamReader(currentEditingFile.strFullFilePath))
        {
            txt = sr.ReadToEnd();
            sr.Close();
        }

        using (StreamWriter sr = new StreamWriter(currentEditingFile.strFullFilePath))
        {
            string toPaste = GUIUtility.systemCopyBuffer;
            pastedText = toPaste.Truncate(MaxCharsLimitForPasteText);

            txt = txt.Insert(textEditManager.pastePosition, pastedText);
            sr.Write(txt);
            sr.Close();
        }

        // The list was built again on leaving the editor, so the row is found again by its path.
        currentEditingFile = Array.Find(filesManager.GetCurrentFiles(), item => item.strFullFilePath == currentEditingFile.strFullFilePath);
        EditFileButtonClicked(currentEditingFile);
        // Waiting one frame lets the reopened text settle in the field before the caret is set.
        yield return new WaitForEndOfFrame();
        // The caret is placed after the inserted text.
        textEditManager.mainTextInputField.selectionAnchorPosition = textEditManager.pastePosition + pastedText.Length;
        textEditManager.mainTextInputField.selectionFocusPosition = textEditManager.pastePosition + pastedText.Length;

        textEditManager.mainTextInputField.ActivateInputField();
        textEditManager.OnTextMainSelected(textEditManager.mainTextInputField.text);
        textEditManager.pasteInProgress = false;
        dravImageRenderer.pleaseWaitCanvas.SetActive(false);
    }

    public void QuitEditingText()
    {
        QuitEditingText(false, false, false);
    }

    /// <summary>
    /// Saves, starts image generation, then GenerateImage runs the renderer's coroutine and calls
    /// back with true. The callback rebuilds the file list, returns to the main window and tells
    /// the importer editing ended. It then starts the paste or tag continuation if the matching
    /// flag is set.
    /// </summary>
    public void QuitEditingText(bool isPasteInProgress = false, bool isChangingName = false, bool isTagging = false)
    {
        SaveDocument();
        dravImageRenderer.GenerateImages(currentEditingFile, isPasteInProgress, isChangingName, isTagging);
        StartCoroutine(GenerateImage((result) =>
        {
            if (result)
            {
                filesManager.InitFilesFromDir(currentBrowsingDirectory.strFullDirPath);
                ShowWindow(EDravState.E_MAIN_WINDOW);
                alrerixImageMnagaer.DocumentEditingExitClicked();

                if (isPasteInProgress)
                {
                    StartCoroutine(WriteAndReturn());
                }

                if (isTagging)
                {
                    StartCoroutine(SetTags());
                }
            }

        }, isPasteInProgress, isChangingName, isTagging));
    }

    /// <summary>
    /// Waits for rendering and for tagInProgress to clear. It then writes the input field's current
    /// text to the file, reopens it and reactivates the field.
    /// </summary>
    IEnumerator SetTags()
    {
        while (!AlrerixImageRenderer.isRendered)
        {
            yield return null;
        }
        while (tagInProgress)
        {
            yield return null;
        }

        string txt;
        using (StreamReader sr = new StreamReader(currentEditingFile.strFullFilePath))
        {
            txt = sr.ReadToEnd();
            sr.Close();
        }

        using (StreamWriter sr = new StreamWriter(currentEditingFile.strFullFilePath))
        {
            txt = textEditManager.mainTextInputField.text;
            sr.Write(txt);
            sr.Close();
        }

        EditFileButtonClicked(currentEditingFile);
        yield return new WaitForEndOfFrame();
        textEditManager.mainTextInputField.ActivateInputField();
        textEditManager.OnTextMainSelected(textEditManager.mainTextInputField.text);
        tagInProgress = false;
        dravImageRenderer.pleaseWaitCanvas.SetActive(false);
    }

    /// <summary>
    /// With nothing unsaved the editor closes at once; otherwise the popup asks first.
    /// </summary>
    public void ShowQuitPopup()
    {
        if (!shouldShowQuitPopup)
        {
            Quit();
        }
        else
        {
            quitPopup.SetActive(true);
        }
    }

    /// <summary>
    /// Leaves the editor without saving; the list is rebuilt from the browsed folder.
    /// </summary>
    public void Quit()
    {
        filesManager.InitFilesFromDir(currentBrowsingDirectory.strFullDirPath);
        quitPopup.SetActive(false);
        ShowWindow(EDravState.E_MAIN_WINDOW);
        alrerixImageMnagaer.DocumentEditingExitClicked();
    }

    public void QuitAndSave()
    {
        quitPopup.SetActive(false);
        QuitEditingText();
    }

    /// <summary>
    /// The file is marked ticked and uploaded to the watch only after image generation has
    /// finished.
    /// </summary>
    public void SaveToWatch()
    {
        shouldShowQuitPopup = false;
        SaveDocument();
        dravImageRenderer.GenerateImages(currentEditingFile);
        StartCoroutine(GenerateImage((result) =>
        {
            if (result)
            {
                currentEditingFile.bIsTicked = true;
                alrerixWatchUploader.UploadFileToWatch(currentEditingFile);
            }
        }));
    }

    /// <summary>
    /// The callback is always given true once the renderer's coroutine has ended.
    /// </summary>
    IEnumerator GenerateImage(Action<bool> callback, bool isPasteInProgress = false, bool isChangingName = false, bool isTagging = false)
    {
        yield return StartCoroutine(dravImageRenderer.GenerateImagesCoroutine(currentEditingFile, isPasteInProgress, isChangingName, isTagging));
        callback(true);
    }

    /// <summary>
    /// The document's folder is deleted recursively and recreated, so anything in it is removed
    /// unless rewritten below. The text, TOC data, parameters and images are then written in that
    /// order. currentEditingFile must be set.
    /// </summary>
    private void SaveDocument()
    {
        if (Directory.Exists(currentEditingFile.strFullDirPath)){ Directory.Delete(currentEditingFile.strFullDirPath, true); }
        Directory.CreateDirectory(currentEditingFile.strFullDirPath);
        using (StreamWriter sw = new StreamWriter(currentEditingFile.strFullFilePath))
        {
            sw.Write(textEditManager.mainTextInputField.text);
            sw.Close();
        }

        if (tocManager != null)
        {
            filesManager.SaveTocData(currentEditingFile.strFullFilePath, tocManager.GenerateTocSaveData());
        }
        else
        {
            Debug.LogError("TableOfContentManager not set in editor!");
        }

        filesManager.SaveDocParams(currentEditingFile.strFullFilePath, currentEditingFile.fileData.SaveToJson());

        alrerixImageMnagaer.DocumentSaveClicked_SaveImagesDravDoc(currentEditingFile.strFullDirPath);
    }
}
