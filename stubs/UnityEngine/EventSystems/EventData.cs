// Stand-in for UnityEngine.EventSystems.BaseEventData, AxisEventData and PointerEventData: the data handed to the handlers.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        private readonly EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }

        public GameObject selectedObject
        {
            get { return m_EventSystem.currentSelectedGameObject; }
            set { m_EventSystem.SetSelectedGameObject(value, this); }
        }
    }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public InputButton button { get; set; }
        public Vector2 position { get; set; }
        public Vector2 scrollDelta { get; set; }
        public GameObject pointerDrag { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }

        // The camera of the canvas whose raycaster made the current hit (none for an overlay canvas).
        public Camera enterEventCamera
        {
            // Reads worldCamera from a Canvas on the raycaster's own object, whereas Unity returns
            // the raycaster module's eventCamera, so a raycaster with no Canvas beside it gives
            // null here.
            get
            {
                BaseRaycaster module = pointerCurrentRaycast.module;
                Canvas canvas = module == null ? null : module.GetComponent<Canvas>();
                return canvas == null ? null : canvas.worldCamera;
            }
        }
    }
}
