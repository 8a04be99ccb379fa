// Stand-in for the Unity engine: InputField, an editable line of text.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>An editable text: setting a new text calls onValueChanged; ending the edit calls onEndEdit.</summary>
    public class InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        /// <summary>Checks a typed character: returns the character to add, or '\0' to drop it.</summary>
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [SerializeField]
        private string _text = "";

        [SerializeField]
        private Text _textComponent;

        [SerializeField]
        private SubmitEvent _onEndEdit = new SubmitEvent();

        [SerializeField]
        private OnChangeEvent _onValueChanged = new OnChangeEvent();

        [NonSerialized]
        private OnValidateInput _onValidateInput;

        [NonSerialized]
        private bool _focused;

        /// <summary>The whole text is selected, as when the field takes the focus: the next typed character replaces it.</summary>
        [NonSerialized]
        private bool _allSelected;

        public string text
        {
            get { return _text; }
            set
            {
                string newText = value ?? "";
                if (newText == _text)
                    return;
                _text = newText;
                if (_textComponent != null)
                    _textComponent.text = _text;
                _onValueChanged.Invoke(_text);
            }
        }

        /// <summary>The label that shows the text. An editor-made field always has one: when none was set, the first Text
        /// below the field is taken, else a child "Text" is made.</summary>
        public Text textComponent
        {
            get
            {
                if (_textComponent == null && gameObject != null)
                {
                    _textComponent = GetComponentInChildren<Text>(true);
                    if (_textComponent == null)
                    {
                        GameObject child = new GameObject("Text");
                        child.transform.SetParent(transform, false);
                        _textComponent = child.AddComponent<Text>();
                        _textComponent.text = _text;
                    }
                }
                return _textComponent;
            }
            set { _textComponent = value; }
        }

        public SubmitEvent onEndEdit
        {
            get { return _onEndEdit; }
            set { _onEndEdit = value; }
        }

        public OnChangeEvent onValueChanged
        {
            get { return _onValueChanged; }
            set { _onValueChanged = value; }
        }

        /// <summary>Called for each character the user types (TypeChar).</summary>
        public OnValidateInput onValidateInput
        {
            get { return _onValidateInput; }
            set { _onValidateInput = value; }
        }

        /// <summary>A character typed while the field has the focus: onValidateInput may change it or drop it ('\0'); the
        /// first one after the focus replaces the selected text.</summary>
        public void TypeChar(char c)
        {
            if (!_focused)
                return;
            string before = _allSelected ? "" : _text;
            if (_onValidateInput != null)
                c = _onValidateInput(before, before.Length, c);
            if (c != '\0')
            {
                _allSelected = false;
                text = before + c;
            }
        }

        /// <summary>Starts editing (gives the field the keyboard focus); the whole text is selected, as Unity's field does
        /// on focus (onFocusSelectAll).</summary>
        public void ActivateInputField()
        {
            if (IsActive() && IsInteractable())
                _focused = _allSelected = true;
        }

        /// <summary>Ends editing: the listeners of onEndEdit get the text.</summary>
        public void DeactivateInputField()
        {
            if (!_focused)
                return;
            _focused = false;
            _onEndEdit.Invoke(_text);
        }

        protected override void OnDisable()
        {
            _focused = false;
            base.OnDisable();
        }
    }
}
