/*
 * Manages a pooled set of UI pins over battle objects. AddPin hands out a pin, reusing a pooled
 * one or instantiating PinTemplate under ItemsRoot, and HidePin and ClearAllPins move pins back to
 * the pool. The active list drives cursor selection, nearest-pin lookup and the per-frame position
 * refresh in LateUpdate, and SortPins reorders both the list and the sibling order by depth.
 * Initialize must run before any pin is created, because new pins and the screen projections both
 * read the Battle reference.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class TacticsObjectPinManager : MonoBehaviour
{
	private class PinComparer : IComparer<TacticsObjectPin>
	{
		public int Compare(TacticsObjectPin x, TacticsObjectPin y)
		{
			// Compares y against x so the sort is descending by Depth: pins with depths 5, 2 and 8
			// end up ordered 8, 5, 2.
			return y.Depth.CompareTo(x.Depth);
		}
	}

	[SerializeField]
	private TacticsObjectPin PinTemplate;
	[SerializeField]
	private RectTransform ItemsRoot;
	private Battle battle;
	/// <summary>
	/// Reused across calls to SelectPinUnderCursor and cleared before each raycast, so no new list
	/// is allocated per call.
	/// </summary>
	private List<RaycastResult> rayCastResult = new List<RaycastResult>();
	/// <summary>
	/// Created lazily on the first selection because it needs EventSystem.current.
	/// </summary>
	private PointerEventData rayCastEventData;
	/// <summary>
	/// pool holds hidden pins waiting for reuse, and pins holds the active ones that are updated,
	/// searched and selected.
	/// </summary>
	private List<TacticsObjectPin> pool = new List<TacticsObjectPin>();
	private List<TacticsObjectPin> pins = new List<TacticsObjectPin>();
	private PinComparer pinComparer = new PinComparer();
	/// <summary>
	/// False when no pins are active; an open pin under the mouse does not count.
	/// </summary>
	public bool MouseOverAnyClosedPin
	{
		get
		{
			for (int i = 0; i < pins.Count; i++)
			{
				if (pins[i].MouseOver && !pins[i].IsOpen)
				{
					return true;
				}
			}
			return false;
		}
	}
	/// <summary>
	/// A pin still counts as open while it is executing its choice.
	/// </summary>
	public bool AnyPinOpen
	{
		get
		{
			for (int i = 0; i < pins.Count; i++)
			{
				if (pins[i].IsOpen || pins[i].ExecutingTheChoice)
				{
					return true;
				}
			}
			return false;
		}
	}
	public void Initialize(Battle battle)
	{
		this.battle = battle;
	}
	public TacticsObjectPin AddPin()
	{
		return GetPin();
	}
	/// <summary>
	/// Later siblings draw over earlier ones in Unity UI, so after the descending sort the pins
	/// with the smallest depth are drawn on top.
	/// </summary>
	public void SortPins()
	{
		pins.Sort(pinComparer);
		for (int i = 0; i < pins.Count; i++)
		{
			pins[i].transform.SetSiblingIndex(i);
		}
	}
	/// <summary>
	/// Only interactive pins are considered, and the result is null when there are none. On equal
	/// distances the earlier pin wins because the comparison is strict.
	/// </summary>
	public TacticsObjectPin GetPinNear(Vector3 pos)
	{
		float closestDistance = float.MaxValue;
		TacticsObjectPin result = null;
		foreach (TacticsObjectPin pin in pins)
		{
			if (pin.IsInteractive)
			{
				float distance = Vector3.Distance(pos, pin.Position);
				if (distance < closestDistance)
				{
					closestDistance = distance;
					result = pin;
				}
			}
		}
		return result;
	}
	public void HidePin(TacticsObjectPin pin)
	{
		pin.Hide();
		pins.Remove(pin);
		pool.Add(pin);
	}
	public void ClearAllPins()
	{
		foreach (TacticsObjectPin pin in pins)
		{
			pin.Hide();
		}
		pool.AddRange(pins);
		pins.Clear();
	}
	public void SelectPinUnderCursor(Vector3 cursorPos)
	{
		// cursorPos is a world position, so it is projected to screen space, which is what the UI
		// raycaster works in.
		Vector3 screenPos = battle.CameraController.GameCamera.WorldToScreenPoint(cursorPos);
		if (rayCastEventData == null)
		{
			rayCastEventData = new PointerEventData(EventSystem.current);
		}
		rayCastEventData.position = screenPos;
		rayCastResult.Clear();
		battle.TacticsUI.UIRayCaster.Raycast(rayCastEventData, rayCastResult);
		// Only the first pin in list order that reports being under the cursor becomes selected.
		// Every later pin is deselected without being tested.
		bool selectedFound = false;
		for (int i = 0; i < pins.Count; i++)
		{
			TacticsObjectPin pin = pins[i];
			if (selectedFound)
			{
				pin.IsSelected = false;
				continue;
			}
			pin.IsSelected = pin.IsUnderCursor(rayCastEventData);
			if (pin.IsSelected)
			{
				selectedFound = true;
			}
		}
	}
	private TacticsObjectPin GetPin()
	{
		TacticsObjectPin pin = null;
		if (pool.Count > 0)
		{
			pin = pool.PopItem();
		}
		else
		{
			// Parented without keeping its world position, so its layout follows ItemsRoot.
			// Initialize runs only on creation, and pooled pins are handed out again without it.
			pin = Object.Instantiate(PinTemplate);
			pin.transform.SetParent(ItemsRoot, worldPositionStays: false);
			pin.Initialize(battle);
		}
		pins.Add(pin);
		return pin;
	}
	/// <summary>
	/// Maps a world point to coordinates centred on ItemsRoot: the screen point is normalised to
	/// 0..1, shifted to -0.5..0.5 and scaled by the root size. Example: x=1440 on a 1920-pixel
	/// camera gives 0.75-0.5=0.25, and times a 1000-wide root that is 250.
	/// </summary>
	public Vector2 GetPinPosition(Vector3 position)
	{
		Vector3 screenPos = battle.CameraController.GameCamera.WorldToScreenPoint(position);
		screenPos.x = screenPos.x / (float)battle.CameraController.GameCamera.pixelWidth - 0.5f;
		screenPos.y = screenPos.y / (float)battle.CameraController.GameCamera.pixelHeight - 0.5f;
		screenPos.x *= ItemsRoot.rect.width;
		screenPos.y *= ItemsRoot.rect.height;
		return screenPos;
	}
	/// <summary>
	/// Runs after the frame's Update calls, so each pin is placed using that frame's final camera
	/// and object positions.
	/// </summary>
	private void LateUpdate()
	{
		for (int i = 0; i < pins.Count; i++)
		{
			pins[i].UpdatePostion();
		}
	}
}
