// Stand-in for UnityEngine.UI.ScrollRect: a drag moves its content by the drag's delta on the enabled axes
// (no inertia or elastic bounds: the content stays where the drag leaves it).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : MonoBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [SerializeField] RectTransform m_Content;
        [SerializeField] bool m_Horizontal = true;
        [SerializeField] bool m_Vertical = true;

        bool m_Dragging;

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        public bool vertical { get => m_Vertical; set => m_Vertical = value; }

        protected virtual void Awake() { }

        public virtual bool IsActive() => isActiveAndEnabled;

        /// <summary>The content has no inertia here: it only moves while dragged, so no movement is left to stop.</summary>
        public virtual void StopMovement() { }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            m_Dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || !IsActive() || m_Content == null) return;
            var step = new Vector2(m_Horizontal ? eventData.delta.x : 0f, m_Vertical ? eventData.delta.y : 0f);
            m_Content.anchoredPosition = m_Content.anchoredPosition + step;
        }

        public virtual void OnEndDrag(PointerEventData eventData) => m_Dragging = false;
    }
}
