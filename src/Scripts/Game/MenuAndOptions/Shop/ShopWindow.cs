/*
 * Shop window singleton holding a sell panel and a buy panel. Show stores three callbacks, opens
 * the window and rebuilds both panels. The buy panel appears when OnIntroAnimationEnded runs, and
 * tab switching is ignored until then. The open, close and fully-closed callbacks fire from
 * OnOpen, Close and OnClose and are nulled afterwards, so each fires at most once per Show.
 */
using System;
using UnityEngine;

public class ShopWindow : BaseWindowSingleton<ShopWindow>
{
	[SerializeField]
	private ShopSellPanel SellPanel;

	[SerializeField]
	private ShopBuyPanel BuyPanel;

	[SerializeField]
	private ShopHeaderButton SellHeader;

	[SerializeField]
	private ShopHeaderButton BuyHeader;

	private Action openCallback;

	private Action closeCallback;

	private Action fullyClosedCallback;

	private bool introAnimationEnded;

	[ContextMenu("Show")]
	public void Show(Action openCallback, Action closeCallback, Action fullyClosedCallback)
	{
		this.openCallback = openCallback;
		this.closeCallback = closeCallback;
		this.fullyClosedCallback = fullyClosedCallback;
		Open();
		introAnimationEnded = false;
		SellPanel.Initialize();
		BuyPanel.Initialize();
	}

	public void UpdatePrices()
	{
		SellPanel.UpdatePrices();
		BuyPanel.UpdatePrices();
	}

	public void OnIntroAnimationEnded()
	{
		BuyPanel.Show();
		SellHeader.IsSelected = false;
		BuyHeader.IsSelected = true;
		introAnimationEnded = true;
	}

	protected override void OnOpen()
	{
		if (openCallback != null)
		{
			openCallback();
		}
		openCallback = null;
	}

	public override void Close()
	{
		base.Close();
		if (closeCallback != null)
		{
			closeCallback();
		}
		closeCallback = null;
	}

	protected override void OnClose()
	{
		if (fullyClosedCallback != null)
		{
			fullyClosedCallback();
		}
		fullyClosedCallback = null;
	}

	public void ShowSellPanel()
	{
		// Does nothing when the sell panel is already showing.
		if (introAnimationEnded && !SellPanel.IsVisible)
		{
			BuyPanel.Hide();
			SellPanel.Show();
		}
	}

	public void ShowBuyPanel()
	{
		if (introAnimationEnded && !BuyPanel.IsVisible)
		{
			SellPanel.Hide();
			BuyPanel.Show();
		}
	}
}
