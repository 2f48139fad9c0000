/*
 * Base class that turns EventSystem pointer and selection events into protected virtual hooks.
 * Hovering an interactable item selects it and leaving deselects it, so mouse, keyboard and
 * gamepad all share one EventSystem selection. Needs a Selectable on the same object. Subclasses
 * that override Awake must call base.Awake, since the hooks use the Selectable found there.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ListUIItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, ISelectHandler, IDeselectHandler
{
    private Selectable selectable;

    /// <summary>
    /// Set when the Selectable is a Button. OnClick then runs from the button's onClick, and the
    /// raw pointer click is ignored so OnClick does not run twice.
    /// </summary>
    private bool ignoreOnPointerClick;

    public bool IsSelected
    {
        get { return EventSystem.current.currentSelectedGameObject == gameObject; }
        set
        {
            // Skips SetSelectedGameObject when the selection already matches, which avoids sending
            // extra select or deselect events.
            if (IsSelected == value)
            {
                return;
            }

            if (value)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
            else
            {
                EventSystem.current.SetSelectedGameObject(null);
            }
        }
    }

    public bool IsInteractable
    {
        get { return selectable.interactable; }
        set { selectable.interactable = value; }
    }

    public void Select()
    {
        EventSystem.current.SetSelectedGameObject(gameObject);
    }

    public void Deselect()
    {
        if (IsSelected)
        {
            EventSystem.current.SetSelectedGameObject(null);
        }
        // Sends a deselect to the Selectable even when it was not the current selection, which
        // clears its selected visual state either way.
        selectable.OnDeselect(new BaseEventData(EventSystem.current));
    }

    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
    {
        OnPointerEnter();
    }

    void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
    {
        OnPointerExit();
    }

    void ISelectHandler.OnSelect(BaseEventData eventData)
    {
        OnSelect();
    }

    void IDeselectHandler.OnDeselect(BaseEventData eventData)
    {
        OnDeselect();
    }

    protected virtual void OnClick()
    {
    }

    protected virtual void OnPointerEnter()
    {
        if (!selectable.interactable)
        {
            return;
        }
        IsSelected = true;
    }

    protected virtual void OnPointerExit()
    {
        if (!selectable.interactable)
        {
            return;
        }
        IsSelected = false;
    }

    protected virtual void OnSelect()
    {
    }

    protected virtual void OnDeselect()
    {
    }

    protected virtual void Awake()
    {
        selectable = GetComponent<Selectable>();

        var button = selectable as Button;
        if (button != null)
        {
            button.onClick.AddListener(OnClick);
            ignoreOnPointerClick = true;
        }
    }

    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {
        // Non-button items call OnClick only while interactable; button items get OnClick through
        // onClick instead.
        if (ignoreOnPointerClick || !selectable.interactable)
        {
            return;
        }

        OnClick();
    }
}
