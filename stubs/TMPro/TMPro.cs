// Stand-in for TextMesh Pro (stubs/TMPro): UI text and the input field.
//
// Host-facing: TMP_InputField.Type(typed) plays a user editing the field: the field's text is
// selected and replaced keystroke by keystroke (onValueChanged after each), then the edit ends
// (onEndEdit).
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public partial class TextMeshProUGUI : Graphic
    {
        public string text { get; set; } = "";
    }

    public partial class TMP_InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = "";

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        /// <summary>The setter raises onValueChanged when the text changes.</summary>
        public string text
        {
            get => m_Text;
            set
            {
                value = value ?? "";
                if (value == m_Text) return;
                m_Text = value;
                onValueChanged.Invoke(m_Text);
            }
        }

        public void SetTextWithoutNotify(string input) => m_Text = input ?? "";

        /// <summary>
        /// Types typed over the whole text, one keystroke at a time, raising onValueChanged per
        /// keystroke (an empty string deletes the text), then ends the edit with onEndEdit. Does
        /// nothing while the field is inactive or not interactable.
        /// </summary>
        public void Type(string typed)
        {
            if (!IsActive() || !IsInteractable()) return;
            typed = typed ?? "";
            if (typed.Length == 0)
            {
                m_Text = "";
                onValueChanged.Invoke(m_Text);
            }
            for (int i = 1; i <= typed.Length; i++)
            {
                m_Text = typed.Substring(0, i);
                onValueChanged.Invoke(m_Text);
            }
            onEndEdit.Invoke(m_Text);
        }
    }
}
