/*
 * Opens a message window that shows a line of text with a speaker portrait, a name and an optional
 * level. It supports three speakers: an employee, a fixed character, and a sniper whose art
 * depends on the current day. Each Show method stores a close callback, fills the fields and opens
 * the window. OnClose runs that callback once and clears it, and ShowCopCoroutine lets a coroutine
 * wait until the window closes.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MessageWithPortraitWindow : BaseWindowSingleton<MessageWithPortraitWindow>
{
	[SerializeField]
	private TextMeshProUGUI Text;

	[SerializeField]
	private Image Portrait;

	[SerializeField]
	private TextMeshProUGUI Name;

	[SerializeField]
	private TextMeshProUGUI Level;

	[SerializeField]
	private GameObject LevelRoot;

	[SerializeField]
	private Color InjuredColor = Color.red;

	private Action closeCallback;

	public IEnumerator ShowCopCoroutine(string message, Employee cop)
	{
		ShowCop(message, cop, null);
		// Opens with no callback, then yields until IsOpen turns false.
		yield return new WaitWhile(() => IsOpen);
	}

	public void ShowCop(string message, Employee cop, Action closeCallback)
	{
		this.closeCallback = closeCallback;
		Text.text = message;
		Portrait.sprite = cop.PortraitShadow;
		// Injured employees are tinted with InjuredColor. Everyone else is reset to white because
		// the same Image is reused between calls.
		Portrait.color = (cop.Injured ? InjuredColor : Color.white);
		Name.text = cop.Surname;
		Level.text = cop.Stats.Level.ToString();
		LevelRoot.SetActive(value: true);
		Open();
	}

	public void ShowZuevPunk(string message, Action closeCallback = null)
	{
		this.closeCallback = closeCallback;
		Text.text = message;
		Portrait.sprite = GameAssetBundleManager.Load<Sprite>(AssetCategory.Portraits, "ZuevPunk");
		Name.text = TextDatabase.Localize("ZuevPunkName");
		Portrait.color = Color.white;
		// The level row is hidden for speakers that are not employees.
		LevelRoot.SetActive(value: false);
		Open();
	}

	public void ShowSniper(string message, Action closeCallback)
	{
		this.closeCallback = closeCallback;
		Text.text = message;
		// Day 1 uses the first sniper portrait and title; any later day, for example day 2, uses
		// the second.
		if (GameManager.State.Day > 1)
		{
			Portrait.sprite = GameAssetBundleManager.Load<Sprite>(AssetCategory.Portraits, "Sniper2Message");
			Name.text = TextDatabase.Localize("SniperCardTitle2");
		}
		else
		{
			Portrait.sprite = GameAssetBundleManager.Load<Sprite>(AssetCategory.Portraits, "Sniper1Message");
			Name.text = TextDatabase.Localize("SniperCardTitle1");
		}
		Portrait.color = Color.white;
		LevelRoot.SetActive(value: false);
		Open();
	}

	protected override void OnClose()
	{
		closeCallback?.Invoke();
		closeCallback = null;
	}
}
