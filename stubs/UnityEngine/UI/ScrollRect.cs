// Stand-in for UnityEngine.UI.ScrollRect and Scrollbar: content/viewport references and the normalized scroll
// position (held as set, raising onValueChanged on change; content is not moved, layout is not computed).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private Scrollbar m_VerticalScrollbar;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        [SerializeField] private float m_Horizontal;
        [SerializeField] private float m_Vertical = 1f;

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
        public Scrollbar verticalScrollbar { get { return m_VerticalScrollbar; } set { m_VerticalScrollbar = value; } }
        public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public float horizontalNormalizedPosition { get { return m_Horizontal; } set { SetPosition(value, m_Vertical); } }
        public float verticalNormalizedPosition { get { return m_Vertical; } set { SetPosition(m_Horizontal, value); } }

        /// <summary>
        /// Raises onValueChanged at once on a change and moves no content, unlike Unity, which
        /// moves the content and reports the change in LateUpdate.
        /// </summary>
        private void SetPosition(float horizontal, float vertical)
        {
            if (horizontal == m_Horizontal && vertical == m_Vertical)
                return;
            m_Horizontal = horizontal;
            m_Vertical = vertical;
            m_OnValueChanged.Invoke(new Vector2(horizontal, vertical));
        }
    }

    public class Scrollbar : Selectable { }
}
