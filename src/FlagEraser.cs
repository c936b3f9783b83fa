/*
 * Removes one kind of TextMeshPro rich-text tag from the selected text of an input field. Each
 * public Erase method stores the field, then NewPrepare turns the selection into start and end
 * indexes over the raw markup. FindAllTags strips that tag's pairs inside the range and any pair
 * enclosing it, and NewFinish writes the text back and reselects the same visible text. The
 * working string, indexes and tag maps are fields that each step reads and rewrites, so the steps
 * must run in that order. Flags record removals of bold, italic and underline, and whether the
 * selection lies inside such a run.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using ListExtended;

public class FlagEraser
{
    /// <summary>
    /// Working copy of the field's text that every step edits; it is written back to the field only
    /// in NewFinish.
    /// </summary>
    private string strText;
    /// <summary>
    /// Text between iStartIndex and iEndIndex, recomputed after each edit; NewFinish searches for
    /// it to place the selection again.
    /// </summary>
    private string strMidString;
    private string param;

    /// <summary>
    /// Selection bounds over the raw text including markup, with the start not past the end after
    /// NewPrepare; every removal before or inside the range shifts them.
    /// </summary>
    public int iStartIndex;
    public int iEndIndex;

    private TMP_InputField mainText;

    /// <summary>
    /// Keys are positions of opening and closing tags for the current tag name, so the maps are
    /// rebuilt after edits that shift positions; for align, endTags keeps whatever an earlier call
    /// stored.
    /// </summary>
    public Dictionary<int, string> openTags, endTags;

    private bool tagsInside = false;
    /// <summary>
    /// These flags are only ever set to true in this class, so they stay set across calls until
    /// something else clears them.
    /// </summary>
    public bool bErased = false, iErased = false, uErased = false, canUndoBIU = false;

    /// <summary>
    /// openCount and closeCount count every tag of the kind in the text, not only those next to the
    /// selection; the two closest indexes stay -1 when no tag touches it.
    /// </summary>
    private int iEndTemp, iStartTemp, openCount, closeCount, openClosestIndex = -1, closeClosestIndex = -1;

    /// <summary>
    /// Set when a mark tag exists anywhere in the text, and cleared again by EraseMark after it is
    /// read.
    /// </summary>
    public bool hasAnyTags = false;

    private void Start()
    {
        mainText = EditorMenu.Instance.officeManager.textEditManager.mainTextInputField;
    }


    public void EraseBold(TMP_InputField mainTextInputField, string called, out TMP_InputField mainTextInput)
    {
        mainText = mainTextInputField;
        NewPrepare();
        FindAllTags("b");
        NewFinish();
        mainTextInput = mainText;
    }


    public void EraseItalic(TMP_InputField mainTextInputField ,string called, out TMP_InputField mainTextInput)
    {
        mainText = mainTextInputField;
        NewPrepare();
        FindAllTags("i");
        NewFinish();
        mainTextInput = mainText;
    }


    public void EraseUnderline(TMP_InputField mainTextInputField, string called, out TMP_InputField mainTextInput)
    {
        mainText = mainTextInputField;
        NewPrepare();
        FindAllTags("u");
        NewFinish();
        mainTextInput = mainText;
    }


    public void EraseAlignment(TMP_InputField mainTextInputField, string called, out TMP_InputField mainTextInput)
    {
        mainText = mainTextInputField;
        NewPrepare();
        FindAllTags("align");
        NewFinish();
        mainTextInput = mainText;
    }


    public void EraseLastFont(TMP_InputField mainTextInputField, string called, out TMP_InputField mainTextInput)
    {
        mainText = mainTextInputField;
        NewPrepare();
        FindAllTags("font");
        NewFinish();
        mainTextInput = mainText;
    }

    public void EraseColor(TMP_InputField mainTextInputField, string called, out TMP_InputField mainTextInput)
    {
        mainText = mainTextInputField;
        NewPrepare();
        FindAllTags("color");
        NewFinish();
        mainTextInput = mainText;
    }

    /// <summary>
    /// Unlike the other Erase methods, this one leaves the field's text and selection untouched
    /// when the text has no mark tag at all.
    /// </summary>
    public void EraseMark(TMP_InputField mainTextInputField, string called, out TMP_InputField mainTextInput)
    {
        mainText = mainTextInputField;
        NewPrepare();
        FindAllTags("mark");

        if (hasAnyTags)
        {
            NewFinish();
        }
        hasAnyTags = false;
        mainTextInput = mainText;
    }

    public void EraseFontSize(TMP_InputField mainTextInputField, string called, out TMP_InputField mainTextInput)
    {
        mainText = mainTextInputField;
        NewPrepare();
        FindAllTags("size");
        NewFinish();
        mainTextInput = mainText;
    }

    public void EraseMargin(TMP_InputField mainTextInputField, int called, out TMP_InputField mainTextInput)
    {
        mainText = mainTextInputField;
        NewPrepare();
        FindAllTags("margin");
        NewFinish();
        mainTextInput = mainText;
    }

    /// <summary>
    /// Turns the field's selection into ordered raw-text indexes and trims tags off both ends, so
    /// the range starts and ends on visible characters.
    /// </summary>
    private void NewPrepare()
    {
        strText = mainText.text;

        iStartIndex = 0;
        iEndIndex = 0;
        // Focus and anchor can come in either order, so the smaller one becomes the start.
        if (mainText.selectionStringFocusPosition < mainText.selectionStringAnchorPosition)
        {
            iStartIndex = mainText.selectionStringFocusPosition;
            iEndIndex = mainText.selectionStringAnchorPosition;
        }
        else
        {
            iEndIndex = mainText.selectionStringFocusPosition;
            iStartIndex = mainText.selectionStringAnchorPosition;
        }
        // A trailing space in the selection is dropped.
        if(iEndIndex > iStartIndex && strText[iEndIndex - 1] == ' ')
        {
            iEndIndex--;
        }

        int selectionLength = iEndIndex - iStartIndex;
        strMidString = strText.Substring(iStartIndex, iEndIndex - iStartIndex);
        // Moves the start past any tags the selection begins with, e.g. "<b><i>word" starts at
        // "w"; a '<' with no '>' after it in the selection stays.
        if (strText[iStartIndex] == '<')
        {
            while (strText.IndexOf('>', iStartIndex, iEndIndex - iStartIndex) != -1 && strText[iStartIndex] == '<')
            {
                for (int i = iStartIndex; i < iEndIndex; i++)
                {
                    if (strText[i] == '>')
                    {
                        iStartIndex = i+1;
                        break;
                    }
                }
            }
        }
        // Moves the end back before any tags the selection ends with, so the middle string holds
        // only visible text; a '>' with no '<' before it in the selection stays.
        if (iEndIndex > iStartIndex && strText[iEndIndex - 1] == '>')
        {
            while (strText[iEndIndex - 1] == '>' && strText.LastIndexOf('<', iEndIndex - 1, iEndIndex - 1 - iStartIndex) != -1)
            {
                for (int i = iEndIndex - 1; i > iStartIndex; i--)
                {
                    if (i == strText.Length)
                    {
                        i--;
                    }
                    if (strText[i] == '<')
                    {
                        iEndIndex = i;
                        break;
                    }
                }
            }
        }



        // When the start is past 0 and the range still ends in '>', one more tag is cut by
        // searching back at most the original selection's length for '<', and the end moves to it.
        if(iStartIndex > 0 && strText.Substring(iEndIndex - 1, 1) == ">")
        {
            for (int i = 0; i < selectionLength; i++)
            {
                if (strText.Substring((iEndIndex - i - 1), 1) == "<")
                {
                    iEndIndex = iEndIndex - i - 1;
                    break;
                }
            }
        }
        strMidString = strText.Substring(iStartIndex, iEndIndex - iStartIndex);
    }

    /// <summary>
    /// Writes the edited text back, then selects the first occurrence of the visible text at or
    /// after the start.
    /// </summary>
    private void NewFinish()
    {
        mainText.text = strText;
        // The keys of the map that AllIndexesWithValue returns are checked as positions; when no
        // occurrence lies at or after the start, the start stays unchanged.
        if (!string.IsNullOrEmpty(strMidString))
        {
            Dictionary<int, string> iIndexes = strText.AllIndexesWithValue(strMidString);
            for (int i = iStartIndex; i < strText.Length; i++)
            {
                if (iIndexes.ContainsKey(i))
                {
                    iStartIndex = i;
                    break;
                }
            }
        }

        // These fields are static, so they hold the result of the most recent erase by any
        // FlagEraser instance.
        AlrerixOfficeManager.strMidText = strMidString;
        AlrerixOfficeManager.iStart = iStartIndex;

        // The anchor goes at the end and the focus at the start, so the selection spans exactly
        // strMidString; when that string is empty it collapses to a caret at the start.
        mainText.selectionAnchorPosition = iStartIndex + strMidString.Length;
        mainText.selectionFocusPosition = iStartIndex;
        mainText.selectionStringFocusPosition = iStartIndex;
        mainText.selectionStringAnchorPosition = iStartIndex + strMidString.Length;
        
        mainText.Select();

    }

    private void FindAllTags(string called)
    {
        // A one-letter tag is matched with its '>', so "<b" does not match "<br>".
        openTags = strText.AllIndexesWithValue("<" + called + (called.Length == 1 ? ">" : ""));
        // Align gets no closing-tag lookup here, so endTags keeps the map from any earlier call on
        // this instance.
        if (called != "align")
        {
            endTags = strText.AllIndexesWithValue("</" + called + ">");
        }

        if (called == "mark" && openTags.Count > 0)
        {
            hasAnyTags = true;
        }

        CheckAndEraseInside(called);
        CheckOutside(called);


        // An enclosing pair is handled only when CheckOutside counted opening tags;
        // CheckForErasing then replaces closeClosestIndex with the pair's closing tag, or -1.
        if (openCount > 0)
        {
            CheckForErasing(called, openClosestIndex, closeClosestIndex, out closeClosestIndex);
            EraseTags(called, openClosestIndex, closeClosestIndex, openCount, closeCount);
        }
        tagsInside = false;

        // Only bold, italic and underline may split a surrounding run; a value left from an earlier
        // erase that added no tag would make any other tag split it too.
        canUndoBIU = false;
        if(called == "b" || called == "i" || called == "u")
        {
            CanUndoBIU(called);
        }
    }

    /// <summary>
    /// Walks the closing tags from closeClosestIndex onward and returns the first one with no
    /// opening tag in (boundary, close]; the boundary starts at openClosestIndex and moves past
    /// each nested pair. Example: with opens at 0 and 5, closes at 12 and 20, and closest close 12,
    /// the position 5 lies in (0, 12], so the boundary becomes 12; nothing lies in (12, 20], so 20
    /// is returned. The result is -1 for align, or when every closing tag has an opening tag before
    /// it.
    /// </summary>
    private void CheckForErasing(string called, int openClosestIndex, int closeClosestIndex, out int closeIndexToErase)
    {
        List<int> close = new List<int>();
        if (called != "align")
        {
            close = new List<int>(endTags.Keys);
        }
            
        List<int> open = new List<int>(openTags.Keys);
        bool mayErase = true;
        // The caller passes closeClosestIndex both by value and as this out parameter, so the
        // field becomes -1 here while the parameter keeps its old value.
        closeIndexToErase = -1;
        int closeIndex = closeClosestIndex;
        int openSearchEnd = openClosestIndex;

        if (called != "align" && closeClosestIndex >= 0)
        {
            for (int i = close.IndexOf(closeClosestIndex); i < close.Count && mayErase; i++)
            {
                mayErase = false;
                closeIndex = close[i];
                for (int j = closeIndex; j > openSearchEnd; j--)
                {
                    if (open.Contains(j))
                    {
                        openSearchEnd = closeIndex;
                        mayErase = true;
                        break;
                    }
                }
                if (!mayErase)
                {
                    closeIndexToErase = closeIndex;
                }
            }
        }
    }

    /// <summary>
    /// Looks for tags right outside the selection, namely an opening tag ending just before the
    /// start and a closing tag beginning at the end. openClosestIndex becomes the last opening tag
    /// at or before the start that the loop visits, and closeClosestIndex becomes the first closing
    /// tag at or after the end.
    /// </summary>
    private void CheckOutside(string called)
    {
        openCount = 0;
        closeCount = 0;
        openClosestIndex = -1;
        closeClosestIndex = -1;

        if (iStartIndex > 0)
        {
            if (strText[iStartIndex - 1] == '>' && HasCalledTag(called))
            {
                foreach (KeyValuePair<int, string> item in openTags)
                {
                    openCount++;
                    if (item.Key <= iStartIndex)
                    {
                        openClosestIndex = item.Key;
                    }
                }
            }
        }
        else if(iStartIndex == 0 && strText[iStartIndex] == '<')
        {
            foreach (KeyValuePair<int, string> item in openTags)
            {
                openCount++;
                if (item.Key <= iStartIndex)
                {
                    openClosestIndex = item.Key;
                }
            }
        }

        if (iEndIndex != strText.Length)
        {
            if (called != "align" && strText[iEndIndex] == '<')
            {
                foreach (KeyValuePair<int, string> item in endTags)
                {
                    closeCount++;
                    if (item.Key >= iEndIndex && closeClosestIndex == -1)
                    {
                        closeClosestIndex = item.Key;
                    }
                }
            }
        }
        else if (strText[iEndIndex - 1] == '>')
        {
            int closingTagIndex;
            for (int i = iEndIndex - 1; true; i--)
            {
                if (strText.IndexOf("</" + called + ">") == i)
                {
                    closingTagIndex = i;
                    break;
                }
            }

            foreach (KeyValuePair<int, string> item in endTags)
            {
                closeCount++;
                if (item.Key >= closingTagIndex && closeClosestIndex == -1)
                {
                    closeClosestIndex = item.Key;
                }
            }
        }
    }

    /// <summary>
    /// oLength and cLength hold positions just past each tag, not lengths. Example: in
    /// "&lt;b&gt;word&lt;/b&gt;" with start 3 and end 7, the closing tag at 7..11 is removed first
    /// and the end stays 7; then the opening tag at 0..3 is removed, giving "word" with start 0 and
    /// end 4.
    /// </summary>
    private void EraseTags(string called, int oIndex, int cIndex = 0, int oCount = 0, int cCount = 0)
    {
        int oLength = 0;
        int cLength = 0;
        if (oCount > 0 && oIndex != -1)
        {
            for (int i = oIndex; i < iEndIndex; i++)
            {
                if (strText[i] == '>')
                {
                    oLength = i + 1;
                    break;
                }
            }

            if (called != "align" && cCount > 0 && cIndex >= 0)
            {
                // cLength is the index just past the closing tag: cIndex plus the name plus "</"
                // and ">", so "</b>" spans 4 characters.
                cLength = (cIndex + called.Length + 3);
                strText = strText.Remove(cIndex, cLength - cIndex);
                // The end moves to where the closing tag began, so any text between the old end
                // and that tag joins the range.
                iEndIndex = cIndex;
                strMidString = strText.Substring(iStartIndex, iEndIndex - iStartIndex);
                if (called == "b")
                {
                    bErased = true;
                }
                if (called == "i")
                {
                    iErased = true;
                }
                if (called == "u")
                {
                    uErased = true;
                }
            }
            // The opening tag goes only with a closing tag found for it (cIndex >= 0), so a
            // neighbour word's "<b>" stays when "<i>big</i>" is bolded.
            if ((called == "align" && cCount <= 0)
                || (called != "align" && cCount > 0 && cIndex >= 0))
            {
                //ak na zaciatku selectu je ">", odstranit ho spolu s tagom
                if(strText.IndexOf(">") == iStartIndex - 1)
                {
                    iStartIndex -= (oLength - oIndex);
                }
                strText = strText.Remove(oIndex, oLength - oIndex);
                iEndIndex -= (oLength - oIndex);
                // The start is set to where the opening tag began, which overrides the shift
                // above; the end moves left by the tag's length because the tag lay before it.
                iStartIndex = oIndex;
                if (called == "b")
                {
                    bErased = true;
                }
                if (called == "i")
                {
                    iErased = true;
                }
                if (called == "u")
                {
                    uErased = true;
                }
            }
        }
        strMidString = strText.Substring(iStartIndex, iEndIndex - iStartIndex);
    }

    /// <summary>
    /// Removes pairs of this tag that lie within the selection. Opening tags are gathered from a
    /// start widened by CheckStartings, while closing tags are gathered from the original start, so
    /// an opening tag just before a selected word still counts.
    /// </summary>
    private void CheckAndEraseInside(string called)
    {
        List<int> iListOpen = new List<int>();
        List<int> iListClose = new List<int>();

        CheckStartings();

        foreach (KeyValuePair<int, string> item in openTags)
        {
            if (item.Key < iEndIndex && item.Key >= iStartIndex)
            {
                iListOpen.Add(item.Key);
            }

        }
        iStartIndex = iStartTemp;
        if (called != "align")
        {
            foreach (KeyValuePair<int, string> item in endTags)
            {
                if (item.Key <= iEndIndex && item.Key > iStartIndex)
                {
                    iListClose.Add(item.Key);
                }
            }
        }
        
        int inside = 0;
        int endBeforeRemoval = iEndIndex;
        if (iListClose.Count > 0 && iListOpen.Count > 0)
        {
            // Closing tags are removed from last to first, so each removal leaves the lower
            // indexes valid. The end moves left only for tags before it, because a tag sitting
            // exactly at the end lay outside the visible text.
            foreach (int index in iListClose.AsEnumerable().Reverse())
            {
                strText = strText.Remove(index, called.Length + 3);
                inside++;
                if (index != iEndIndex)
                {
                    iEndIndex -= (called.Length + 3);
                }
                // For tags other than b, i and u, one closing tag is put back at the end when the
                // last closing tag sat at the original end and there are more closing tags than
                // opening ones inside. This keeps a run opened before the selection closed, and
                // one fewer opening tag is then removed. Pushing endBeforeRemoval past the text
                // makes this happen at most once.
                if (endBeforeRemoval == iListClose[iListClose.Count - 1] && called != "i" && called != "u" && called != "b" && iListOpen.Count < iListClose.Count)
                {
                    strText = strText.Insert(iEndIndex, "</" + called + ">");
                    inside--;
                    iEndIndex += (called.Length + 3);
                    endBeforeRemoval = strText.Length + 1;
                }
            }
            iListClose.Clear();
        }


        openTags = strText.AllIndexesWithValue("<" + called + (called.Length == 1 ? ">" : ""));
        if (called == "align")
        {
            // Align has no closing tags to count, so as many opening tags are removed as were
            // found in the range.
            inside = iListOpen.Count;
        }
        iListOpen.Clear();
        // Reverse order picks up to the inside count of opening tags nearest before the end, one
        // for each closing tag removed. With ascending keys the list is in descending order, so
        // each removal leaves lower indexes valid.
        foreach (KeyValuePair<int, string> item in openTags.AsEnumerable().Reverse())
        {
            if (inside > 0 && item.Key < iEndIndex)
            {
                iListOpen.Add(item.Key);
                inside--;
            }
        }
        if (iListOpen.Count > 0)
        {
            foreach (int index in iListOpen)
            {
                int openTagLength = 0;
                // The length runs through the tag's '>', so a tag carrying a value after its name
                // is removed whole.
                for (int i = index; true; i++)
                {
                    if (strText[i] == '>')
                    {
                        openTagLength = i - index + 1;
                        break;
                    }
                }
                strText = strText.Remove(index, openTagLength);
                iEndIndex -= openTagLength;
                if (called == "b")
                {
                    bErased = true;
                }
                if (called == "i")
                {
                    iErased = true;
                }
                if (called == "u")
                {
                    uErased = true;
                }
            }
            // When the lowest removed opening tag lay before the start, the start moves back to
            // that position, which now holds the character that followed the tag.
            if (iStartIndex > iListOpen[iListOpen.Count - 1])
            {
                iStartIndex = iListOpen[iListOpen.Count - 1];
            }
            iListOpen.Clear();
        }

        // Rebuilt because every removal above shifted later positions.
        openTags = strText.AllIndexesWithValue("<" + called + (called.Length == 1 ? ">" : ""));
        if (called != "align")
        {
            endTags = strText.AllIndexesWithValue("</" + called + ">");
        }

        strMidString = strText.Substring(iStartIndex, iEndIndex - iStartIndex);
    }

    /// <summary>
    /// Saves the end in iEndTemp, then moves the end forward to just past each following '&gt;'
    /// until it reaches a space or the end of the text.
    /// </summary>
    private void CheckEndings()
    {
        iEndTemp = iEndIndex;
        if (iEndIndex != strText.Length)
        {
            while (iEndIndex != strText.Length || strText[iEndIndex] != ' ')
            {
                int i = iEndIndex;
                while (true)
                {
                    if (strText[iEndIndex] == ' ')
                    {
                        break;
                    }
                    if (strText[i] == '>')
                    {
                        iEndIndex = i + 1;
                        break;
                    }
                    else
                    {
                        i++;
                    }

                }
                if (iEndIndex == strText.Length || strText[iEndIndex] == ' ')
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Widens the start leftward to a space, to just before a tag or to the text's start, saving
    /// the original in iStartTemp.
    /// </summary>
    private void CheckStartings()
    {
        iStartTemp = iStartIndex;
        if (iStartIndex != 0)
        {
            while (iStartIndex != 0 || strText[iStartIndex] != ' ')
            {
                int i = iStartIndex;
                while (true)
                {
                    if (strText[i] == ' ')
                    {
                        // A space that is found becomes the start itself, so the range includes
                        // it.
                        iStartIndex = i;
                        break;
                    }
                    else if (i == 0 || strText[i] == '<')
                    {
                        if (i != 0)
                        {
                            iStartIndex = i - 1;
                        }
                        else
                        {
                            iStartIndex = 0;
                        }

                        break;
                    }
                    else
                    {
                        i--;
                    }
                }
                // The walk stops only on a space or at position 0, so a tag does not end it. For
                // example, in "ab<b>cd" with the start at 'd', the '<' at 2 sets the start to 1,
                // the walk resumes there and reaches 0.
                if (iStartIndex == 0 || strText[iStartIndex] == ' ')
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Compares opening and closing tags before the start with those from the end on. An unclosed
    /// run entering from the left plus a surplus closing tag on the right means the selection lies
    /// inside a run. Example: in "&lt;b&gt;ab&lt;/b&gt;" with start 3 and end 4, the left has 1
    /// open and 0 closes, and the right has 0 opens and 1 close, so canUndoBIU becomes true.
    /// </summary>
    private void CanUndoBIU(string called) 
    {
        bool canUndoLeft = false, canUndoRight = false;
        Dictionary<int, string> open = strText.AllIndexesWithValue("<" + called + ">");
        Dictionary<int, string> close = strText.AllIndexesWithValue("</" + called + ">");
        int leftOpen = 0, rightOpen = 0;
        int leftClose = 0, rightClose = 0;
        if (open.Count > 0)
        {
            foreach (int item in open.Keys.AsEnumerable().Reverse())
            {
                if (item < iStartIndex)
                {
                    leftOpen++;
                }
                else
                {
                    rightOpen++;
                }
            }
            foreach (int item in close.Keys)
            {
                // A closing tag right after the selection starts at iEndIndex and counts on the
                // right, so the end of a run can be toggled off.
                if (item >= iEndIndex)
                {
                    rightClose++;
                }
                else
                {
                    leftClose++;
                }
            }
            if (leftOpen > leftClose)
            {
                canUndoLeft = true;
            }
            if (rightOpen < rightClose)
            {
                canUndoRight = true;
            }
        }
        canUndoBIU = canUndoLeft && canUndoRight;
    }

    /// <summary>
    /// Matches "&lt;" plus the name without '&gt;', so "&lt;b" also matches "&lt;br&gt;". Each key
    /// is tested for '&lt;' and then for presence in the same map, so the first key at a '&lt;'
    /// returns true. The result therefore depends on whether such a tag exists at all, not on which
    /// tag precedes the start.
    /// </summary>
    private bool HasCalledTag(string called)
    {
        int checkIndex = iStartIndex;
        Dictionary<int, string> open = strText.AllIndexesWithValue("<" + called);
        if (open.Count > 0)
        {
            while (strText[checkIndex-1] == '>')
            {
                foreach (var item in open.Keys)
                {
                    if (strText[item] == '<')
                    {
                        if (open.ContainsKey(item))
                        {
                            return true;
                        }
                        else
                        {
                            checkIndex = item;
                            break;
                        }
                        
                    }
                }
            }
        }
        return false;
    }
}
