/*
 * Wraps a Button so that hovering with the pointer selects it and leaving deselects it, and offers
 * virtual OnHighlight and OnDehighlighted hooks to subclasses. Select and Deselect change the
 * EventSystem's selection and also forward the call straight to the Button, using one cached
 * BaseEventData. Each event handler does nothing while the Button is missing or not interactable.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIListItem : MonoBehaviour, IPointerEnterHandler, ISelectHandler, IPointerExitHandler, IDeselectHandler
{
	[SerializeField]
	protected Button Button;

	public bool Interactable
	{
		get
		{
			return this.Button.interactable;
		}
		set
		{
			this.Button.interactable = value;
		}
	}

	public void Select()
	{
		if (EventSystem.current.currentSelectedGameObject == this.gameObject)
		{
			return;
		}

		// EventSystem refuses a selection change made while it is already processing one, so the
		// call is skipped in that case; the direct Button.OnSelect below still updates the
		// button's visual state.
		if (!EventSystem.current.alreadySelecting)
		{
			EventSystem.current.SetSelectedGameObject(this.Button.gameObject);
		}

		if (this.eventData == null)
		{
			this.eventData = new BaseEventData(EventSystem.current);
		}

		this.Button.OnSelect(this.eventData);
	}

	public void Deselect()
	{
		// Acts only when this object is the current selection, so leaving an item that lost
		// selection elsewhere clears nothing.
		if (EventSystem.current.currentSelectedGameObject != this.gameObject)
		{
			return;
		}

		if (!EventSystem.current.alreadySelecting)
		{
			EventSystem.current.SetSelectedGameObject(null);
		}

		if (this.eventData == null)
		{
			this.eventData = new BaseEventData(EventSystem.current);
		}

		this.Button.OnDeselect(this.eventData);
	}

	public void Click()
	{
		this.Button.onClick.Invoke();
	}

	protected virtual void Reset()
	{
		// Runs when the component is added or reset in the editor.
		this.Button = GetComponent<Button>();

		this.ConnectClick();
	}

	[ContextMenu("Connect click event")]
	private void ConnectClick()
	{
		if (this.Button == null)
		{
			this.Button = GetComponent<Button>();
		}
	}

	protected virtual void OnClick()
	{
	}

	protected virtual void OnHighlight()
	{
	}

	protected virtual void OnDehighlighted()
	{
	}

	private BaseEventData eventData;

	void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
	{
		if (this.Button == null || !this.Button.interactable)
		{
			return;
		}

		this.Select();
		this.OnHighlight();
	}

	void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
	{
		if (this.Button == null || !this.Button.interactable)
		{
			return;
		}

		this.Deselect();
		this.OnDehighlighted();
	}

	void ISelectHandler.OnSelect(BaseEventData eventData)
	{
		if (this.Button == null || !this.Button.interactable)
		{
			return;
		}

		this.OnHighlight();
	}

	void IDeselectHandler.OnDeselect(BaseEventData eventData)
	{
		if (this.Button == null || !this.Button.interactable)
		{
			return;
		}

		this.OnDehighlighted();
	}
}
