// Stands in for TextMesh Pro's TMP_InputField: text (pushed to textComponent), caret and selection positions in
// characters (entries of textComponent.textInfo.characterInfo) and in the raw string (tags included), focus and
// the events. Nothing is typed or drawn; the host selects through SelectRaw.
//
// Positions: the raw positions (anchor, focus) are kept; setting a character position c sets the raw one to
// characterInfo[c].index (c clamped to 0..characterCount; the caret entry after the last character gives
// text.Length). A character position reads as the first character whose index is >= the raw position, else
// characterCount, in the current layout, so a character position set reads back unchanged and a raw position
// set is kept exactly. Setting text clamps the raw positions to the new text.
// pointSize and richText are passed on to textComponent (pointSize also to a TMP placeholder); lineType and
// readOnly are only kept.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }
        [Serializable] public class TextSelectionEvent : UnityEvent<string, int, int> { }

        [SerializeField] protected TMP_Text m_TextComponent;
        [SerializeField] protected Scrollbar m_VerticalScrollbar;
        [SerializeField] protected RectTransform m_TextViewport;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] protected float m_GlobalPointSize = 14f;
        [SerializeField] protected LineType m_LineType = LineType.SingleLine;
        [SerializeField] protected bool m_RichText = true;
        [SerializeField] protected bool m_ReadOnly;
        [SerializeField] protected string m_Text = "";
        [SerializeField] protected Color m_CaretColor = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1f);
        [SerializeField] protected bool m_CustomCaretColor;
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] SelectionEvent m_OnSelect = new SelectionEvent();
        [SerializeField] SelectionEvent m_OnDeselect = new SelectionEvent();
        [SerializeField] TextSelectionEvent m_OnTextSelection = new TextSelectionEvent();
        [SerializeField] TextSelectionEvent m_OnEndTextSelection = new TextSelectionEvent();

        // Anchor and focus in the raw string.
        protected int m_StringPosition;
        protected int m_StringSelectPosition;

        [NonSerialized] bool m_AllowInput;
        [NonSerialized] bool m_bSelected;
        [NonSerialized] bool m_isTextSelected;

        public TMP_Text textComponent
        {
            get => m_TextComponent;
            set
            {
                m_TextComponent = value;
                if (m_TextComponent != null)
                {
                    m_TextComponent.text = m_Text;
                }
            }
        }

        public Scrollbar verticalScrollbar { get => m_VerticalScrollbar; set => m_VerticalScrollbar = value; }
        public RectTransform textViewport { get => m_TextViewport; set => m_TextViewport = value; }
        public Graphic placeholder { get => m_Placeholder; set => m_Placeholder = value; }
        public LineType lineType { get => m_LineType; set => m_LineType = value; }
        public bool readOnly { get => m_ReadOnly; set => m_ReadOnly = value; }

        public float pointSize
        {
            get => m_GlobalPointSize;
            set
            {
                m_GlobalPointSize = value;
                if (m_TextComponent != null)
                {
                    m_TextComponent.fontSize = value;
                }
                var placeholderText = m_Placeholder as TMP_Text;
                if (placeholderText != null)
                {
                    placeholderText.fontSize = value;
                }
            }
        }

        public bool richText
        {
            get => m_RichText;
            set
            {
                m_RichText = value;
                if (m_TextComponent != null)
                {
                    m_TextComponent.richText = value;
                }
            }
        }
        public Color caretColor { get => m_CaretColor; set => m_CaretColor = value; }
        public bool customCaretColor { get => m_CustomCaretColor; set => m_CustomCaretColor = value; }
        public bool isFocused => m_AllowInput;

        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public SelectionEvent onSelect { get => m_OnSelect; set => m_OnSelect = value; }
        public SelectionEvent onDeselect { get => m_OnDeselect; set => m_OnDeselect = value; }
        public TextSelectionEvent onTextSelection { get => m_OnTextSelection; set => m_OnTextSelection = value; }
        public TextSelectionEvent onEndTextSelection { get => m_OnEndTextSelection; set => m_OnEndTextSelection = value; }

        /// <summary>
        /// Setting a different text pushes it to textComponent and raises onValueChanged.
        /// </summary>
        public string text
        {
            get => m_Text;
            set => SetText(value, true);
        }

        public void SetTextWithoutNotify(string input)
        {
            SetText(input, false);
        }

        private void SetText(string value, bool bSendCallback)
        {
            value = value ?? "";
            if (m_Text == value)
            {
                return;
            }
            m_Text = value;
            if (m_TextComponent != null)
            {
                m_TextComponent.text = m_Text;
            }
            selectionStringAnchorPosition = m_StringPosition;
            selectionStringFocusPosition = m_StringSelectPosition;
            if (bSendCallback)
            {
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        public int caretPosition
        {
            get => selectionFocusPosition;
            set
            {
                selectionAnchorPosition = value;
                selectionFocusPosition = value;
            }
        }

        public int selectionAnchorPosition
        {
            get => CaretFromStringIndex(m_StringPosition);
            set => m_StringPosition = StringIndexFromCaret(value);
        }

        public int selectionFocusPosition
        {
            get => CaretFromStringIndex(m_StringSelectPosition);
            set => m_StringSelectPosition = StringIndexFromCaret(value);
        }

        public int stringPosition
        {
            get => m_StringSelectPosition;
            set
            {
                selectionStringAnchorPosition = value;
                selectionStringFocusPosition = value;
            }
        }

        public int selectionStringAnchorPosition
        {
            get => m_StringPosition;
            set => m_StringPosition = Mathf.Clamp(value, 0, m_Text.Length);
        }

        public int selectionStringFocusPosition
        {
            get => m_StringSelectPosition;
            set => m_StringSelectPosition = Mathf.Clamp(value, 0, m_Text.Length);
        }

        /// <summary>
        /// Selects the field (onSelect when it was not the selected object) and activates it.
        /// </summary>
        public override void Select()
        {
            bool bWasSelected = m_bSelected && (EventSystem.current == null || EventSystem.current.currentSelectedGameObject == gameObject);
            base.Select();
            m_bSelected = true;
            ActivateInputField();
            if (!bWasSelected)
            {
                m_OnSelect.Invoke(m_Text);
            }
        }

        public void ActivateInputField()
        {
            m_AllowInput = true;
        }

        /// <summary>
        /// Ends editing when the field was active: onEndEdit, then onEndTextSelection when a selection was announced.
        /// The selection stays unless clearSelection.
        /// </summary>
        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!m_AllowInput)
            {
                return;
            }
            m_AllowInput = false;
            if (clearSelection)
            {
                stringPosition = m_StringSelectPosition;
            }
            m_OnEndEdit.Invoke(m_Text);
            SendOnEndTextSelection();
        }

        /// <summary>
        /// Host only (not TextMesh Pro's): what a user's drag over the raw text from start to end does. Selects and
        /// activates the field, sets the raw anchor to start and the raw focus to end (clamped; the character
        /// positions follow), then raises onTextSelection(text, anchor, focus), or, when start == end,
        /// onEndTextSelection (only if a selection was announced before).
        /// </summary>
        public void SelectRaw(int start, int end)
        {
            Select();
            selectionStringAnchorPosition = start;
            selectionStringFocusPosition = end;
            if (m_StringPosition != m_StringSelectPosition)
            {
                m_isTextSelected = true;
                m_OnTextSelection.Invoke(m_Text, m_StringPosition, m_StringSelectPosition);
            }
            else
            {
                SendOnEndTextSelection();
            }
        }

        private void SendOnEndTextSelection()
        {
            if (!m_isTextSelected)
            {
                return;
            }
            m_isTextSelected = false;
            m_OnEndTextSelection.Invoke(m_Text, m_StringPosition, m_StringSelectPosition);
        }

        private int StringIndexFromCaret(int iCaret)
        {
            if (m_TextComponent == null)
            {
                return Mathf.Clamp(iCaret, 0, m_Text.Length);
            }
            TMP_TextInfo info = m_TextComponent.textInfo;
            return info.characterInfo[Mathf.Clamp(iCaret, 0, info.characterCount)].index;
        }

        private int CaretFromStringIndex(int iString)
        {
            if (m_TextComponent == null)
            {
                return iString;
            }
            TMP_TextInfo info = m_TextComponent.textInfo;
            for (int i = 0; i < info.characterCount; i++)
            {
                if (info.characterInfo[i].index >= iString)
                {
                    return i;
                }
            }
            return info.characterCount;
        }
    }
}
