// Stand-in for TextMesh Pro (Unity can't be had here): text components keep their text; the dropdown
// and input field keep their values and raise their events as TMP does.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] private string _text = "";

        public virtual string text { get => _text; set => _text = value; }

        public void SetText(string sourceText, bool syncTextInputBox = true) => text = sourceText;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string _text;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                _text = text;
            }

            public string text { get => _text; set => _text = value; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField] private List<OptionData> _options = new List<OptionData>();
        [SerializeField] private int _value;
        [SerializeField] private DropdownEvent _onValueChanged = new DropdownEvent();

        public List<OptionData> options { get => _options; set => _options = value; }
        public DropdownEvent onValueChanged { get => _onValueChanged; set => _onValueChanged = value; }
        public int value { get => _value; set => SetValue(value, true); }

        public void SetValueWithoutNotify(int input) => SetValue(input, false);

        // As TMP: no change when the value is the same or there are no options; else clamped to the options.
        private void SetValue(int input, bool sendCallback)
        {
            if (input == _value || _options.Count == 0)
            {
                return;
            }
            _value = Mathf.Clamp(input, 0, _options.Count - 1);
            if (sendCallback)
            {
                _onValueChanged.Invoke(_value);
            }
        }
    }

    public class TMP_InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [SerializeField] private string _text = "";
        [SerializeField] private SubmitEvent _onSubmit = new SubmitEvent();

        public string text { get => _text; set => _text = value ?? ""; }
        public SubmitEvent onSubmit { get => _onSubmit; set => _onSubmit = value; }
    }
}
