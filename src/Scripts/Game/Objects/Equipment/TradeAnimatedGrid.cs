/*
 * Lays out cards in fixed-size cells, row by row from the top left, with an optional double-width
 * extender card taking the first two cells. initialPositions is kept parallel to cards by index,
 * and AddItem and SortItems append to it. ShowVisible slides visible cards into compacted slots,
 * shrinks the grid height, then drops hidden cards and their positions. LateUpdate reapplies the
 * stored positions once, two frames after the latest AddItem.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TradeAnimatedGrid : MonoBehaviour
{
	[SerializeField]
	private Vector2 CellSize = new Vector2(590f, 202f);

	[SerializeField]
	private Vector2 Spacing = new Vector2(30f, 30f);

	[SerializeField]
	private float Speed = 1f;

	[SerializeField]
	private float Delay = 1f;

	[SerializeField]
	private float Width = 100f;

	[SerializeField]
	private RectTransform RectTransform;

	[SerializeField]
	private LayoutElement LayoutElement;

	private List<AnimatedGridItem> cards = new List<AnimatedGridItem>();

	private AnimatedGridItem inventoryExtender;

	/// <summary>
	/// Counts down in LateUpdate; positions are reapplied only on the frame it reaches zero.
	/// </summary>
	private int framesTillUpdatePositions = 2;

	private bool initialized;

	private int itemsInARow;

	private Vector2 topLeft;

	private List<Vector2> initialPositions = new List<Vector2>();

	private List<Vector2> finalPositions = new List<Vector2>();

	public int Count => cards.Count;

	public int VisibleCount
	{
		get
		{
			int count = 0;
			for (int i = 0; i < cards.Count; i++)
			{
				if (cards[i].IsVisible)
				{
					count++;
				}
			}
			return count;
		}
	}

	public void AddItem(AnimatedGridItem item)
	{
		cards.Add(item);
		if (item.NumCells == 1)
		{
			item.RectTransform.sizeDelta = CellSize;
		}
		else
		{
			// With the default sizes an extender is 590 * 2 + 30 = 1210 wide, spanning two cells
			// and the gap between them.
			item.RectTransform.sizeDelta = new Vector2(CellSize.x * 2f + Spacing.x, CellSize.y);
			inventoryExtender = item;
		}
		item.RectTransform.anchorMin = new Vector2(0f, 1f);
		item.RectTransform.anchorMax = new Vector2(0f, 1f);
		item.transform.SetParent(RectTransform, worldPositionStays: false);
		item.transform.localScale = Vector3.one;
		SetInitialPosition(cards.Count - 1);
		RectTransform.sizeDelta = new Vector2(0f, GetGridVerticalSize(cards.Count - 1));
		LayoutElement.preferredWidth = RectTransform.sizeDelta.x;
		LayoutElement.preferredHeight = RectTransform.sizeDelta.y;
		framesTillUpdatePositions = 2;
	}

	public void SortItems()
	{
		// GetPositionForIndex reserves slot 0 for a visible extender, so the sort must put the
		// extender first, as ShopItem's CompareTo does. initialPositions is rebuilt from empty
		// because SetInitialPosition appends.
		cards.Sort();
		initialPositions.Clear();
		for (int i = 0; i < cards.Count; i++)
		{
			SetInitialPosition(i);
		}
	}

	public IEnumerator ShowVisible(Action callback)
	{
		// With no cards the coroutine ends at once without calling callback.
		if (cards.Count == 0)
		{
			yield break;
		}
		yield return new WaitForSeconds(Delay);
		int visibleCount = CalculateFinalPositions();
		float startSize = RectTransform.sizeDelta.y;
		float finalSize = GetGridVerticalSize(visibleCount - 1);
		float value = 0f;
		while (value < 1f)
		{
			// At Speed 1 the slide lasts about one second after the Delay wait.
			value = Mathf.Clamp01(value + Time.deltaTime * Speed);
			RectTransform.sizeDelta = new Vector2(0f, Mathf.Lerp(startSize, finalSize, value));
			LayoutElement.preferredWidth = RectTransform.sizeDelta.x;
			LayoutElement.preferredHeight = RectTransform.sizeDelta.y;
			for (int i = 0; i < cards.Count; i++)
			{
				AnimatedGridItem animatedGridItem = cards[i];
				if (animatedGridItem.IsVisible)
				{
					animatedGridItem.transform.localPosition = Vector2.Lerp(initialPositions[i], finalPositions[i], value);
				}
			}
			yield return null;
		}
		for (int j = 0; j < initialPositions.Count; j++)
		{
			initialPositions[j] = finalPositions[j];
		}
		finalPositions.Clear();
		// Hidden cards are deactivated and removed together with their positions so the lists stay
		// aligned; k-- rechecks the index that just shifted down.
		for (int k = 0; k < cards.Count; k++)
		{
			if (!cards[k].IsVisible)
			{
				cards[k].gameObject.SetActive(value: false);
				cards[k].Interactable = false;
				cards.RemoveAt(k);
				initialPositions.RemoveAt(k);
				k--;
			}
		}
		yield return null;
		callback();
	}

	public void Clear()
	{
		cards.Clear();
		initialPositions.Clear();
		finalPositions.Clear();
		inventoryExtender = null;
	}

	private void LateUpdate()
	{
		framesTillUpdatePositions--;
		if (framesTillUpdatePositions == 0)
		{
			UpdatePositions();
		}
	}

	private void UpdatePositions()
	{
		for (int i = 0; i < cards.Count; i++)
		{
			cards[i].transform.localPosition = initialPositions[i];
		}
	}

	private void SetInitialPosition(int index)
	{
		Initialize();
		Vector2 positionForIndex = GetPositionForIndex(index);
		cards[index].transform.localPosition = positionForIndex;
		initialPositions.Add(positionForIndex);
	}

	private int CalculateFinalPositions()
	{
		int visibleCount = 0;
		for (int i = 0; i < cards.Count; i++)
		{
			// finalPositions grows to match cards, and hidden cards keep their current spot.
			if (finalPositions.Count <= i)
			{
				finalPositions.Add(Vector2.zero);
			}
			if (cards[i].IsVisible)
			{
				finalPositions[i] = GetPositionForIndex(visibleCount);
				visibleCount++;
			}
			else
			{
				finalPositions[i] = initialPositions[i];
			}
		}
		return visibleCount;
	}

	private Vector2 GetPositionForIndex(int index)
	{
		// A visible extender fills slots 0 and 1, so later indices move up by one. Example with
		// two columns and default sizes: index 0 gets x 295 + 310 = 605, centred over both
		// columns. Index 1 becomes slot 2, row 1, at x 295 and y -101 - 232 = -333.
		if (inventoryExtender != null && inventoryExtender.IsVisible && index != 0)
		{
			index++;
		}
		int row = index / itemsInARow;
		int column = index % itemsInARow;
		Vector2 position = topLeft;
		position.x += (float)column * (CellSize.x + Spacing.x);
		if (index == 0 && inventoryExtender != null && inventoryExtender.IsVisible)
		{
			position.x += (CellSize.x + Spacing.x) * 0.5f;
		}
		position.y -= (float)row * (CellSize.y + Spacing.y);
		return position;
	}

	private float GetGridVerticalSize(int lastIndex)
	{
		// Example with two columns: three cards and no extender give a last row of 1 and a height
		// of 2 * 202 + 30 = 434. A lastIndex of -1 truncates to row 0, so an empty grid keeps one
		// row of height.
		if (inventoryExtender != null && inventoryExtender.IsVisible)
		{
			lastIndex++;
		}
		int lastRow = lastIndex / itemsInARow;
		return (float)(lastRow + 1) * CellSize.y + (float)lastRow * Spacing.y;
	}

	private void Reset()
	{
		RectTransform = GetComponent<RectTransform>();
		Width = RectTransform.rect.width;
	}

	private void Initialize()
	{
		if (!initialized)
		{
			initialized = true;
			// Counts the columns that fit. Width 1240 with the default cell and spacing leaves
			// 1240, then 620, so there are two columns. Width must be at least CellSize.x for any
			// column to exist.
			for (float remainingWidth = Width; remainingWidth >= CellSize.x; remainingWidth -= CellSize.x + Spacing.x)
			{
				itemsInARow++;
			}
			topLeft = new Vector2(CellSize.x / 2f, (0f - CellSize.y) / 2f);
		}
	}
}
