/*
 * Lists the cops without equipment and asks whether to continue anyway. Show replaces any previous
 * cards with one card per cop. Closing reports true only if Accept was used, so any other way of
 * closing counts as declining.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UnequippedCopsWindow : BaseWindowSingleton<UnequippedCopsWindow>
{
	[SerializeField] private EmployeeCard CardTemplate = null;
	[SerializeField] private Transform Grid = null;
	private Action<bool> callback;
	private bool accepted;
	private List<EmployeeCard> cards = new List<EmployeeCard>();

	public void Show(List<Employee> cops, Action<bool> callback)
	{
		this.callback = callback;
		// Starts as declined for each showing, so only Accept can report true.
		accepted = false;
		foreach (var card in cards)
		{
			Destroy(card.gameObject);
		}
		cards.Clear();
		foreach(var cop in cops)
		{
			EmployeeCard card = Instantiate(CardTemplate, Grid);
			card.Initialize(cop);
			cards.Add(card);
		}
		Open();
	}

	public void Accept()
	{
		accepted = true;
		Close();
	}

	protected override void OnClose()
	{
		callback?.Invoke(accepted);
	}
}
