/*
 * Card-list overlay that shows one card per employee and hides cards that a filter rejects. Open
 * builds cards for the employees in GameManager state on first use only, puts back any
 * filtered-out cards, and re-sorts. Show instead adds cards for a given employee list and destroys
 * the filtered-out ones. FilterCards detaches rejected cards into removedCards, and ReEnableCard
 * returns one of them. The static Instance points to the most recently awakened list until that
 * list is destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class OverlayCardList : CardList
{
	private bool opened;

	private bool initialized;

	private List<ResourceCard> removedCards = new List<ResourceCard>();

	private List<ResourceCard> allCards = new List<ResourceCard>();

	public static OverlayCardList Instance { get; private set; }

	private void Awake()
	{
		Instance = this;
		// The list starts hidden, and Open or Show activates it.
		base.gameObject.SetActive(false);
	}

	private void OnDestroy()
	{
		Instance = null;
	}

	public void Open()
	{
		base.gameObject.SetActive(true);
		base.IsVisible = true;
		InitializeCards();
		// Cards removed by an earlier FilterCards are reparented under List and added back before
		// the list is sorted and resized.
		foreach (ResourceCard removedCard in removedCards)
		{
			removedCard.transform.SetParent(List, worldPositionStays: false);
			cards.Add(removedCard);
		}
		removedCards.Clear();
		for (int i = 0; i < cards.Count; i++)
		{
			cards[i].gameObject.SetActive(value: true);
		}
		SortCards();
		UpdateCardSizes();
		opened = true;
	}

	public void Show(List<Employee> cops)
	{
		base.gameObject.SetActive(true);
		base.IsVisible = true;
		List<Employee> list = new List<Employee>(cops);
		list.Sort(EmployeeComparer);
		// Cards added here are not recorded in allCards, so UpdateCards does not refresh them.
		foreach (Employee item in list)
		{
			ResourceCard resourceCard = AddCopCard(item);
			resourceCard.tag = "VisibleOnFullscreen";
		}
		// Unlike Open, Show destroys previously filtered-out cards instead of returning them to
		// the list.
		foreach (ResourceCard removedCard in removedCards)
		{
			UnityEngine.Object.Destroy(removedCard.gameObject);
		}
		removedCards.Clear();
		for (int i = 0; i < cards.Count; i++)
		{
			cards[i].gameObject.SetActive(value: true);
		}
		SortCards();
		UpdateCardSizes();
		opened = true;
	}

	public void Close()
	{
		base.IsVisible = false;
		base.IsActive = false;
		// Only clears the flags here; the GameObject is deactivated later in OnCloseFinished.
		opened = false;
	}

	public void FilterCards(Func<Resource, bool> shouldShow, Func<Resource, bool> shouldEnable)
	{
		for (int i = 0; i < cards.Count; i++)
		{
			ResourceCard resourceCard = cards[i];
			bool show = shouldShow(resourceCard.Resource);
			resourceCard.gameObject.SetActive(show);
			if (show)
			{
				resourceCard.IsInteractable = shouldEnable(resourceCard.Resource);
				continue;
			}
			// A rejected card is detached from the layout and kept for later. i is decremented so
			// the card that shifts into this slot is not skipped; for example, removing index 2 of
			// 5 moves the old index 3 to 2.
			resourceCard.transform.SetParent(null, worldPositionStays: false);
			removedCards.Add(resourceCard);
			cards.RemoveAt(i);
			i--;
		}
		for (int j = 0; j < cards.Count; j++)
		{
			ResourceCard resourceCard2 = cards[j];
			if (resourceCard2 != null)
			{
				resourceCard2.CheckForChanges();
			}
		}
		SortCards();
		UpdateCardSizes();
	}

	public override void OnOpenFinished()
	{
		base.OnOpenFinished();
		ActivateList();
	}

	public override void OnCloseFinished()
	{
		base.gameObject.SetActive(value: false);
	}

	public void ReEnableCard(Resource resource)
	{
		for (int i = 0; i < removedCards.Count; i++)
		{
			ResourceCard resourceCard = removedCards[i];
			if (resourceCard.Resource == resource)
			{
				removedCards.RemoveAt(i);
				resourceCard.gameObject.SetActive(value: true);
				// Only the first removed card holding this resource is restored.
				PutBack(resourceCard);
				break;
			}
		}
	}

	public void UpdateCards()
	{
		foreach (ResourceCard allCard in allCards)
		{
			allCard.CheckForChanges();
		}
	}

	private void InitializeCards()
	{
		// The initialized flag ensures the employee cards are built once for the lifetime of this
		// list.
		if (!initialized)
		{
			initialized = true;
			List<Employee> list = new List<Employee>(GameManager.State.Employees.Employees);
			list.Sort(EmployeeComparer);
			foreach (Employee item in list)
			{
				ResourceCard resourceCard = AddCopCard(item);
				resourceCard.tag = "VisibleOnFullscreen";
				allCards.Add(resourceCard);
			}
			UpdateCardSizes();
		}
	}
}
