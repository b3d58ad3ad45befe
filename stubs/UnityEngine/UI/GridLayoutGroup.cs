// Stand-in for UnityEngine.UI.GridLayoutGroup: the grid's cell size and spacing (children are placed by their layout).
namespace UnityEngine.UI
{
    public class GridLayoutGroup : MonoBehaviour
    {
        [SerializeField] Vector2 m_CellSize = new Vector2(100f, 100f);
        [SerializeField] Vector2 m_Spacing;

        public Vector2 cellSize { get => m_CellSize; set => m_CellSize = value; }
        public Vector2 spacing { get => m_Spacing; set => m_Spacing = value; }
    }
}
