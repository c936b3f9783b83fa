/*
 * Drives the document editor's menus. Dropdown choices for file, edit, insert and help are routed
 * by index to the office, text editing and image import managers, and view switches resize the
 * edit area between an editor layout and a watch-sized layout. Edit actions read the input field's
 * selection through SetOperation into iStartIndex and iEndIndex and work with the system
 * clipboard. Update opens a right-click menu at the cursor, and Awake publishes the instance in a
 * static field.
 */
using ListExtended;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Rendering;

public class EditorMenu : MonoBehaviour
{
    [Header("Managers")]
    public AlrerixOfficeManager officeManager;
    public AlrerixTextEditingManager textManager;
    public AlrerixTextImageImporter imageImporterManager;
    public AlrerixTexImagePreviewManager imagePreviewManager;

    [Header("GameObjects")]
    public GameObject changeNamePopup;
    public GameObject rightMouseButtonMenu;
    public GameObject editView;
    public GameObject devicePreview;
    public GameObject tableOfContentsPanel;
    public Camera mainCamera;

    [Header("Images")]
    public Image watchImage;
    public Image editorImage;

    [Header("Dropdowns")]
    public Dropdown fileDropdown;
    public Dropdown editDropdown;
    public Dropdown insertDropdown;
    public Dropdown helpDropdown;

    private RectTransform rt;
    /// <summary>
    /// Lower end of the last selection read by SetOperation; Paste inserts at this position.
    /// </summary>
    public int iStartIndex;
    private int iEndIndex;

    public bool imageEditing = false;

    /// <summary>
    /// Set in Awake, so it points at whichever instance woke last.
    /// </summary>
    public static EditorMenu Instance;

    void Awake()
    {
        Instance = this;
    }

    void OnEnable()
    {
        // The rect is cached here because EditView and WatchView resize it; during a paste the
        // current view is left as it is.
        rt = editView.GetComponent<RectTransform>();
        if (!textManager.pasteInProgress)
        {
            EditView();
        }
    }

    void Update()
    {
        // Right-click opens the menu only when no image is being edited, the device preview is
        // hidden and the pointer is over an area that RightMouseBlocker marks.
        if (Input.GetMouseButtonDown(1) && !imageEditing && !devicePreview.activeInHierarchy && RightMouseBlocker.mouseOver)
        {
            ShowMenu();
        }
    }

    public void FileSwitch(int menuPosition)
    {
        switch (menuPosition)
        {
            case 1:
                BackToMenu();
                break;

            case 2:
                Save();
                break;

            case 3:
                ChangeName();
                break;

            case 4:
                Delete();
                break;
        }
        // Resets to the placeholder entry. No case handles 0, so the reset runs no action, and the
        // same entry can then be picked again.
        fileDropdown.value = 0;
    }

    void BackToMenu()
    {
        officeManager.QuitEditingText();
    }

    void Save()
    {
        officeManager.SaveEditingText();
    }

    void ChangeName()
    {
        textManager.officeManager.currentEditingFile.RenameEditorAction();
    }

    void Delete()
    {
        // Deletes the document, then leaves editing without saving, so nothing is written back
        // into its folder and the list is built again without it.
        officeManager.DeleteFileButtonClicked(officeManager.currentEditingFile);
        officeManager.Quit();
    }

    public void EditSwitch(int menuPosition)
    {
        switch (menuPosition)
        {
            case 1:
                Cut();
                break;

            case 2:
                Copy();
                break;

            case 3:
                Paste();
                break;

            case 4:
                Erase();
                break;
        }
        // Same reset to the placeholder as in FileSwitch.
        editDropdown.value = 0;
    }

    void Cut()
    {
        // Both calls read the selection again, so the range erased is the one just copied.
        Copy();
        Erase();
    }

    void Copy()
    {
        SetOperation();
        // SetOperation orders the two ends so that start is at most end: with anchor 10 and focus
        // 4, 6 characters are copied from index 4.
        int length = 0;
        if (iStartIndex <= iEndIndex)
        {
            length = iEndIndex - iStartIndex;
            GUIUtility.systemCopyBuffer = textManager.mainTextInputField.text.Substring(iStartIndex, length);
        }
        else
        {
            length = iStartIndex - iEndIndex;
            GUIUtility.systemCopyBuffer = textManager.mainTextInputField.text.Substring(iEndIndex, length);
        }
    }

    void Paste()
    {
        // Clipboard text longer than 500 characters goes to the text manager's own paste unless
        // one is already running. Shorter text is inserted at the selection start, and any
        // selected text stays in place after it.
        if (!textManager.pasteInProgress && GUIUtility.systemCopyBuffer.Length > 500)
        {
            textManager.TextPaste();
        }
        else
        {
            SetOperation();
            textManager.mainTextInputField.text = textManager.mainTextInputField.text.Insert(iStartIndex, GUIUtility.systemCopyBuffer);
        }
    }

    void Erase()
    {
        SetOperation();
        int length = 0;
        if (iStartIndex <= iEndIndex)
        {
            // An empty selection gives a length of 0 and removes nothing.
            length = iEndIndex - iStartIndex;
            textManager.mainTextInputField.text = textManager.mainTextInputField.text.Remove(iStartIndex, length);
        }
        else
        {
            length = iStartIndex - iEndIndex;
            textManager.mainTextInputField.text = textManager.mainTextInputField.text.Remove(iEndIndex, length);
        }
    }

    public void SetOperation()
    {
        // Focus and anchor are swapped as needed so that iStartIndex holds the smaller position,
        // whichever way the user dragged.
        if (textManager.mainTextInputField.selectionStringFocusPosition < textManager.mainTextInputField.selectionStringAnchorPosition)
        {
            iStartIndex = textManager.mainTextInputField.selectionStringFocusPosition;
            iEndIndex = textManager.mainTextInputField.selectionStringAnchorPosition;
        }
        else
        {
            iEndIndex = textManager.mainTextInputField.selectionStringFocusPosition;
            iStartIndex = textManager.mainTextInputField.selectionStringAnchorPosition;
        }
    }

    /// <summary>
    /// Unlike the other switches, index 0 is a real choice here and the dropdown is not reset.
    /// </summary>
    public void ViewSwitch(int menuPosition)
    {
        switch (menuPosition)
        {
            case 0:
                EditView();
                break;

            case 1:
                WatchView();
                break;
        }
    }

    public void EditView()
    {
        if (devicePreview.activeInHierarchy)
        {
            devicePreview.SetActive(false);
        }

        if (!editView.activeInHierarchy)
        {
            editView.SetActive(true);
        }
        // Only the width changes, to 800 here and to 240 in WatchView; the height is kept.
        rt.sizeDelta = new Vector2(800f, rt.sizeDelta.y);
        editorImage.color = new Color(1f, 1f, 1f, 1f);
        watchImage.color = new Color(1f, 1f, 1f, 0.4f);
        tableOfContentsPanel.SetActive(true);
        // Called after the width change, with false here and true in WatchView.
        officeManager.ImageTextEditor.ReplaceSpriteImagesForCurrentSize(officeManager.textEditManager.mainTextInputField, false);
    }

    public void WatchView()
    {
        if (devicePreview.activeInHierarchy)
        {
            devicePreview.SetActive(false);
        }

        if (!editView.activeInHierarchy)
        {
            editView.SetActive(true);
        }

        rt.sizeDelta = new Vector2(240f, rt.sizeDelta.y);
        watchImage.color = new Color(1f, 1f, 1f, 1f);
        editorImage.color = new Color(1f, 1f, 1f, 0.4f);
        tableOfContentsPanel.SetActive(true);
        officeManager.ImageTextEditor.ReplaceSpriteImagesForCurrentSize(officeManager.textEditManager.mainTextInputField, true);
    }

    void DevicePreview()
    {
        if (editView.activeInHierarchy)
        {
            editView.SetActive(false);
        }

        if (!devicePreview.activeInHierarchy)
        {
            // The preview is refreshed only when it was hidden, just before it becomes visible.
            imagePreviewManager.RefreshPreview();
            devicePreview.SetActive(true);
        }

        // Neither view icon is highlighted while the preview shows, and the table of contents is
        // hidden.
        watchImage.color = new Color(1f, 1f, 1f, 0.4f);
        editorImage.color = new Color(1f, 1f, 1f, 0.4f);
        tableOfContentsPanel.SetActive(false);
    }

    public void InsertSwitch(int menuPosition)
    {
        switch (menuPosition)
        {
            case 1:
                InsertImage();
                break;

            case 2:
                InsertImageFromClipboard();
                break;

            case 3:
                InsertPDF();
                break;

            case 4:
                InsertPDFNegative();
                break;
        }
        // Same reset to the placeholder as the other dropdowns.
        insertDropdown.value = 0;
    }

    void InsertImage()
    {
        imageImporterManager.ImportImageFromComputer();
    }

    void InsertPDF()
    {
        imageImporterManager.ImportPdfFromComputer(false);
    }

    void InsertPDFNegative()
    {
        imageImporterManager.ImportPdfFromComputer(true);
    }

    void InsertImageFromClipboard()
    {
        imageImporterManager.ImportImageFromClipboard();
    }

    public void HelpSwitch(int menuPosition)
    {
        switch (menuPosition)
        {
            case 1:
                FAQ();
                break;
        }
        helpDropdown.value = 0;
    }

    void FAQ()
    {

    }

    void ShowMenu()
    {
        Vector3 pos = Input.mousePosition;
        // The screen position is turned into world space for the menu's transform, with z set to
        // 0.
        Vector3 targetPos = new Vector3(mainCamera.ScreenToWorldPoint(pos).x, mainCamera.ScreenToWorldPoint(pos).y, 0);

        Vector2 thisSizeDelta = rightMouseButtonMenu.GetComponent<RectTransform>().sizeDelta;
        rightMouseButtonMenu.transform.position = targetPos;

        Vector3 anchoredPosition = rightMouseButtonMenu.GetComponent<RectTransform>().anchoredPosition3D;
        // Shifts the menu right by half its width and down by half its height, so with a centered
        // pivot its top-left corner lands at the cursor.
        rightMouseButtonMenu.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(anchoredPosition.x + thisSizeDelta.x / 2,
            anchoredPosition.y - thisSizeDelta.y / 2, 0);

        // A menu that is already visible just moves to the new spot.
        if (!rightMouseButtonMenu.activeInHierarchy)
        {
            rightMouseButtonMenu.SetActive(true);
        }
    }

    public void HideMenu()
    {
        rightMouseButtonMenu.SetActive(false);
    }
}
