// Stand-in for UnityEngine.UI.Text: a label; the dump shows its text.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = "";

        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }

        /// <summary>Host dump text: the label on one line (line breaks shown as \n).</summary>
        public override string Describe() => "Text \"" + (m_Text ?? "").Replace("\n", "\\n") + "\"";
    }
}
