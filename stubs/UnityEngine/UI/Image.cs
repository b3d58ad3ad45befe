// Stand-in for UnityEngine.UI.Image and RawImage: a picture from a sprite or a texture; the dump shows its name.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        [SerializeField] Sprite m_Sprite;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }

        /// <summary>Host dump text.</summary>
        public override string Describe() => "Image " + (m_Sprite != null ? m_Sprite.name : "none");
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;

        public Texture texture { get => m_Texture; set => m_Texture = value; }

        /// <summary>Host dump text.</summary>
        public override string Describe() => "RawImage " + (m_Texture != null ? m_Texture.name : "none");
    }
}
