/*
 * Simulates Unity EventSystem drag-and-drop for a gamepad cursor by sending begin-drag, drag, drop
 * and end-drag events to UI handlers directly. Initialize must run first to set the raycaster and
 * the reusable PointerEventData. BeginDrag stores the dragged object, UpdateDrag is called
 * repeatedly to forward OnDrag, and EndDrag raycasts under the pointer to find a drop handler
 * before ending the drag. Each event carries a freshly raycast position taken from
 * DragDropManager.MousePosition.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GamepadDragDropManager
{
	private Canvas canvas;

	private RoundCursor cursor;

	private GraphicRaycaster rayCaster;

	private RingCursorInteractible obj;

	private IDragHandler dragHandler;

	private PointerEventData pointerData;

	private List<RaycastResult> rayCastResults = new List<RaycastResult>();

	public bool IsDragging { get; private set; }

	public void Initialize(RoundCursor cursor, Canvas canvas)
	{
		this.cursor = cursor;
		this.canvas = canvas;
		rayCaster = canvas.GetComponent<GraphicRaycaster>();
		// The event data is created once and then reused across later Initialize calls and every
		// event.
		if (pointerData == null)
		{
			pointerData = new PointerEventData(EventSystem.current);
		}
	}

	public void BeginDrag(RingCursorInteractible obj)
	{
		this.obj = obj;
		IBeginDragHandler beginDragHandler = obj as IBeginDragHandler;
		if (beginDragHandler != null)
		{
			SetUpPointerData();
			beginDragHandler.OnBeginDrag(pointerData);
		}
		dragHandler = (obj as IDragHandler);
		IsDragging = true;
	}

	/// <summary>
	/// Takes the first, frontmost UI raycast hit under the pointer. With no hit, a default result
	/// whose module is the canvas raycaster is used instead, so handlers still receive a result
	/// with a module. The results list is cleared for reuse.
	/// </summary>
	private void SetUpPointerData()
	{
		pointerData.position = DragDropManager.MousePosition;
		EventSystem.current.RaycastAll(pointerData, rayCastResults);
		RaycastResult pointerCurrentRaycast;
		if (rayCastResults.Count > 0)
		{
			pointerCurrentRaycast = rayCastResults[0];
		}
		else
		{
			pointerCurrentRaycast = default(RaycastResult);
			pointerCurrentRaycast.module = rayCaster;
		}
		rayCastResults.Clear();
		pointerData.pointerCurrentRaycast = pointerCurrentRaycast;
	}

	public void UpdateDrag()
	{
		if (dragHandler != null)
		{
			SetUpPointerData();
			dragHandler.OnDrag(pointerData);
		}
	}

	public void EndDrag()
	{
		SetUpPointerData();
		GameObject gameObject = pointerData.pointerCurrentRaycast.gameObject;
		// The drop handler is searched from the hit object up through its parents, so a drop on a
		// child graphic reaches a handler on its container. With no hit, gameObject is null and no
		// drop is sent.
		IDropHandler dropHandler = gameObject?.GetComponentInParent<IDropHandler>();
		if (dropHandler != null)
		{
			pointerData.pointerDrag = obj.gameObject;
			pointerData.button = PointerEventData.InputButton.Left;
			dropHandler.OnDrop(pointerData);
		}
		IEndDragHandler endDragHandler = obj as IEndDragHandler;
		// Raycasts again before OnEndDrag. The end handler receives pointer data that still
		// carries pointerDrag and the left button if a drop was sent.
		SetUpPointerData();
		if (endDragHandler != null)
		{
			endDragHandler.OnEndDrag(pointerData);
		}
		IsDragging = false;
	}
}
