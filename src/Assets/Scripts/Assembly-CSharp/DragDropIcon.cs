/*
 * Shows one floating icon that follows the pointer while something is dragged. Static calls are
 * routed to whichever enabled instance registered itself last. BeginDrag records the dragged
 * object, sizes and shows the icon, and stores a drop callback. LateUpdate then moves the icon
 * every frame, OnDrop runs the callback once, and EndDrag hides the icon and clears the shared
 * dragging flag. With no enabled instance, all three static calls do nothing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DragDropIcon : MonoBehaviour
{
	[SerializeField]
	private Image Icon;

	[SerializeField]
	private RectTransform IconRectTransform;

	private static DragDropIcon instance;

	private Camera canvasCamera;

	private Action<GameObject> dropCallback;

	/// <summary>
	/// Set by BeginDrag, and cleared by EndDrag or when the registered instance is disabled.
	/// </summary>
	public static GameObject DraggingObject { get; private set; }

	public static void BeginDrag(GameObject obj, Image icon, Sprite sprite, Camera canvasCamera, Action<GameObject> dropCallback)
	{
		if (!(instance == null))
		{
			DraggingObject = obj;
			instance.BeginDragInternal(icon, sprite, canvasCamera, dropCallback);
			DragDropManager.IsDragging = true;
		}
	}

	public static void EndDrag()
	{
		if (!(instance == null))
		{
			instance.EndDragInternal();
			DraggingObject = null;
			DragDropManager.IsDragging = false;
		}
	}

	public static void OnDrop(GameObject dropTarget)
	{
		if (!(instance == null))
		{
			instance.dropCallback?.Invoke(dropTarget);
			// The callback is cleared so that a second drop during the same drag does not fire it
			// again.
			instance.dropCallback = null;
		}
	}

	private void BeginDragInternal(Image icon, Sprite sprite, Camera canvasCamera, Action<GameObject> dropCallback)
	{
		// The floating icon copies the width and height of the source image's rect, so it appears
		// at the size of the item being dragged.
		RectTransform component = icon.GetComponent<RectTransform>();
		IconRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, component.rect.width);
		IconRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, component.rect.height);
		Icon.sprite = sprite;
		Icon.enabled = true;
		this.canvasCamera = canvasCamera;
		this.dropCallback = dropCallback;
	}

	private void EndDragInternal()
	{
		Icon.enabled = false;
		canvasCamera = null;
	}

	private void OnEnable()
	{
		instance = this;
		Icon.enabled = false;
	}

	private void OnDisable()
	{
		if (instance == this)
		{
			instance = null;
		}
		DraggingObject = null;
	}

	private void LateUpdate()
	{
		if (Icon.enabled)
		{
			// Converts the pointer position with the camera passed to BeginDrag, which may be a
			// gamepad-driven position from DragDropManager. The depth produced by the conversion
			// is discarded by forcing z to 0.
			Vector3 position = canvasCamera.ScreenToWorldPoint(DragDropManager.MousePosition);
			position.z = 0f;
			IconRectTransform.position = position;
		}
	}
}
