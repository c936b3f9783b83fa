/*
 * Formats the selected range of a TextMeshPro input field by wrapping it in rich-text tags for
 * bold, italic, underline, font, size, colour, mark, alignment and margin. It also mirrors the
 * main field into a render field, handles Ctrl/Command shortcuts and tints the text background.
 * Each formatting entry point checks that the selection is not empty, sets the shared static
 * AlrerixOfficeManager.tagInProgress flag and starts a coroutine. The coroutine waits awaitTime,
 * lets flagEraser strip a matching tag that already exists, then calls SetTextParameter, which
 * builds the tag strings and hands them to AddTextEffect. AddTextEffect inserts the tags, drops
 * empty b/i/u pairs, writes the text back and reselects the formatted text. It publishes that
 * selection through static fields of AlrerixOfficeManager and clears tagInProgress.
 */
using System.Collections;
using System.Linq;
using Assets.Scripts.Images;
using ListExtended;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AlrerixTextEditingManager : MonoBehaviour
{
    /// <summary>
    /// Start replaces whatever is assigned here with a new FlagEraser. Every erase call also
    /// reassigns mainTextInputField through its out parameter, and its flags (bErased, uErased,
    /// iErased, canUndoBIU) steer what the coroutines and AddTextEffect do next.
    /// </summary>
    public FlagEraser flagEraser;

    public ColorChanger colorChanger;
    public ColorChanger bgColorChanger;
    public AlrerixSpisTresciManager spisTresciManager;
    public AlrerixOfficeManager officeManager;

    public ImageTextEditor ImageTextEditor;
    public TMP_InputField mainTextInputField;
    public TMP_InputField renderTextInputField;
    public GameObject colorPicker;
    public HexColorField colorPickerHex;
    public Dropdown dropdownFont;

    /// <summary>
    /// Set by TextPaste. While it is true, Update ignores Ctrl/Command+V, so a second paste cannot
    /// start on top of the first.
    /// </summary>
    public bool pasteInProgress;
    /// <summary>
    /// Lower end of the selection at the moment TextPaste ran, whichever way the selection was
    /// dragged.
    /// </summary>
    public int pastePosition;

    /// <summary>
    /// Set by every shortcut in Update. While it is true and no modifier is held, Update
    /// reactivates the main field every frame. OnEditEnd clears it.
    /// </summary>
    private bool editing;
    private FileInfoScrollItem currentEditingfileInfo;

    public Image backgroundColorImage;
    public Sprite backgroundBlackSprite;
    public Sprite backgroundWhiteSprite;

    public Image blackFontColor;

    private bool bIsMainTextEditing;
    private int tagSystemTextLength = 10000;
    /// <summary>
    /// Delay in seconds before each formatting coroutine acts on the field. With 0.01 this is
    /// usually the next frame or so.
    /// </summary>
    private float awaitTime = 0.01f;

    // Start is called before the first frame update
    void Start()
    {
        // Throwing here stops the component early, so RefreshMainText can call ImageTextEditor
        // without a null check.
        if (ImageTextEditor == null)
        {
            throw new System.ApplicationException("ImageTextEditor not set");
        }

        flagEraser = new FlagEraser();
    }

    /// <summary>
    /// Always the main field. The render field is never returned.
    /// </summary>
    public TMP_InputField GetCurrentInputField()
    {
        return mainTextInputField;
    }

    private void Update()
    {
        // Shortcuts are handled only while the office manager is in the file-editing state; in any
        // other state the whole method does nothing.
        if (officeManager.eCurrentState == AlrerixOfficeManager.EDravState.E_FILE_EDITING)
        {
            // Control on Windows/Linux and Command on macOS are treated the same.
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)
                || Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand))
            {
                // Holding a modifier takes focus away from the field so the shortcut key is not
                // typed into the text. With AltGr held the field stays active, so AltGr
                // combinations still reach it.
                if (!Input.GetKey(KeyCode.AltGr))
                {
                    mainTextInputField.DeactivateInputField();
                }

                // Select-all is done by setting string positions directly: focus 0 and anchor at
                // the text length. For a 12-character text the selection becomes 12..0.
                if (Input.GetKeyDown(KeyCode.A))
                {
                    Debug.LogError("CTRL + A");
                    mainTextInputField.ActivateInputField();
                    OnTextMainSelected(mainTextInputField.text);
                    mainTextInputField.selectionStringFocusPosition = 0;
                    mainTextInputField.selectionStringAnchorPosition = mainTextInputField.text.Length;
                    Debug.LogError("Focus position : " + mainTextInputField.selectionStringFocusPosition);
                    Debug.LogError("Anchor position : " + mainTextInputField.selectionStringAnchorPosition);
                    mainTextInputField.Select();
                    editing = true;
                }

                // Copy, cut and paste are forwarded to EditorMenu.Instance.EditSwitch with 2, 1
                // and 3 for C, X and V.
                if (Input.GetKeyDown(KeyCode.C))
                {
                    Debug.LogError("CTRL + C");
                    EditorMenu.Instance.EditSwitch(2);
                    editing = true;
                }

                if (Input.GetKeyDown(KeyCode.X))
                {
                    Debug.LogError("CTRL + X");
                    EditorMenu.Instance.EditSwitch(1);
                    editing = true;
                }

                if (Input.GetKeyDown(KeyCode.V))
                {
                    if(!pasteInProgress)
                    {
                        Debug.LogError("CTRL + V");
                        EditorMenu.Instance.EditSwitch(3);
                        editing = true;
                    }
                }
            }
            else
            {
                // Runs every frame with no modifier held until OnEditEnd resets editing, which
                // keeps the caret in the field after a shortcut.
                if (editing == true)
                {
                    mainTextInputField.ActivateInputField();
                    OnTextMainSelected(mainTextInputField.text);
                    mainTextInputField.Select();
                }
            }

            // Releasing any modifier hands focus back to the field once, even when no shortcut was
            // pressed.
            if (Input.GetKeyUp(KeyCode.LeftControl) || Input.GetKeyUp(KeyCode.RightControl)
                || Input.GetKeyUp(KeyCode.LeftCommand) || Input.GetKeyUp(KeyCode.RightCommand))
            {
                mainTextInputField.ActivateInputField();
                OnTextMainSelected(mainTextInputField.text);
                mainTextInputField.Select();
            }
        }
    }

    /// <summary>
    /// Stores the file that is being edited.
    /// </summary>
    /// <param name="fileInfo">Selected file.</param>
    public void OpenFile(FileInfoScrollItem fileInfo)
    {
        currentEditingfileInfo = fileInfo;
    }

    #region Text Formatting

    #region Bold, Italic, Underline

    /// <summary>
    /// A nonzero difference between anchor and focus means something is selected, whichever way it
    /// was dragged. The same check guards every formatting entry point below.
    /// </summary>
    public void BoldSelection()
    {
        if (mainTextInputField.selectionStringAnchorPosition - mainTextInputField.selectionStringFocusPosition != 0)
        {
            AlrerixOfficeManager.tagInProgress = true;
            StartCoroutine(Bold());
        }
    }

    /// <summary>
    /// Acts as a toggle. If the eraser finds and removes an existing bold tag, bErased is set and
    /// no new tag is added; the flag is then reset so the next call adds bold again. tagInProgress
    /// is cleared here because the erase-only branch never reaches AddTextEffect, which otherwise
    /// clears it.
    /// </summary>
    private IEnumerator Bold()
    {
        yield return new WaitForSeconds(awaitTime);
        flagEraser.EraseBold(mainTextInputField, "b", out mainTextInputField);
        if (!flagEraser.bErased)
        {
            SetTextParameter("b", string.Empty, true);
        }
        else
        {
            flagEraser.bErased = false;
        }
        AlrerixOfficeManager.tagInProgress = false;
    }

    public void UnderlineSelection()
    {
        if (mainTextInputField.selectionStringAnchorPosition - mainTextInputField.selectionStringFocusPosition != 0)
        {
            AlrerixOfficeManager.tagInProgress = true;
            StartCoroutine(Underline());
        }
    }

    /// <summary>
    /// The same toggle as Bold, using the "u" tag and the eraser's uErased flag.
    /// </summary>
    private IEnumerator Underline()
    {
        yield return new WaitForSeconds(awaitTime);
        flagEraser.EraseUnderline(mainTextInputField, "u", out mainTextInputField);
        if (!flagEraser.uErased)
        {
            SetTextParameter("u", string.Empty, true);
        }
        else
        {
            flagEraser.uErased = false;
        }
        AlrerixOfficeManager.tagInProgress = false;
    }

    public void ItalicSelection()
    {
        if (mainTextInputField.selectionStringAnchorPosition - mainTextInputField.selectionStringFocusPosition != 0)
        {
            AlrerixOfficeManager.tagInProgress = true;
            StartCoroutine(Italic());
        }
    }

    /// <summary>
    /// The same toggle as Bold, using the "i" tag and the eraser's iErased flag.
    /// </summary>
    private IEnumerator Italic()
    {
        yield return new WaitForSeconds(awaitTime);
        flagEraser.EraseItalic(mainTextInputField, "i", out mainTextInputField);
        if (!flagEraser.iErased)
        {
            SetTextParameter("i", string.Empty, true);
        }
        else
        {
            flagEraser.iErased = false;
        }
        AlrerixOfficeManager.tagInProgress = false;
    }

    #endregion

    #region Font

    public void ChangeFont(int index)
    {
        if (mainTextInputField.selectionStringAnchorPosition - mainTextInputField.selectionStringFocusPosition != 0)
        {
            AlrerixOfficeManager.tagInProgress = true;
            StartCoroutine(Font(index));
        }
    }

    /// <summary>
    /// Not a toggle: any earlier font tag is erased and the new one is always applied.
    /// AddTextEffect clears tagInProgress.
    /// </summary>
    private IEnumerator Font(int index)
    {
        yield return new WaitForSeconds(awaitTime);
        // The index is cast to the Fonts enum and its name gets " SDF" appended to form the font
        // asset name. An enum member named Name gives <font="Name SDF"> ... </font>.
        string strFont = ((Fonts)index).ToString();
        string font = strFont + " SDF";

        string parameter = $"font=\"{font}\"";
        string secondParameter = "font";
        flagEraser.EraseLastFont(mainTextInputField, font, out mainTextInputField);
        SetTextParameter(parameter, secondParameter, true);
    }

    /// <summary>
    /// Each call toggles the colour picker. It opens with swatch and hex-button listeners for
    /// "Text" or "Mark", or closes and strips all listeners. The hex button's listeners are cleared
    /// on every call so a handler is never attached twice. With any other string the picker opens
    /// with no handlers attached.
    /// </summary>
    public void PickColor(string colorFunction)
    {
        colorChanger.OpenPanel();
        Button btnHex = colorPickerHex.gameObject.GetComponent<Button>();
        btnHex.onClick.RemoveAllListeners();
        if (!colorPicker.activeInHierarchy)
        {
            // A choice closes the panel without clearing the swatches' listeners, so they are
            // cleared here; otherwise a mark colour would also recolour the text.
            RemoveAllListeners();
            SetListeners(colorFunction);
            colorPicker.SetActive(true);
            switch (colorFunction)
            {
                case "Text":
                    btnHex.onClick.AddListener(SetColor);
                    break;
                case "Mark":
                    btnHex.onClick.AddListener(SetMarkColor);
                    break;
            }
        }
        else
        {
            RemoveAllListeners();
            btnHex.onClick.RemoveAllListeners();
            colorPicker.SetActive(false);
        }
    }

    /// <summary>
    /// Applies the colour typed in the hex field as a text colour.
    /// </summary>
    public void SetColor()
    {
        FontColor(colorPickerHex.PickedColor());
        Debug.Log("Text color set");
    }

    /// <summary>
    /// Converts swatch number index of colorChanger to a hex string and applies it as a text
    /// colour.
    /// </summary>
    public void SetDefaultColor(int index)
    {
        FontColor(colorPickerHex.ColorToHex(colorChanger.GetColor(index)));
    }

    public void SetMarkColor()
    {
        TextMark(colorPickerHex.PickedColor());
        Debug.Log("Mark color set");
    }

    /// <summary>
    /// Same as SetDefaultColor, but the swatch colour becomes a highlight mark.
    /// </summary>
    public void SetDefaultMarkColor(int index)
    {
        TextMark(colorPickerHex.ColorToHex(colorChanger.GetColor(index)));
    }

    public void FontColor(string strColor)
    {
        if (mainTextInputField.selectionStringAnchorPosition - mainTextInputField.selectionStringFocusPosition != 0)
        {
            AlrerixOfficeManager.tagInProgress = true;
            StartCoroutine(FontColorCoroutine(strColor));
        }
    }

    /// <summary>
    /// Any colour tag already in the selection is erased first, then &lt;color=value&gt; ...
    /// &lt;/color&gt; wraps it, with the value used exactly as given.
    /// </summary>
    private IEnumerator FontColorCoroutine(string strColor)
    {
        yield return new WaitForSeconds(awaitTime);
        flagEraser.EraseColor(mainTextInputField, strColor, out mainTextInputField);
        SetTextParameter($"color={strColor}", "color", true);
        colorChanger.Close();
    }

    public void TextMark(string strColor)
    {
        if (mainTextInputField.selectionStringAnchorPosition - mainTextInputField.selectionStringFocusPosition != 0)
        {
            AlrerixOfficeManager.tagInProgress = true;
            StartCoroutine(TextMarkCoroutine(strColor));
        }
    }

    /// <summary>
    /// "77" is appended to the colour string. If the value is a #RRGGBB hex string, this gives
    /// #RRGGBB77, a mark with alpha 0x77, about 47% opacity, so the text stays readable.
    /// </summary>
    private IEnumerator TextMarkCoroutine(string strColor)
    {
        yield return new WaitForSeconds(awaitTime);
        flagEraser.EraseMark(mainTextInputField, strColor, out mainTextInputField);
        SetTextParameter($"mark={strColor}77", "mark", true);
        colorChanger.Close();
    }

    public void TextUnmark()
    {
        if (mainTextInputField.selectionStringAnchorPosition - mainTextInputField.selectionStringFocusPosition != 0)
        {
            AlrerixOfficeManager.tagInProgress = true;
            StartCoroutine(TextUnmarkCoroutine());
        }
    }

    /// <summary>
    /// Only erases. Nothing is inserted, so tagInProgress is cleared here rather than by
    /// AddTextEffect.
    /// </summary>
    private IEnumerator TextUnmarkCoroutine()
    {
        yield return new WaitForSeconds(awaitTime);
        flagEraser.EraseMark(mainTextInputField, string.Empty, out mainTextInputField);
        colorChanger.Close();
        AlrerixOfficeManager.tagInProgress = false;
    }

    /// <summary>
    /// Listeners are added, not replaced, so callers must clear them first, as PickColor does.
    /// Swatches 0 to 19 are each bound to their own index. Button 20 is hidden for text colour and,
    /// for marks, shown and bound to TextUnmark. With any other function string nothing is bound.
    /// </summary>
    public void SetListeners(string function)
    {
        switch (function)
        {
            case "Text":
                colorChanger.colorButtons[0].onClick.AddListener(delegate { SetDefaultColor(0); });
                colorChanger.colorButtons[1].onClick.AddListener(delegate { SetDefaultColor(1); });
                colorChanger.colorButtons[2].onClick.AddListener(delegate { SetDefaultColor(2); });
                colorChanger.colorButtons[3].onClick.AddListener(delegate { SetDefaultColor(3); });
                colorChanger.colorButtons[4].onClick.AddListener(delegate { SetDefaultColor(4); });
                colorChanger.colorButtons[5].onClick.AddListener(delegate { SetDefaultColor(5); });
                colorChanger.colorButtons[6].onClick.AddListener(delegate { SetDefaultColor(6); });
                colorChanger.colorButtons[7].onClick.AddListener(delegate { SetDefaultColor(7); });
                colorChanger.colorButtons[8].onClick.AddListener(delegate { SetDefaultColor(8); });
                colorChanger.colorButtons[9].onClick.AddListener(delegate { SetDefaultColor(9); });
                colorChanger.colorButtons[10].onClick.AddListener(delegate { SetDefaultColor(10); });
                colorChanger.colorButtons[11].onClick.AddListener(delegate { SetDefaultColor(11); });
                colorChanger.colorButtons[12].onClick.AddListener(delegate { SetDefaultColor(12); });
                colorChanger.colorButtons[13].onClick.AddListener(delegate { SetDefaultColor(13); });
                colorChanger.colorButtons[14].onClick.AddListener(delegate { SetDefaultColor(14); });
                colorChanger.colorButtons[15].onClick.AddListener(delegate { SetDefaultColor(15); });
                colorChanger.colorButtons[16].onClick.AddListener(delegate { SetDefaultColor(16); });
                colorChanger.colorButtons[17].onClick.AddListener(delegate { SetDefaultColor(17); });
                colorChanger.colorButtons[18].onClick.AddListener(delegate { SetDefaultColor(18); });
                colorChanger.colorButtons[19].onClick.AddListener(delegate { SetDefaultColor(19); });

                colorChanger.colorButtons[20].gameObject.SetActive(false);

                break;
            case "Mark":
                colorChanger.colorButtons[0].onClick.AddListener(delegate { SetDefaultMarkColor(0); });
                colorChanger.colorButtons[1].onClick.AddListener(delegate { SetDefaultMarkColor(1); });
                colorChanger.colorButtons[2].onClick.AddListener(delegate { SetDefaultMarkColor(2); });
                colorChanger.colorButtons[3].onClick.AddListener(delegate { SetDefaultMarkColor(3); });
                colorChanger.colorButtons[4].onClick.AddListener(delegate { SetDefaultMarkColor(4); });
                colorChanger.colorButtons[5].onClick.AddListener(delegate { SetDefaultMarkColor(5); });
                colorChanger.colorButtons[6].onClick.AddListener(delegate { SetDefaultMarkColor(6); });
                colorChanger.colorButtons[7].onClick.AddListener(delegate { SetDefaultMarkColor(7); });
                colorChanger.colorButtons[8].onClick.AddListener(delegate { SetDefaultMarkColor(8); });
                colorChanger.colorButtons[9].onClick.AddListener(delegate { SetDefaultMarkColor(9); });
                colorChanger.colorButtons[10].onClick.AddListener(delegate { SetDefaultMarkColor(10); });
                colorChanger.colorButtons[11].onClick.AddListener(delegate { SetDefaultMarkColor(11); });
                colorChanger.colorButtons[12].onClick.AddListener(delegate { SetDefaultMarkColor(12); });
                colorChanger.colorButtons[13].onClick.AddListener(delegate { SetDefaultMarkColor(13); });
                colorChanger.colorButtons[14].onClick.AddListener(delegate { SetDefaultMarkColor(14); });
                colorChanger.colorButtons[15].onClick.AddListener(delegate { SetDefaultMarkColor(15); });
                colorChanger.colorButtons[16].onClick.AddListener(delegate { SetDefaultMarkColor(16); });
                colorChanger.colorButtons[17].onClick.AddListener(delegate { SetDefaultMarkColor(17); });
                colorChanger.colorButtons[18].onClick.AddListener(delegate { SetDefaultMarkColor(18); });
                colorChanger.colorButtons[19].onClick.AddListener(delegate { SetDefaultMarkColor(19); });

                colorChanger.colorButtons[20].gameObject.SetActive(true);
                colorChanger.colorButtons[20].onClick.AddListener(delegate { TextUnmark(); });

                break;
        }
    }

    /// <summary>
    /// Clears every swatch button, including button 20, so neither mode's handlers survive a
    /// switch.
    /// </summary>
    public void RemoveAllListeners()
    {
        for (int i = 0; i < colorChanger.colorButtons.Length; i++)
        {
            colorChanger.colorButtons[i].onClick.RemoveAllListeners();
        }
    }

    #endregion

    #region Scale

    /// <summary>
    /// Changes scale of selected part of text.
    /// </summary>
    /// <param name="strSize">New text size.</param>
    public void FontScale(string strSize)
    {
        if (mainTextInputField.selectionStringAnchorPosition - mainTextInputField.selectionStringFocusPosition != 0)
        {
            AlrerixOfficeManager.tagInProgress = true;
            StartCoroutine(Scale(strSize));
        }
    }

    /// <summary>
    /// Erases an earlier size tag, then wraps the selection in &lt;size=value&gt; ...
    /// &lt;/size&gt;.
    /// </summary>
    private IEnumerator Scale(string strSize)
    {
        yield return new WaitForSeconds(awaitTime);
        flagEraser.EraseFontSize(mainTextInputField, strSize, out mainTextInputField);
        SetTextParameter($"size={strSize}", "size", true);
    }

    /// <summary>
    /// The dropdown option's visible text is the size value. An option labelled "24" produces
    /// &lt;size=24&gt;.
    /// </summary>
    public void FontSizeChanged(int iFontSize)
    {
        FontScale(dropdownFont.options[iFontSize].text);
    }

    #endregion

    #region Parameter Setter

    /// <summary>
    /// Builds both tag forms. param "b" gives "&lt;b&gt;" and "&lt;/b&gt;". param "color=#FF0000"
    /// with secondParam "color" gives "&lt;color=#FF0000&gt;" and "&lt;/color&gt;", because the
    /// closing tag must not carry the value. With hasEnding false both closing forms are emptied,
    /// so only the opening tag is inserted.
    /// </summary>
    private void SetTextParameter(string param, string secondParam = "", bool hasEnding = true)
    {
        string strEnd;
        string strStart = "<" + param;
        if (string.IsNullOrEmpty(secondParam))
        {
            strEnd = "</" + param;
        }
        else
        {
            strEnd = "</" + secondParam;
        }
        string strStartComplete = strStart + ">";
        string strEndComplete = strEnd + ">";

        if (!hasEnding)
        {
            strEnd = string.Empty;
            strEndComplete = string.Empty;
        }
        AddTextEffect(strStart, strEnd, strStartComplete, strEndComplete, param, secondParam);
    }

    #endregion

    #endregion

    #region Justify

    public void JustifyLeft()
    {
        Justify("left");
    }

    public void JustifyCenter()
    {
        Justify("center");
    }

    public void JustifyRight()
    {
        Justify("right");
    }

    public void JustifyJustified()
    {
        Justify("justified");
    }

    private void Justify(string param)
    {
        if (mainTextInputField.selectionStringAnchorPosition - mainTextInputField.selectionStringFocusPosition != 0)
        {
            AlrerixOfficeManager.tagInProgress = true;
            StartCoroutine(JustifyCoroutine(param));
        }
    }

    /// <summary>
    /// Alignment gets only an opening tag, for example &lt;align="center"&gt;, with no closing tag.
    /// </summary>
    private IEnumerator JustifyCoroutine(string param)
    {        
        yield return new WaitForSeconds(awaitTime);
        flagEraser.EraseAlignment(mainTextInputField, param, out mainTextInputField);
        SetTextParameter($"align=\"{param}\"", string.Empty, false);
    }

    #endregion

    #region Margin

    public void Margin(int space)
    {
        if (mainTextInputField.selectionStringAnchorPosition - mainTextInputField.selectionStringFocusPosition != 0)
        {
            AlrerixOfficeManager.tagInProgress = true;
            StartCoroutine(MarginCoroutine(space));
        }
    }

    /// <summary>
    /// Wraps the selection in &lt;margin=N&gt; ... &lt;/margin&gt; after erasing an earlier margin
    /// tag; N is the integer as given.
    /// </summary>
    private IEnumerator MarginCoroutine(int space)
    {
        yield return new WaitForSeconds(awaitTime);
        flagEraser.EraseMargin(mainTextInputField, space, out mainTextInputField);
        SetTextParameter($"margin={space}", "margin", true);
    }

    #endregion

    #region Background

    /// <summary>
    /// Changes background of text contents to selected one.
    /// </summary>
    /// <param name="color">Color index.</param>
    public void SetBackgroundColor(int color)
    {
        // The choice is stored in the open file's data only when a file is being edited. Index 9
        // is recorded as not custom and every other index as custom. Both fields are tinted in
        // every case.
        if (officeManager.currentEditingFile != null)
        {
            if (color != 9)
            {
                officeManager.currentEditingFile.fileData.customBG = true;
            }
            else
            {
                officeManager.currentEditingFile.fileData.customBG = false;
            }
            officeManager.currentEditingFile.fileData.bgColorNumber = color;
        }
        
        // The render field and the edit field get the same swatch colour so they match.
        renderTextInputField.image.color = bgColorChanger.GetColor(color);
        mainTextInputField.image.color = bgColorChanger.GetColor(color);

        bgColorChanger.SetBGIcon(color);

        // Picking a colour closes the background panel if it is open.
        if (bgColorChanger.colorPanel.activeInHierarchy)
        {
            bgColorChanger.colorPanel.SetActive(false);
        }
    }

    #endregion

    /// <summary>
    /// Adds tags to start and end of text. Tags add color, font, scale etc.
    /// </summary>
    /// <param name="strOpenPart">Start tag.</param>
    /// <param name="strClosePart">End tag.</param>
    /// <param name="strAdded">Complete start tag.</param>
    /// <param name="strEndAdded">Complete end tag.</param>
    private void AddTextEffect(string strOpenPart, string strClosePart, string strAdded, string strEndAdded, string called="", string secParam = "")
    {
        // The two string positions are put in order so iStart <= iEnd. An anchor of 5 with a focus
        // of 2 gives 2..5.
        string strText = mainTextInputField.text;
        int iStart = 0;
        int iEnd = 0;
        if (mainTextInputField.selectionStringFocusPosition < mainTextInputField.selectionStringAnchorPosition)
        {
            iStart = mainTextInputField.selectionStringFocusPosition;
            iEnd = mainTextInputField.selectionStringAnchorPosition;
        }
        else
        {
            iEnd = mainTextInputField.selectionStringFocusPosition;
            iStart = mainTextInputField.selectionStringAnchorPosition;
        }
        string strCurrentSelection = strText.Substring(iStart, iEnd - iStart);

        // Normal case: the closing tag goes in first at iEnd so that iStart still points at the
        // right character. For example, "hello world" with 0..5 and bold gives "hello</b> world",
        // then "<b>hello</b> world".
        if (!flagEraser.canUndoBIU)
        {
            if (!string.IsNullOrEmpty(strEndAdded))
            {
                strText = strText.Insert(iEnd, strEndAdded);
            }

            strText = strText.Insert(iStart, strAdded);
        }
        else
        {
            // When the eraser sets canUndoBIU, the tags go in the opposite way round. The opening
            // tag is placed at the first non-space character at or after iEnd, and the closing tag
            // right after the last non-space character before iStart. That gives the text around
            // the selection its own tags.
            int tmpEndIndex = iEnd;
            while (true)
            {
                if (strText[tmpEndIndex] != ' ')
                {
                    strText = strText.Insert(tmpEndIndex, strAdded);
                    break;
                }
                tmpEndIndex++;
            }

            // After the closing tag goes in, iStart is moved past it and past any spaces that
            // follow, so the selection begins at text. The eraser's flag is then reset.
            int tmp_iStart = iStart - 1;
            while (true)
            {
                if (!string.IsNullOrEmpty(strEndAdded) && strText[tmp_iStart] != ' ')
                {
                    strText = strText.Insert(tmp_iStart + 1, strEndAdded);
                    // iEnd moves past this insert, so the clean-up below reselects the whole text.
                    iEnd += strEndAdded.Length;
                    int iCount = 0;
                    iStart = tmp_iStart + 1 + strEndAdded.Length;
                    while (strText[iStart] == ' ')
                    {
                        iCount++;
                        iStart = tmp_iStart + 1 + strEndAdded.Length + iCount;
                    }
                    break;
                }

                tmp_iStart--;
            }
            flagEraser.canUndoBIU = false;
        }

        // Keys are start indexes of empty pairs, used directly by Remove below. Filling one
        // dictionary means an index is never removed twice.
        System.Collections.Generic.Dictionary<int, string> allMatches = strText.AllIndexesWithValue("<b></b>");
        // Empty pairs of all three kinds are gathered into one dictionary.
        foreach (var pair in strText.AllIndexesWithValue("<i></i>")) allMatches[pair.Key] = pair.Value;
        foreach (var pair in strText.AllIndexesWithValue("<u></u>")) allMatches[pair.Key] = pair.Value;

        // An empty pair such as "<b></b>" is 7 characters long. Removing one before the selection
        // shifts both ends left by 7. Removing one inside the selection shifts only the end. For
        // example, a pair at 3 with a selection of 10..20 gives 3..13. Pairs go from the last one
        // back, so the indexes of those before it still hold.
        if (allMatches.Count > 0)
        {
            foreach (int key in allMatches.Keys.OrderByDescending(k => k))
            {
                strText = strText.Remove(key, 7);
                if (key < iStart)
                {
                    iStart -= 7;
                    iEnd -= 7;
                }

                if (key < iEnd && key > iStart)
                {
                    iEnd -= 7;
                }

                // The selected text is read again after each removal so it matches the shortened
                // text.
                strCurrentSelection = strText.Substring(iStart, iEnd - iStart);
            }
        }

        mainTextInputField.text = strText;

        // When the range begins with a tag, iStart moves to just past its first '>', so the new
        // selection covers the text rather than the tag. For "<b>hello</b>" iStart goes from 0 to
        // 3.
        if (strText[iStart] == '<')
        {
            // The search runs to the end of the text, since an opening tag (font, color, mark)
            // can be longer than the selection.
            for (int i = iStart; i < strText.Length; i++)
            {
                if (strText[i] == '>')
                {
                    iStart = i + 1;
                    break;
                }
            }
        }

        // The selected text and its start are published through static fields of
        // AlrerixOfficeManager. Both character and string positions are then set to
        // iStart..iStart+length, with the focus at the start.
        AlrerixOfficeManager.strMidText = strCurrentSelection;
        AlrerixOfficeManager.iStart = iStart;
        mainTextInputField.selectionAnchorPosition = iStart + strCurrentSelection.Length;
        mainTextInputField.selectionFocusPosition = iStart;
        mainTextInputField.selectionStringFocusPosition = iStart;
        mainTextInputField.selectionStringAnchorPosition = iStart + strCurrentSelection.Length;

        mainTextInputField.Select();
        AlrerixOfficeManager.tagInProgress = false;        
    }

    #region Text changed events

    private Coroutine mainTextWait;
    /// <summary>
    /// Debounce: each change cancels the pending refresh and starts a new one, so a burst of
    /// keystrokes produces a single copy to the render field.
    /// </summary>
    public void OnMainTextEditChanged(string strText)
    {
        if (mainTextWait != null)
        {
            StopCoroutine(mainTextWait);
        }
        mainTextWait = StartCoroutine(RefreshMainText());
    }

    /// <summary>
    /// After five end-of-frame waits, the main text is copied into the render field and
    /// ImageTextEditor swaps in sprite images for the current size. mainTextWait is cleared so the
    /// next change does not try to stop a coroutine that has already finished.
    /// </summary>
    private IEnumerator RefreshMainText()
    {
        yield return new WaitForEndOfFrame();//Should execute after every other script for the current frame
        yield return new WaitForEndOfFrame();//Should execute after every other script for the current frame
        yield return new WaitForEndOfFrame();//Should execute after every other script for the current frame
        yield return new WaitForEndOfFrame();//Should execute after every other script for the current frame
        yield return new WaitForEndOfFrame();//Should execute after every other script for the current frame

        renderTextInputField.text = mainTextInputField.text;
        ImageTextEditor.ReplaceSpriteImagesForCurrentSize(renderTextInputField, true);
        mainTextWait = null;
    }

    private Coroutine previewTextWait;
    /// <summary>
    /// Debounced the same way as the main field, with its own coroutine handle, so the two
    /// refreshes do not cancel each other.
    /// </summary>
    public void OnPreviewTextEditChanged(string strText)
    {
        if (previewTextWait != null)
        {
            StopCoroutine(previewTextWait);
        }
        previewTextWait = StartCoroutine(RefreshPreviewText());
    }

    /// <summary>
    /// Also copies the main field's text, not the preview's, into the render field, and skips the
    /// sprite replacement.
    /// </summary>
    private IEnumerator RefreshPreviewText()
    {
        yield return new WaitForEndOfFrame();//Should execute after every other script for the current frame
        yield return new WaitForEndOfFrame();//Should execute after every other script for the current frame
        yield return new WaitForEndOfFrame();//Should execute after every other script for the current frame
        yield return new WaitForEndOfFrame();//Should execute after every other script for the current frame
        yield return new WaitForEndOfFrame();//Should execute after every other script for the current frame

        renderTextInputField.text = mainTextInputField.text;
        previewTextWait = null;
    }

    /// <summary>
    /// Restores a visible, opaque black caret. OnEditEnd hides it again.
    /// </summary>
    public void OnTextMainSelected(string strText)
    {
        mainTextInputField.customCaretColor = false;
        mainTextInputField.caretColor = new Color(0f, 0f, 0f, 1f);
    }

    public void OnTextMainDeSelected(string strText)
    {

    }

    public void OnTextPreviewSelected(string strText)
    {
    }

    public void OnTextPreviewDeSelected(string strText)
    {
    }

    #endregion

    /// <summary>
    /// Hides the caret by making it fully transparent and clears editing, so Update stops pulling
    /// focus back to the field.
    /// </summary>
    public void OnEditEnd()
    {
        mainTextInputField.customCaretColor = true;
        mainTextInputField.caretColor = new Color(0f, 0f, 0f, 0f);
        editing = false;
    }

    #region CtrlC/D/X/V processing

    /// <summary>
    /// Moves copied text from system clipboard to inputfield at select position.
    /// </summary>
    public void TextPaste()
    {
        // Does nothing when the system clipboard is empty. Otherwise it records where the paste
        // starts and sets pasteInProgress before leaving text editing through the office manager,
        // so the saved position and the flag are in place when that call runs.
        if (!string.IsNullOrEmpty(GUIUtility.systemCopyBuffer))
        {
            pasteInProgress = true;
            SetPosition();
            officeManager.QuitEditingText(true, false, false);
            Debug.Log("Paste in progress. Paste Position : " + pastePosition);
        }
    }

    /// <summary>
    /// Get position where select area begins and stores it value in variable.
    /// </summary>
    private void SetPosition()
    {
        // The smaller of the two string positions is taken, so a selection dragged from 9 back to
        // 4 stores 4.
        if (mainTextInputField.selectionStringFocusPosition < mainTextInputField.selectionStringAnchorPosition)
        {
            pastePosition = mainTextInputField.selectionStringFocusPosition;
        }
        else
        {
            pastePosition = mainTextInputField.selectionStringAnchorPosition;
        }
    }

    #endregion
}
