/*
 * Keeps a list of table-of-contents marks in step with tags embedded in a TextMeshPro input
 * field's text, where each mark wraps text in a red colour tag and a "<link=mrk Id=N>" ... "</link
 * Id=N>" pair. UI callbacks add, edit and delete marks, while a coroutine started in Start visits
 * the marks one per frame and creates or moves a caption control beside each marked line. Update
 * hooks the selection listeners once the field is active, then keeps a quick-add button beside the
 * caret line. Marks persist as "id;caption." strings through GenerateTocSaveData and SetTocData,
 * and GenerateTocFile turns them into caption and vertical-offset lines.
 */
using Assets.Scripts.TableOfContents;
using Assets.Scripts.TextInfo;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Assets.Scripts
{
    public class AlrerixTableOfContentsManager : MonoBehaviour
    {
        /// <summary>
        /// Name of the direct child of TableOfContentsDisplayPanel that is the quick-add button,
        /// looked up once during hookup in Update.
        /// </summary>
        private const string TocQuickAddName = "TocQuickAdd";
        private const string MarkColor = "#FF0000";
        /// <summary>
        /// Name of the direct child of each ToC control prefab whose height SetTocPrefabBackground
        /// stretches to fit the caption.
        /// </summary>
        private const string TocControlBackgroundImageName = "TocCotrolBackgroundImage";
        /// <summary>
        /// World-space x offset from the quick-add button at which every caption control is placed.
        /// </summary>
        private const float TocQuickAddDelta = 1.75f;

        /// <summary>
        /// Caption controls end up this much lower, and the quick-add button this much higher, than
        /// their measured line position in anchored space.
        /// </summary>
        protected internal const int YPositionCorrection = 5;
        protected internal const int TocBackgroundAdditionalHeight = 5;
        protected internal const float QuickAddDeltaXCorrection = 0.55f;

        /// <summary>
        /// Selection range in MainInputField.text, set by OnStringSelected with start never after
        /// stop; deselection leaves these as they are.
        /// </summary>
        private int _markStartPosition;
        private int _markStopPosition;

        /// <summary>
        /// Set once the selection listeners are added, so Update adds them only on the first frame
        /// the field is active.
        /// </summary>
        private bool _isHookUp;

        /// <summary>
        /// Id of the mark whose caption the edit window shows; null while it is closed.
        /// </summary>
        private int? _currentlyEditedMarkId;

        /// <summary>
        /// Created in Awake and replaced by SetTocData; its Ids are what the link tags in the text
        /// refer to.
        /// </summary>
        private List<TableOfContentMark> _marks;

        /// <summary>
        /// Found during hookup in Update; caption controls take their x from it, so positioning
        /// needs hookup done first.
        /// </summary>
        private GameObject _quickAddGameObject;

        private string _selectedString = string.Empty;
        /// <summary>
        /// Adding is refused once _marks.Count reaches this; with 2, a third mark opens
        /// MaximumTocEntriesReachedWindow instead.
        /// </summary>
        public int MaximumTocEntries = 2;
        public GameObject AddToTableOfContentsWindow;
        public GameObject MaximumTocEntriesReachedWindow;
        public GameObject EditTableOfContentsWindow;
        public GameObject TableOfContentsDisplayPanel;
        public GameObject TocControlPrefab;

        public TMP_InputField MainInputField;
        public TMP_InputField RenderedInputField;
        public RectTransform MainTextPlaceholder;
        public RectTransform MainTextConent;

        public void AcceptAddToTableOfContents()
        {
            var caption = AddToTableOfContentsWindow.GetComponentInChildren<InputField>().text;
            // Tabs, line breaks, '.' and ';' are removed because the saved form "id;caption." is
            // split on '.' and ';'.
            caption = Regex.Replace(caption, @"\t|\n|\r", string.Empty);
            caption = caption.Replace(".", string.Empty);
            caption = caption.Replace(";", string.Empty);

            var inputField = MainInputField;

            // Ids are the highest existing one plus one, 0 for the first; with Ids 0 and 3 the new
            // mark gets 4, so a deleted id is not reused while a higher one remains.
            var markId = 0;
            if (_marks.Any())
                markId = _marks.Max(m => m.Id) + 1;
            var mark = new TableOfContentMark(markId, caption);

            string preMarkedString = null;
            string rightAfterMarkedString = null;
            string markedString = null;

            int? caretPosition = null;
            // Without a selection the mark goes on the last word of the caret's line. The caret
            // position indexes characterInfo, and each entry's index maps back to a position in
            // the raw text, tags included, so the substrings cut the raw text.
            if (string.IsNullOrEmpty(_selectedString))
            {
                var caretPos = inputField.caretPosition;
                caretPosition = caretPos;

                var characterInfo = inputField.textComponent.textInfo.characterInfo[caretPos];

                var lineNumber = characterInfo.lineNumber;
                var lastVisibleCharacterIndex = inputField.textComponent.textInfo.lineInfo[lineNumber].lastVisibleCharacterIndex;
                var trueWordCount = inputField.textComponent.textInfo.wordCount;
                var wordInfos = inputField.textComponent.textInfo.wordInfo;
                var characterInfos = inputField.textComponent.textInfo.characterInfo;

                for (int i = 0; i < trueWordCount; i++)
                {
                    // A word matches only if it ends exactly on the line's last visible character.
                    if (wordInfos[i].lastCharacterIndex == lastVisibleCharacterIndex)
                    {
                        var firstIndex = wordInfos[i].firstCharacterIndex;
                        var lastIndex = wordInfos[i].lastCharacterIndex;
                        markedString = inputField.text.Substring(characterInfos[firstIndex].index, characterInfos[lastIndex].index - characterInfos[firstIndex].index + 1);
                        preMarkedString = inputField.text.Substring(0, characterInfos[firstIndex].index);
                        rightAfterMarkedString = inputField.text.Substring(characterInfos[lastIndex].index + 1, inputField.text.Length - characterInfos[lastIndex].index - 1);
                        break;
                    }
                }

                // When no word was found, or the word is just a line break, an empty "<>" is
                // inserted at the caret character instead, leaving the text on both sides whole.
                if (string.IsNullOrEmpty(markedString) || markedString == System.Environment.NewLine)
                {
                    markedString = "<>";
                    preMarkedString = inputField.text.Substring(0, characterInfo.index);
                    rightAfterMarkedString = inputField.text.Substring(characterInfo.index, inputField.text.Length - characterInfo.index);
                }
            }
            else
            {
                // With a selection the cut uses the range OnStringSelected stored, so the text
                // must not have changed since it was selected.
                preMarkedString = inputField.text.Substring(0, _markStartPosition);
                markedString = _selectedString;
                rightAfterMarkedString = inputField.text.Substring(_markStopPosition, inputField.text.Length - _markStopPosition);
            }

            // For id 4 around "Intro" this writes "<color=#FF0000><link=mrk Id=4>Intro</link
            // Id=4></color>"; the coroutine later finds the link tag and builds the caption
            // control.
            inputField.text = preMarkedString +
                              "<color=" + MarkColor + ">" +
                              GenerateMarkString(markId, markedString) +
                              "</color>" +
                              rightAfterMarkedString;

            _marks.Add(mark);
            AddToTableOfContentsWindow.GetComponentInChildren<InputField>().text = string.Empty;

            HideTocWindow();

            // The caret is restored only in the caret case; after a selection it stays wherever
            // setting the text leaves it.
            if (caretPosition.HasValue)
                inputField.caretPosition = caretPosition.Value;
            inputField.verticalScrollbar.value -= 0.3f;
            inputField.Select();
        }

        public void CancelAddingToTableOfContents()
        {
            HideTocWindow();
        }

        public void AcceptEditTableOfContents()
        {
            // Both lookups compare against the nullable id; with no edit open neither matches, so
            // nothing changes but the window still closes.
            var markData = _marks.FirstOrDefault(m => m.Id == _currentlyEditedMarkId);
            var controlData = TableOfContentsDisplayPanel.GetComponentsInChildren<ToCControlData>();
            var control = controlData.FirstOrDefault(d => d.Id == _currentlyEditedMarkId);

            if (markData != null && control != null)
            {
                // An edited caption loses '.' and ';' as an added one does, since the saved
                // "id;caption." is split on them.
                var newCaption = Regex.Replace(EditTableOfContentsWindow.GetComponentInChildren<InputField>().text, @"\t|\n|\r|\.|;", string.Empty);
                markData.Caption = newCaption;
                SetTocPrefabBackground(control.gameObject, markData);
            }

            HideAndClearEditWindow();
        }

        public void CancelEditingTableOfContents()
        {
            HideAndClearEditWindow();
        }

        /// <summary>
        /// Prefills the caption from the control's visible text; the window still opens when no
        /// control has that id, leaving the field as it was.
        /// </summary>
        public void ShowTableOfContentsEditWindow(int id)
        {
            _currentlyEditedMarkId = id;

            var control = TableOfContentsDisplayPanel.GetComponentsInChildren<ToCControlData>();
            var currentControl = control.FirstOrDefault(d => d.Id == _currentlyEditedMarkId);

            EditTableOfContentsWindow.SetActive(true);
            if (currentControl != null)
                EditTableOfContentsWindow.GetComponentInChildren<InputField>().text = currentControl.GetComponentInChildren<TextMeshProUGUI>().text;
        }

        public void RequestAddingToTableOfContents(bool quickAdd)
        {
            // With quickAdd false and no selection nothing opens.
            if (!string.IsNullOrEmpty(_selectedString) || quickAdd)
            {
                if (_marks.Count >= MaximumTocEntries)
                {
                    MaximumTocEntriesReachedWindow.SetActive(true);
                    return;
                }

                AddToTableOfContentsWindow.SetActive(true);

                // The caption is prefilled with at most the first 50 selected characters, or an
                // empty string for quick add without a selection.
                AddToTableOfContentsWindow.GetComponentInChildren<InputField>().text =
                    _selectedString.Substring(0, Mathf.Min(50, _selectedString.Length));
            }
        }

        /// <summary>
        /// Concatenates "id;caption." per mark, e.g. "0;Intro.3;Body."; no marks give an empty
        /// string.
        /// </summary>
        public string GenerateTocSaveData()
        {
            var tocData = string.Empty;
            foreach (var mark in _marks)
            {
                tocData += $"{mark.Id};{mark.Caption}.";
            }

            return tocData;
        }

        /// <summary>
        /// Reading stops at the first piece that is not exactly "id;caption": "0;Intro.3;Body."
        /// splits into "0;Intro", "3;Body" and a trailing empty piece, giving two marks. int.Parse
        /// throws on a non-numeric id.
        /// </summary>
        public void SetTocData(string tocData)
        {
            _marks = new List<TableOfContentMark>();
            var markData = tocData.Split('.');
            foreach (var data in markData)
            {
                var idAndCaption = data.Split(';');
                if (idAndCaption.Length != 2) break;
                _marks.Add(new TableOfContentMark(int.Parse(idAndCaption[0]), idAndCaption[1]));
            }
        }

        /// <summary>
        /// Rewrites old-style mark tags into link tags, and only when marks are loaded and the old
        /// prefix occurs.
        /// </summary>
        public string UpgradeMarks(string text)
        {
            if (_marks.Any() && text.Contains("<mark=#FF000033"))
            {
                // Only the prefix is swapped, so whatever followed it in the old tag stays as the
                // rest of the new opening tag; a space is added before the colour tag.
                text = text.Replace("<mark=#FF000033", " <color=" + MarkColor + "><link=mrk");

                // Closing tags are rewritten only for ids in _marks; others stay as they were.
                foreach (var mark in _marks)
                {
                    text = text.Replace("</mark Id=" + mark.Id + ">",
                        GenerateEndOfMarkString(mark.Id) + "</color>");
                }
            }

            return text;
        }

        /// <summary>
        /// Destroys the controls under the panel's first child, where CreateNewTocContentPrefab
        /// puts them, then empties the list. Unity's Destroy defers removal to the end of the
        /// frame, so the children being looped over stay in place during the loop.
        /// </summary>
        public void ClearTableOfContents()
        {
            var displayPanelChild = TableOfContentsDisplayPanel.transform.GetChild(0);
            foreach (Transform transform in displayPanelChild)
                Destroy(transform.gameObject);

            _marks.Clear();
        }

        /// <summary>
        /// An id missing from _marks gives null, which Remove leaves unmatched; tags with that id
        /// are still searched for and removed from the text.
        /// </summary>
        public void DeleteMark(int id)
        {
            var inputField = MainInputField;

            var currentMark = _marks.FirstOrDefault(m => m.Id == id);
            _marks.Remove(currentMark);

            // Each match is parsed in the current text; the loop stops at the first tag with this
            // id, since the replaces remove every copy of it.
            var matches = Regex.Matches(inputField.text, "<link=mrk");
            for (int i = 0; i < matches.Count; i++)
            {
                var toCSearchData = GetIndexesOfRegexMark(matches[i], inputField);
                if (toCSearchData == null)
                {
                    continue;
                }

                if (int.TryParse(toCSearchData.Id, out int resultId))
                {
                    if (resultId == id)
                    {
                        // Replace removes every copy of the opening tag text, with the colour tag
                        // that AcceptAddToTableOfContents put around it. Because the id is part of
                        // the tag, other marks are left alone. The closing tag is removed in a
                        // separate step, and the marked text itself stays.
                        var startOfMark = inputField.text.Substring(toCSearchData.StartIndex, toCSearchData.EndIndex - toCSearchData.StartIndex + 1);
                        inputField.text = inputField.text.Replace("<color=" + MarkColor + ">" + startOfMark, string.Empty).Replace(startOfMark, string.Empty);
                        inputField.text = inputField.text.Replace(GenerateEndOfMarkString(id) + "</color>", string.Empty).Replace(GenerateEndOfMarkString(id), string.Empty);
                        break;
                    }
                }
            }

        }

        /// <summary>
        /// Produces one "caption;offset" line per mark found, in text order. The offset is the
        /// first character's top minus the mark's y, floored: with a base of 10 and y of -115.6 it
        /// is floor(125.6) = 125.
        /// </summary>
        public string GenerateTocFile(TMP_InputField inputField, int pageHeight)
        {
            var textInfo = inputField.textComponent.textInfo;
            var baseHeight = textInfo.characterInfo[0].topLeft.y;
            var matches = Regex.Matches(inputField.text, "<link=mrk");
            var result = string.Empty;

            for (int i = 0; i < matches.Count; i++)
            {
                var toCSearchData = GetIndexesOfRegexMark(matches[i], inputField);
                if (toCSearchData == null)
                {
                    continue;
                }

                if (int.TryParse(toCSearchData.Id, out int resultId))
                {
                    // EndIndex + 1 is the raw-text position right after the opening tag, the first
                    // marked character.
                    var position = TmpCharacterDataExtracter.GetCharacterDisplayPositionWithPage(toCSearchData.EndIndex + 1, inputField.textComponent.textInfo.characterInfo, pageHeight);
                    var mark = _marks.FirstOrDefault(m => m.Id == resultId);
                    // Tags whose id has no mark, or whose character has no position, are left out.
                    if (position != null && mark != null)
                        result += $"{mark.Caption};{Mathf.FloorToInt(baseHeight - position.Value.y)}{System.Environment.NewLine}";
                }
            }

            return result;
        }

        /// <summary>
        /// Strips opening and closing link tags but keeps the colour tags and the marked text.
        /// Opening tags are all collected before any removal, since each removal shifts the indexes
        /// the matches hold.
        /// </summary>
        public string RemoveTocMarksFromText(string text)
        {
            var matches = Regex.Matches(text, "<link=mrk");
            var toRemoveStrings = new List<string>();
            var toRemoveData = new List<ToCSearchData>();
            for (int i = 0; i < matches.Count; i++)
            {
                var toCSearchData = GetIndexesOfRegexMark(matches[i], text);
                if (toCSearchData == null)
                {
                    continue;
                }

                toRemoveStrings.Add(text.Substring(toCSearchData.StartIndex, toCSearchData.EndIndex - toCSearchData.StartIndex + 1));
                toRemoveData.Add(toCSearchData);
            }

            foreach (var removeString in toRemoveStrings)
            {
                text = text.Replace(removeString, string.Empty);
            }

            // Closing tags are built from the parsed id, so an opening tag whose id is not numeric
            // leaves its closing tag in place.
            foreach (var toCSearchData in toRemoveData)
            {
                if (int.TryParse(toCSearchData.Id, out int resultId))
                {
                    var endMark = GenerateEndOfMarkString(resultId);
                    text = text.Replace(endMark, string.Empty);
                }
            }

            return text;
        }

        private ToCSearchData GetIndexesOfRegexMark(Match regexMatch, TMP_InputField inputField)
        {
            return GetIndexesOfRegexMark(regexMatch, inputField.text);
        }

        /// <summary>
        /// Reads the tag starting at a match: for "&lt;link=mrk Id=12&gt;" at index 10, endIndex is
        /// 25, the inner text is "link=mrk Id=12" and the id is "12". The id stays a string;
        /// callers parse it.
        /// </summary>
        private ToCSearchData GetIndexesOfRegexMark(Match regexMatch, string inputText)
        {
            int startIndex = regexMatch.Index;
            int endIndex = inputText.IndexOf(">", startIndex, System.StringComparison.Ordinal);
            if (endIndex == -1)
            {
                return null;
            }

            if (startIndex == endIndex)
            {
                return null;
            }

            string substring = inputText.Substring(startIndex + 1, endIndex - startIndex - 1);
            // A '<' before the first '>' means another tag begins before this one closes, so the
            // match is dropped.
            if (substring.Contains("<"))
            {
                return null;
            }

            var baseIdIndex = substring.IndexOf("Id=", System.StringComparison.Ordinal);
            if (baseIdIndex == -1)
            {
                return null;
            }

            // Everything after "Id=" up to '>' is taken, so any extra text there makes the later
            // int parse fail.
            var idWithTags = substring.Substring(baseIdIndex + 3, substring.Length - baseIdIndex - 3);
            return new ToCSearchData(startIndex, endIndex, idWithTags);
        }

        /// <summary>
        /// Both hide methods empty the caption field so the next open starts blank.
        /// </summary>
        private void HideTocWindow()
        {
            AddToTableOfContentsWindow.GetComponentInChildren<InputField>().text = string.Empty;
            AddToTableOfContentsWindow.SetActive(false);
        }

        /// <summary>
        /// Clearing the id makes a later AcceptEditTableOfContents without
        /// ShowTableOfContentsEditWindow change nothing.
        /// </summary>
        private void HideAndClearEditWindow()
        {
            EditTableOfContentsWindow.GetComponentInChildren<InputField>().text = string.Empty;
            EditTableOfContentsWindow.SetActive(false);
            _currentlyEditedMarkId = null;
        }

        /// <summary>
        /// The selection can arrive in either direction; the range is ordered so start &lt;= stop.
        /// Dragging from 12 back to 5 gives 7 characters from 5, start 5, stop 12. Equal ends mean
        /// no selection.
        /// </summary>
        private void OnStringSelected(string value, int startIndex, int stopIndex)
        {
            if (startIndex > stopIndex)
            {
                _selectedString = value.Substring(stopIndex, startIndex - stopIndex);
                _markStartPosition = stopIndex;
                _markStopPosition = startIndex;
            }
            else if (startIndex < stopIndex)
            {
                _selectedString = value.Substring(startIndex, stopIndex - startIndex);
                _markStartPosition = startIndex;
                _markStopPosition = stopIndex;
            }
            else
            {
                _selectedString = string.Empty;
                _markStartPosition = _markStopPosition = 0;
            }

            Debug.Log("Selection:" + _selectedString);
        }

        /// <summary>
        /// Only the string is cleared; the positions stay, but AcceptAddToTableOfContents reads
        /// them only when the string is non-empty.
        /// </summary>
        private void OnTextDeselected(string value, int startIndex, int stopIndex)
        {
            _selectedString = string.Empty;
        }

        private string GenerateMarkString(int tocId, string middleString)
        {
            return GenerateStartOfMarkString(tocId) + middleString + GenerateEndOfMarkString(tocId);
        }

        private string GenerateStartOfMarkString(int tocId)
        {
            return $"<link=mrk Id={tocId}>";
        }

        private string GenerateEndOfMarkString(int tocId)
        {
            return $"</link Id={tocId}>";
        }

        /// <summary>
        /// Runs for the component's lifetime. The wait comes before each mark, so with N marks a
        /// full pass takes N + 1 frames. Matches are taken at the start of a pass and used until it
        /// ends.
        /// </summary>
        private IEnumerator TableOfContentsBoxGenerator()
        {
            while (true)
            {
                if (MainInputField.gameObject.activeInHierarchy)
                {
                    var inputField = MainInputField;
                    var matches = Regex.Matches(MainInputField.text, "<link=mrk");
                    for (int i = 0; i < matches.Count; i++)
                    {
                        yield return new WaitForEndOfFrame();
                        try
                        {
                            // The coroutine resumes a frame later, so it checks again that the
                            // field is still active before using layout data.
                            // A text changed since the matches were taken can leave their indexes
                            // past its end; such a match drops the pass.
                            if (!MainInputField.gameObject.activeInHierarchy || matches[i].Index >= MainInputField.text.Length)
                            {
                                break;
                            }
                            var toCSearchData = GetIndexesOfRegexMark(matches[i], inputField);
                            if (toCSearchData == null)
                            {
                                continue;
                            }

                            // If the character after the opening tag has no layout entry, the pass
                            // is cut short and the remaining marks wait for the next pass.
                            var characterDisplayPosition = GetCharacterDisplayPosition(toCSearchData.EndIndex + 1, inputField.textComponent.textInfo.characterInfo);
                            if (!characterDisplayPosition.HasValue)
                            {
                                break;
                            }

                            var position = characterDisplayPosition.Value;
                            if (int.TryParse(toCSearchData.Id, out int resultId))
                            {
                                // An existing control for the id is moved, otherwise one is
                                // created; ids with no mark create nothing.
                                ToCControlData[] allCurrentToC = TableOfContentsDisplayPanel.GetComponentsInChildren<ToCControlData>();
                                if (allCurrentToC.Any(toc => toc.Id == resultId))
                                {
                                    ToCControlData currentToc = allCurrentToC.First(toc => toc.Id == resultId);
                                    UpdatePositionOfCurrentPrefab(currentToc.gameObject, position);
                                }
                                else
                                {
                                    CreateNewTocContentPrefab(resultId, position);
                                }
                            }
                        }
                        catch (System.InvalidOperationException ioexception)
                        {
                            Debug.LogError("Error!!" + ioexception.Message);
                            Debug.LogException(ioexception);
                        }
                    }

                    // After each pass, closing tags of removed marks are cleaned up, at most one
                    // id per pass.
                    ClearDeadMarks(MainInputField);
                }

                yield return new WaitForEndOfFrame();
            }
        }

        private void ClearDeadMarks(TMP_InputField inputField)
        {
            // Closing tags are split on '=', so the id that GenerateEndOfMarkString writes after
            // "Id=" is the second part.
            var matches = Regex.Matches(inputField.text, "</link Id=");

            foreach (Match match in matches)
            {
                int startIndex = match.Index;
                int endIndex = inputField.text.IndexOf(">", startIndex, System.StringComparison.Ordinal);
                string substring = inputField.text.Substring(startIndex, endIndex - startIndex);
                var splicedString = substring.Split('=');

                // For "</link Id=4" the parts are "</link Id" and "4".
                if (splicedString.Length == 2)
                {
                    if (int.TryParse(splicedString[1], out int resultId))
                    {
                        if (_marks.All(m => m.Id != resultId))
                        {
                            inputField.text = inputField.text.Replace(GenerateEndOfMarkString(resultId), string.Empty);
                            // The other matches' indexes are stale now; the next pass takes them.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The y is set in anchored space from the character's top minus the placeholder-to-content
        /// offset; the x is then set in world space from the quick-add button, keeping that y.
        /// </summary>
        private void CreateNewTocContentPrefab(int id, Vector3 position)
        {
            var markData = _marks.FirstOrDefault(m => m.Id == id);
            if (markData != null)
            {
                Debug.Log("Creating");

                var toc = Instantiate(TocControlPrefab, TableOfContentsDisplayPanel.transform.GetChild(0));
                var tocPopUpButtonOldPosition = toc.GetComponent<RectTransform>().anchoredPosition3D;
                // Example: placeholder y -10 and content y 40 give toCDelta -10 - 40 + 5 = -45, so
                // a character top at -100 puts the control at -55.
                var toCDelta = MainTextPlaceholder.anchoredPosition3D.y - MainTextConent.anchoredPosition3D.y + YPositionCorrection;
                toc.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(tocPopUpButtonOldPosition.x, position.y - toCDelta, tocPopUpButtonOldPosition.z);
                toc.transform.localScale = Vector3.one;
                var tocPopUpButtonTransform = toc.gameObject.transform.position;
                toc.gameObject.transform.position = new Vector3(_quickAddGameObject.transform.position.x + TocQuickAddDelta, tocPopUpButtonTransform.y, tocPopUpButtonTransform.z);
                toc.GetComponent<ToCControlData>().Id = id;
                SetTocPrefabBackground(toc, markData);
                toc.GetComponent<ToCControlData>().TableOfContentManager = gameObject;
            }
        }

        /// <summary>
        /// Background height follows the caption: preferredHeight 18 gives 23. The control needs a
        /// direct child named by TocControlBackgroundImageName.
        /// </summary>
        private static void SetTocPrefabBackground(GameObject tocControl, TableOfContentMark mark)
        {
            var childTextMesh = tocControl.GetComponentInChildren<TextMeshProUGUI>();
            childTextMesh.text = mark.Caption;
            var preferredHeight = childTextMesh.preferredHeight + TocBackgroundAdditionalHeight;

            var background = tocControl.transform.Find(TocControlBackgroundImageName).GetComponent<RectTransform>();
            background.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, preferredHeight);
        }

        /// <summary>
        /// Same positioning as CreateNewTocContentPrefab, run each pass so controls follow
        /// scrolling and edits.
        /// </summary>
        private void UpdatePositionOfCurrentPrefab(GameObject tocControl, Vector3 position)
        {
            var tocPopUpButtonOldPosition = tocControl.GetComponent<RectTransform>().anchoredPosition3D;
            var toCDelta = MainTextPlaceholder.anchoredPosition3D.y - MainTextConent.anchoredPosition3D.y + YPositionCorrection;
            tocControl.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(tocPopUpButtonOldPosition.x, position.y - toCDelta, tocPopUpButtonOldPosition.z);
            var tocPopUpButtonTransform = tocControl.transform.position;
            tocControl.transform.position = new Vector3(_quickAddGameObject.transform.position.x + TocQuickAddDelta, tocPopUpButtonTransform.y,
                tocPopUpButtonTransform.z);
        }

        /// <summary>
        /// Linear search matching a raw-text position to a laid-out character; returns null when no
        /// character maps to it.
        /// </summary>
        private Vector3? GetCharacterDisplayPosition(int index, TMP_CharacterInfo[] characterInfo)
        {
            for (var i = 0; i < characterInfo.Length; i++)
            {
                if (index == characterInfo[i].index)
                {
                    return characterInfo[i].topLeft;
                }
            }

            return null;
        }

        #region Unity Events

        /// <summary>
        /// Hooks the listeners and finds the quick-add button on the first frame the field is
        /// active. While the field's parent is inactive, any marks and controls are cleared and
        /// nothing else runs.
        /// </summary>
        private void Update()
        {
            var inputField = MainInputField;

            if (!_isHookUp && inputField.gameObject.activeInHierarchy)
            {
                inputField.onEndTextSelection.AddListener(OnTextDeselected);
                inputField.onTextSelection.AddListener(OnStringSelected);

                _quickAddGameObject = TableOfContentsDisplayPanel.transform.Find(TocQuickAddName).gameObject;
                _isHookUp = true;
            }

            if (!inputField.transform.parent.gameObject.activeInHierarchy)
            {
                if (_marks.Any())
                {
                    ClearTableOfContents();
                }

                return;
            }

            if (inputField.gameObject.activeInHierarchy)
            {
                RepositionQuickAdd();
            }
        }

        private void RepositionQuickAdd()
        {
            ShowTocQuickAdd();
        }

        /// <summary>
        /// Places the quick-add button on the caret line: y from the caret character's bottom minus
        /// the placeholder-to-content offset plus YPositionCorrection, x just right of the field's
        /// top-right world corner.
        /// </summary>
        private void ShowTocQuickAdd()
        {
            var mainInputfield = MainInputField;
            var caretPos = mainInputfield.caretPosition;

            var toCDelta = MainTextPlaceholder.anchoredPosition3D.y - MainTextConent.anchoredPosition3D.y;

            var characterInfo = mainInputfield.textComponent.textInfo.characterInfo[caretPos];

            var tocPopUpButtonOldPosition = _quickAddGameObject.GetComponent<RectTransform>().anchoredPosition3D;
            Vector3[] inputingFieldCorners = new Vector3[4];
            mainInputfield.GetComponent<RectTransform>().GetWorldCorners(inputingFieldCorners);
            // GetWorldCorners fills corners clockwise from bottom-left, so index 2 is the
            // top-right.
            var tocPopUpButtonX = inputingFieldCorners[2].x + QuickAddDeltaXCorrection;


            _quickAddGameObject.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(tocPopUpButtonOldPosition.x, characterInfo.bottomLeft.y - toCDelta + YPositionCorrection, tocPopUpButtonOldPosition.z);
            var tocPopUpButtonTransform = _quickAddGameObject.transform.position;
            _quickAddGameObject.transform.position = new Vector3(tocPopUpButtonX, tocPopUpButtonTransform.y, tocPopUpButtonTransform.z);

            // Shown only while its world y is below the field's top edge, so it hides once the
            // caret line scrolls above the field.
            _quickAddGameObject.SetActive(_quickAddGameObject.transform.position.y < inputingFieldCorners[2].y);
        }
        /// <summary>
        /// Started once; the coroutine checks the field's state itself on every frame.
        /// </summary>
        private void Start()
        {
            StartCoroutine(TableOfContentsBoxGenerator());
        }

        private void Awake()
        {
            // Awake runs before Start and Update, so the list exists before the coroutine or any
            // callback reads it.
            _marks = new List<TableOfContentMark>();
        }
        #endregion
    }
}
