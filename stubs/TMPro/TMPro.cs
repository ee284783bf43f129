// Stand-in for TextMeshPro (text, input field, dropdown); the renderer prints each change of a text, written for this project's scripts.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    [System.Flags]
    public enum FontStyles { Bold = 1, UpperCase = 16 }

    // A prefab's texts are not drawn, so only texts of objects in scenes print.
    public class TMP_Text : Graphic
    {
        private string _text = "";
        public FontStyles fontStyle;

        public string text
        {
            get => _text;
            set
            {
                if (_text == value) return;
                _text = value;
                if (!gameObject.IsAsset) EngineHost.Print("[text] " + name + ": " + value);
            }
        }

        public float alpha
        {
            get => color.a;
            set => color.a = value;
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        private string _text = "";
        public int characterLimit;
        public UnityEvent<string> onValueChanged = new UnityEvent<string>();

        public string text
        {
            get => _text;
            set
            {
                value ??= "";
                if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
                if (_text == value) return;
                _text = value;
                onValueChanged.Invoke(value);
            }
        }

        public bool isFocused => ReferenceEquals(PointerHost.Focused, this) && isActiveAndEnabled;
    }

    public class TMP_Dropdown : Selectable
    {
        [System.Serializable]
        public class OptionData
        {
            public string text;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }
        }

        private int _value;
        public List<OptionData> options = new List<OptionData>();
        public UnityEvent<int> onValueChanged = new UnityEvent<int>();

        // As in the engine, the value stays within the options (a dropdown without options keeps 0).
        public int value
        {
            get => _value;
            set
            {
                if (options.Count == 0) return;
                value = Mathf.Clamp(value, 0, options.Count - 1);
                if (_value == value) return;
                _value = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}
