// Stand-in for UnityEngine.UI.Graphic and MaskableGraphic: the base of the drawn UI elements (their colour).
namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        [SerializeField] Color m_Color = new Color(1f, 1f, 1f, 1f);

        public virtual Color color { get => m_Color; set => m_Color = value; }

        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public abstract class MaskableGraphic : Graphic { }
}
