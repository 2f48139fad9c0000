// Stand-in for UnityEngine.Canvas: holds its sorting settings and camera; nothing is drawn.
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        [SerializeField] private bool m_OverrideSorting;
        [SerializeField] private string m_SortingLayerName = "Default";
        [SerializeField] private int m_SortingOrder;
        [SerializeField] private Camera m_Camera;

        public bool overrideSorting { get { return m_OverrideSorting; } set { m_OverrideSorting = value; } }
        public string sortingLayerName { get { return m_SortingLayerName; } set { m_SortingLayerName = value; } }
        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
        public Camera worldCamera { get { return m_Camera; } set { m_Camera = value; } }
        /// <summary>
        /// Always 1 and read-only here; Unity's scaleFactor can also be set.
        /// </summary>
        public float scaleFactor { get { return 1f; } }

        public static void ForceUpdateCanvases() { }
    }
}
