using UnityEngine;

namespace ZENLANIX.UI
{
    // A text field on a node: shows value (or defaultText when empty) in the node's label.
    public class UIInput : MonoBehaviour
    {
        public delegate char Validator(string text, int charIndex, char addedChar);

        [SerializeField, HideInInspector]
        protected string value_ = string.Empty;

        [SerializeField, HideInInspector]
        protected string defaultText_ = string.Empty;

        [SerializeField, HideInInspector]
        protected int characterLimit_ = 0;

        public Validator onValidate;

        public string value
        {
            get { return value_; }
            set { value_ = value == null ? string.Empty : value; UpdateLabel(); }
        }

        public string defaultText
        {
            get { return defaultText_; }
            set { defaultText_ = value == null ? string.Empty : value; UpdateLabel(); }
        }

        public UILabel label
        {
            get { return GetComponentInChildren<UILabel>(); }
        }

        // as NGUI: the label's text at start is the default text shown while the value is empty
        void Start()
        {
            UILabel l = label;
            if (defaultText_.Length == 0 && l != null && l.text != null) defaultText_ = l.text;
            UpdateLabel();
        }

        void UpdateLabel()
        {
            UILabel l = label;
            if (l != null) l.text = string.IsNullOrEmpty(value_) ? defaultText_ : value_;
        }

        // The keyboard's part (the player's `type`): replaces the text char by char through onValidate, then submits.
        public void Submit(string text)
        {
            if (!enabled) return;
            string s = string.Empty;
            foreach (char c in text)
            {
                if (characterLimit_ > 0 && s.Length >= characterLimit_) break;
                char ch = onValidate != null ? onValidate(s, s.Length, c) : c;
                if (ch != 0) s += ch;
            }
            value = s;
            gameObject.SendMessage("OnSubmit", null, SendMessageOptions.DontRequireReceiver);
        }
    }
}
