// Plain stand-in of the Unity engine API for running these scripts without Unity (it renders nothing).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Text : Graphic
    {
        public virtual string text { get; set; } = "";
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    /// <summary>A program clicks it with onClick.Invoke().</summary>
    public class Button : Selectable
    {
        public UnityEvent onClick { get; set; } = new UnityEvent();
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData(string text) { this.text = text; }
            public string text { get; set; }
        }

        int current;
        public List<OptionData> options { get; set; } = new List<OptionData>();
        public UnityEvent<int> onValueChanged { get; set; } = new UnityEvent<int>();

        /// <summary>Ignored while there are no options; clamped to them; a change invokes onValueChanged.</summary>
        public int value
        {
            get => current;
            set
            {
                if (value == current || options.Count == 0) return;
                current = Math.Clamp(value, 0, options.Count - 1);
                // Unlike Unity's Dropdown, no caption text is refreshed on a change, since this
                // stub holds none.
                onValueChanged.Invoke(current);
            }
        }
    }

    public class InputField : Selectable
    {
        public enum ContentType { Standard, IntegerNumber, DecimalNumber }

        internal static InputField focused;
        string current = "";
        public ContentType contentType { get; set; }
        public UnityEvent<string> onValueChanged { get; set; } = new UnityEvent<string>();

        /// <summary>A different text invokes onValueChanged. Characters are not filtered by contentType.</summary>
        public string text
        {
            get => current;
            set
            {
                value = value ?? "";
                if (value == current) return;
                current = value;
                onValueChanged.Invoke(current);
            }
        }

        /// <summary>One field at a time has the focus.</summary>
        public bool isFocused => focused == this;
        public void ActivateInputField() => focused = this;
    }

    public class Toggle : Selectable
    {
        bool current;
        public UnityEvent<bool> onValueChanged { get; set; } = new UnityEvent<bool>();
        public bool isOn
        {
            get => current;
            set { if (value == current) return; current = value; onValueChanged.Invoke(current); }
        }
    }

    public class Slider : Selectable
    {
        float current, min, max = 1f;
        bool whole;
        public UnityEvent<float> onValueChanged { get; set; } = new UnityEvent<float>();
        public float minValue { get => min; set { min = value; this.value = current; } }
        public float maxValue { get => max; set { max = value; this.value = current; } }
        public bool wholeNumbers { get => whole; set { whole = value; this.value = current; } }

        /// <summary>Clamped to [minValue, maxValue], rounded when wholeNumbers; a change invokes onValueChanged.</summary>
        public float value
        {
            get => current;
            set
            {
                float v = Math.Max(min, Math.Min(max, value));
                if (whole) v = (float)Math.Round(v);
                if (v == current) return;
                current = v;
                onValueChanged.Invoke(current);
            }
        }
    }

    /// <summary>
    /// Has no members here, unlike Unity's ScrollRect, which holds content, viewport and scroll
    /// position and moves its content.
    /// </summary>
    public class ScrollRect : UIBehaviour { }
}
