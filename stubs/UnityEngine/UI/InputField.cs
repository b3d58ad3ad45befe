// Stand-in for UnityEngine.UI.InputField: a text entry that shows its text in its Text, the placeholder while empty.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] Text m_TextComponent;
        [SerializeField] Graphic m_Placeholder;
        [SerializeField] string m_Text = "";
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();

        public Text textComponent { get => m_TextComponent; set { m_TextComponent = value; Show(); } }
        public Graphic placeholder { get => m_Placeholder; set { m_Placeholder = value; Show(); } }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }

        /// <summary>Setting it shows it in textComponent (the host's Type then invokes onEndEdit).</summary>
        public string text { get => m_Text; set { m_Text = value ?? ""; Show(); } }

        void Show()
        {
            if (m_TextComponent != null) m_TextComponent.text = m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = m_Text.Length == 0;
        }

        /// <summary>Host dump text.</summary>
        public override string Describe() => "InputField \"" + m_Text + "\"";
    }
}
