/*
 * Runs a mode for placing an item at a point in the main text. StartAddingToSpis turns it on, and
 * OnGUI then draws spisMarkTexture under the cursor. An editor selection schedules
 * ReadCarretDelayed, which records the caret position and opens the name dialog. Update ends the
 * mode when a click made after 0.2 s is not followed by that selection within 0.1 s. Items in text
 * are found by scanning for "<mark=" tags and parsing the text up to the next ">" as the item
 * index.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AlrerixSpisTresciManager : MonoBehaviour
{

    public AlrerixOfficeManager dravOfficeManager;

    public GameObject scrollListParentContent;

    public GameObject spisAddDialog;
    public InputField spidAddDialogInputField;

    /// <summary>
    /// Reset to 0 by InitializeNewDocument together with the list.
    /// </summary>
    int iCurrentSpisItemNumber = 0;


    float fWaitingForEditorClickTime = 0.0f;
    float fTimeFromAddingToSpis = 0.0f;
    bool bIsWaitingForEditorClick = false;

    public Texture2D spisMarkTexture;
    string strAddingSpisItemName = "none";
    bool bIsAddingToSpis = false;

    int iSpisCurrentInputTextPos = 0;

    // Use this for initialization
    void Start()
    {
        spisAddDialog.active = false;
        DeleteAllChildren();
    }

    /// <summary>
    /// DestroyImmediate drops childCount on each pass; a deferred Destroy would leave the count
    /// unchanged and the loop would not end.
    /// </summary>
    void DeleteAllChildren()
    {
        while (scrollListParentContent.transform.childCount > 0)
        {
            DestroyImmediate(scrollListParentContent.transform.GetChild(0).gameObject);
        }
    }

    public void WholeTextCleared()
    {
        DeleteAllChildren();
    }

    void InitializeNewDocument()
    {
        iCurrentSpisItemNumber = 0;
        DeleteAllChildren();
    }


    // Update is called once per frame
    void Update()
    {
        if (bIsAddingToSpis)
        {
            fTimeFromAddingToSpis += Time.deltaTime;
        }

        // The 0.2 s grace period keeps the click that started the mode from counting.
        if (bIsAddingToSpis && fTimeFromAddingToSpis > 0.2f && Input.GetMouseButtonDown(0))
        {
            bIsWaitingForEditorClick = true;
            fWaitingForEditorClickTime = 0.0f;

            Debug.LogError("Editor not clicked yet - waiting for editor to click!");
        }

        // If the editor does not report a selection within 0.1 s of the click, the mode is
        // cancelled.
        if (bIsWaitingForEditorClick)
        {
            fWaitingForEditorClickTime += Time.deltaTime;
            if (fWaitingForEditorClickTime > 0.1f)
            {
                Debug.LogError("Wait for editor click ended finished - ending adding");
                bIsAddingToSpis = false;
                bIsWaitingForEditorClick = false;
            }

        }
    }

    private void OnGUI()
    {
        if (!bIsAddingToSpis){ return; }

        // Scales from a 1920 px wide reference: at 960 px a 64 px texture is drawn 16 px wide. It
        // is centred on the cursor, with y flipped because GUI coordinates start at the top and
        // mouse coordinates at the bottom.
        float fRatio = Screen.width / 1920.0f;

        Vector2 textureSize = new Vector2(spisMarkTexture.width, spisMarkTexture.height) * fRatio * 0.5f;
        GUI.DrawTexture(new Rect(Input.mousePosition.x - textureSize.x * 0.5f, (Screen.height - Input.mousePosition.y) - textureSize.y * 0.5f, textureSize.x, textureSize.y), spisMarkTexture);
    }

    public void StartAddingToSpis()
    {
        bIsAddingToSpis = true;
        fTimeFromAddingToSpis = 0.0f;
        fWaitingForEditorClickTime = 0.0f;
        bIsWaitingForEditorClick = false;
    }

    /// <summary>
    /// The mode ends at once, and the caret is read 0.2 s later by name through Invoke.
    /// </summary>
    public void OnTextEditSelected()
    {
        if (bIsAddingToSpis)
        {
            Invoke("ReadCarretDelayed", 0.2f);
            bIsAddingToSpis = false;


        }
    }

    /// <summary>
    /// The caret position is stored, and the dialog opens with an empty name field.
    /// </summary>
    void ReadCarretDelayed()
    {
        Debug.LogError("Trying adding to spis sentence! carret pos: " + dravOfficeManager.textEditManager.GetCurrentInputField().stringPosition);
        iSpisCurrentInputTextPos = dravOfficeManager.textEditManager.GetCurrentInputField().stringPosition;

        spidAddDialogInputField.text = string.Empty;
        spisAddDialog.active = true;
    }

    public void OnSpisItemNameChanged(string _strNameSpisItem)
    {
        strAddingSpisItemName = _strNameSpisItem;
    }

    public void AddingToSpisCanceled()
    {
        spisAddDialog.active = false;
        strAddingSpisItemName = "none";
    }

    /// <summary>
    /// Only logs each tag's index and position. Example: "&lt;mark=3&gt;" at index 10 has "&gt;" at
    /// 17, length 17 - 6 - 10 = 1, and the substring from 16 is "3".
    /// </summary>
    public void CalculateSpisPositions()
    {
        int iLookIndex = 0;

        while (true)
        {
            string strTag = "<mark=";

            int iCharPos = dravOfficeManager.textEditManager.renderTextInputField.text.IndexOf(strTag, iLookIndex);
            if (iCharPos == -1)
            {
                break;
            }
            iLookIndex = iCharPos + strTag.Length;
            int iMarkClosePos = dravOfficeManager.textEditManager.renderTextInputField.text.IndexOf(">", iCharPos);
            int iElementLength = iMarkClosePos - strTag.Length - iCharPos;

            string strElementIndex = dravOfficeManager.textEditManager.renderTextInputField.text.Substring(iCharPos + strTag.Length, iElementLength);
            Debug.LogError("Found spis Index: " + strElementIndex + " char index:  " + iCharPos);


        }

        Debug.LogError("Spis look finished");

    }

    void OnSpisButtonItemClicked()
    {

    }

    int GetSpisItemsCount()
    {
        return scrollListParentContent.transform.childCount;
    }

  
    /// <summary>
    /// Returns the start index of the first tag whose parsed index equals iSpisItemIndex, or -1 if
    /// none does. int.Parse throws if a tag's text before "&gt;" is not an integer.
    /// </summary>
    int GetSpisCharacterIndex(int iSpisItemIndex, TMPro.TMP_InputField _inputField)
    {
        int iLookIndex = 0;

        while (true)
        {
            string strTag = "<mark=";

            int iCharPos = _inputField.text.IndexOf(strTag, iLookIndex);
            if (iCharPos == -1)
            {
                break;
            }
            iLookIndex = iCharPos + strTag.Length;
            int iMarkClosePos = _inputField.text.IndexOf(">", iCharPos);
            int iElementLength = iMarkClosePos - strTag.Length - iCharPos;

            string strElementIndex = _inputField.text.Substring(iCharPos + strTag.Length, iElementLength);

            if (int.Parse(strElementIndex) == iSpisItemIndex)
            {
                Debug.LogError("Spis look finished - element " + iSpisItemIndex + "  FOUND!");


                return iCharPos;
            }

            Debug.LogError("Found spis Index: " + strElementIndex + " char index:  " + iCharPos);
        }

        Debug.LogError("Spis look finished - element " + iSpisItemIndex + " not found");

        return -1;

    }

    /// <summary>
    /// Puts the caret of the main field at the fixed position 8900, selects the field and waits one
    /// second.
    /// </summary>
    IEnumerator SelectMainText()
    {
        float fLineNormalized = 0.5f;

        dravOfficeManager.textEditManager.mainTextInputField.stringPosition = 8900;
        dravOfficeManager.textEditManager.mainTextInputField.Select();
        yield return new WaitForSeconds(1);


    }

}
