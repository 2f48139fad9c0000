// Stand-in for UnityEngine.UI.Selectable: interactable state, selection through the EventSystem, the selection state
// (Normal/Highlighted/Pressed/Disabled) handed to DoStateTransition, and navigation to neighbours. No tint is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        protected enum SelectionState { Normal = 0, Highlighted = 1, Pressed = 2, Disabled = 3 }

        private static readonly List<Selectable> s_Enabled = new List<Selectable>();

        [SerializeField] private Navigation m_Navigation = new Navigation { mode = Navigation.Mode.Automatic };
        [SerializeField] private AnimationTriggers m_AnimationTriggers = new AnimationTriggers();
        [SerializeField] private bool m_Interactable = true;

        private bool isPointerInside, isPointerDown, hasSelection;

        public AnimationTriggers animationTriggers { get { return m_AnimationTriggers; } set { m_AnimationTriggers = value; } }
        public Animator animator { get { return GetComponent<Animator>(); } }
        public Navigation navigation { get { return m_Navigation; } set { m_Navigation = value; } }

        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                if (m_Interactable == value)
                    return;
                m_Interactable = value;
                EventSystem es = EventSystem.current;
                if (!value && es != null && es.currentSelectedGameObject == gameObject)
                    es.SetSelectedGameObject(null);
                UpdateState(false);
            }
        }

        // Interactable unless switched off here or by an enabled CanvasGroup on this object or a parent.
        public virtual bool IsInteractable()
        {
            if (!m_Interactable)
                return false;
            // Every CanvasGroup up the chain counts here, while Unity stops climbing at a group
            // whose ignoreParentGroups is set.
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.interactable)
                    return false;
            }
            return true;
        }

        private SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable())
                    return SelectionState.Disabled;
                if (isPointerDown)
                    return SelectionState.Pressed;
                // A selected object reports Highlighted here, while Unity has a separate Selected
                // state.
                return hasSelection || isPointerInside ? SelectionState.Highlighted : SelectionState.Normal;
            }
        }

        private void UpdateState(bool instant)
        {
            if (enabled && gameObject.activeInHierarchy)
                DoStateTransition(currentSelectionState, instant);
        }

        /// <summary>
        /// Empty here, so no colour tint, sprite swap or animation trigger is applied, unlike
        /// Unity.
        /// </summary>
        protected virtual void DoStateTransition(SelectionState state, bool instant) { }

        protected override void OnEnable()
        {
            s_Enabled.Add(this);
            EventSystem es = EventSystem.current;
            hasSelection = es != null && es.currentSelectedGameObject == gameObject;
            UpdateState(true);
        }

        protected override void OnDisable()
        {
            s_Enabled.Remove(this);
            isPointerInside = isPointerDown = hasSelection = false;
            DoStateTransition(SelectionState.Normal, true);
        }

        public virtual void Select()
        {
            EventSystem es = EventSystem.current;
            if (es != null && !es.alreadySelecting)
                es.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            EventSystem es = EventSystem.current;
            if (IsInteractable() && m_Navigation.mode != Navigation.Mode.None && es != null)
                es.SetSelectedGameObject(gameObject, eventData);
            isPointerDown = true;
            UpdateState(false);
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            isPointerDown = false;
            UpdateState(false);
        }

        public virtual void OnPointerEnter(PointerEventData eventData) { isPointerInside = true; UpdateState(false); }
        public virtual void OnPointerExit(PointerEventData eventData) { isPointerInside = false; UpdateState(false); }
        public virtual void OnSelect(BaseEventData eventData) { hasSelection = true; UpdateState(false); }
        public virtual void OnDeselect(BaseEventData eventData) { hasSelection = false; UpdateState(false); }

        public virtual Selectable FindSelectableOnUp() { return Find(Vector3.up, m_Navigation.selectOnUp); }
        public virtual Selectable FindSelectableOnDown() { return Find(Vector3.down, m_Navigation.selectOnDown); }

        // Explicit: the set neighbour. Vertical/Automatic: the enabled interactable selectable that lies most
        // directly in that direction from this one's position (nearest wins among equally aligned ones).
        private Selectable Find(Vector3 dir, Selectable explicitTarget)
        {
            if (m_Navigation.mode == Navigation.Mode.Explicit)
                return explicitTarget;
            if ((m_Navigation.mode & Navigation.Mode.Vertical) == 0)
                return null;
            Selectable best = null;
            float bestScore = 0f;
            foreach (Selectable s in s_Enabled)
            {
                if (s == this || s.m_Navigation.mode == Navigation.Mode.None || !s.IsInteractable())
                    continue;
                // Distances run between transform positions here, while Unity measures from a
                // point on this rect's edge to the other's rect centre.
                Vector3 d = s.transform.position - transform.position;
                float dot = Vector3.Dot(dir, d);
                if (dot <= 0f)
                    continue;
                float score = dot / d.sqrMagnitude;
                if (score > bestScore)
                {
                    bestScore = score;
                    best = s;
                }
            }
            return best;
        }
    }

    [Serializable]
    public class AnimationTriggers
    {
        [SerializeField] private string m_NormalTrigger = "Normal";
        [SerializeField] private string m_PressedTrigger = "Pressed";

        public string normalTrigger { get { return m_NormalTrigger; } set { m_NormalTrigger = value; } }
        public string pressedTrigger { get { return m_PressedTrigger; } set { m_PressedTrigger = value; } }
    }
}
