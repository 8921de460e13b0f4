// Small working replacement of TextMeshPro: text components that keep their text, colour and size, and an input field.
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro {
    public abstract class TMP_Text : MaskableGraphic {
        static readonly Regex tags = new Regex("<[^<>]*>");
        string textValue = "";

        public virtual string text { get => textValue; set => textValue = value; }

        public void SetText(string sourceText) => text = sourceText;

        public float fontSize { get; set; } = 36f;

        public bool richText { get; set; } = true;

        public float alpha {
            get => color.a;
            set { var c = color; c.a = value; color = c; }
        }

        /// <summary>Nothing is meshed here; textBounds is always current.</summary>
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) { }

        /// <summary>
        /// A plain estimate of the laid-out text: each character half the font size wide, each line 1.2 font
        /// sizes high, centred on the pivot; rich-text tags take no room.
        /// </summary>
        public Bounds textBounds {
            get {
                var shown = textValue ?? "";
                if (richText) shown = tags.Replace(shown, "");
                if (shown.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
                var lines = shown.Split('\n');
                int longest = 0;
                foreach (var line in lines) longest = Math.Max(longest, line.Length);
                return new Bounds(Vector3.zero, new Vector3(longest * fontSize * 0.5f, lines.Length * fontSize * 1.2f, 0f));
            }
        }
    }

    /// <summary>Text on a UI canvas.</summary>
    public class TextMeshProUGUI : TMP_Text { }

    /// <summary>Text in the 3D world.</summary>
    public class TextMeshPro : TMP_Text { }

    public class TMP_InputField : Selectable {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        string textValue = "";
        OnChangeEvent onValueChangedEvent = new OnChangeEvent();
        SubmitEvent onEndEditEvent = new SubmitEvent();

        /// <summary>A change of text invokes onValueChanged, as typing does.</summary>
        public string text {
            get => textValue;
            set {
                var v = value ?? "";
                if (v == textValue) return;
                textValue = v;
                onValueChangedEvent.Invoke(v);
            }
        }

        public OnChangeEvent onValueChanged { get => onValueChangedEvent; set => onValueChangedEvent = value; }

        public SubmitEvent onEndEdit { get => onEndEditEvent; set => onEndEditEvent = value; }
    }
}
