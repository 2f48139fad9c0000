/*
 * Lists mission rewards: one money row with the base reward plus each successful contract's money,
 * then item rows merged by type with counts. Show skips the window and calls back at once when no
 * contracts were completed and the base money reward is zero. Update caps the list height and
 * scrolls to the top whenever the content height changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TacticsRewardItem : MonoBehaviour
{
	[SerializeField]
	private TMPro.TextMeshProUGUI Title;
	[SerializeField]
	private TMPro.TextMeshProUGUI CountText;

	private int count;

	public TacticsItems Item { get; private set; }
	public int Count
	{
		get
		{
			return count;
		}
		set
		{
			count = value;
			// A count of 1 or less hides the count text.
			CountText.text = count <= 1 ? "" : "x" + count;
		}
	}

	public void Initialize(TacticsItems item)
	{
		Item = item;
		Title.text = TacticsItemsExtensions.GetName(item);
		Count = 1;
	}

	public void Initialize(int moneyAmount)
	{
		Title.text = GameUtilities.FormatMoney(moneyAmount);
		CountText.text = "";
	}
}

public class TacticsRewardsWindow : BaseWindowSingleton<TacticsRewardsWindow>
{
	[SerializeField]
	private RectTransform ItemsRoot;
	[SerializeField]
	private TacticsRewardItem ItemTemplate;
	[SerializeField]
	private LayoutElement ItemsLayout;
	[SerializeField]
	private ScrollRect Scroll;

	private const float MaxItemsHeight = 611f;
	private float lastPreferredHeight = -1;
	private System.Action closeCallback;
	private List<TacticsRewardItem> uiItems = new List<TacticsRewardItem>();

	public void Show(System.Action callback)
	{
		// skip empty windows
		if (ObjectiveStateExtensions.NumCompletedContracts(GameManager.State.Tactics.Objectives) == 0 && GameManager.State.Tactics.MoneyReward == 0)
		{
			callback();
			return;
		}

		this.closeCallback = callback;
		base.Open();

		List<TacticsItems> rewards = new List<TacticsItems>();
		int money = GameManager.State.Tactics.MoneyReward;
		foreach (ObjectiveState i in GameManager.State.Tactics.Objectives)
		{
			// Objectives with the default contract, and failed objectives, give nothing.
			if (i.Contract == Contracts.Default || !i.IsSuccessful)
			{
				continue;
			}

			ContractRewardData reward = i.GetContractReward();
			money += reward.Money;
			foreach (ContractReward j in reward.Items)
			{
				// Each item is added once per unit; AddItem then folds repeats into one row, so a
				// Count of 3 gives a single row showing x3.
				for (int k = 0; k < j.Count; k++)
				{
					rewards.Add(j.Item);
				}
			}
		}

		if (money > 0)
		{
			AddMoneyItem(money);
		}

		// Sorting makes the item rows appear in item order.
		rewards.Sort();
		foreach (TacticsItems i in rewards)
		{
			AddItem(i);
		}

		// -1 makes Update resize the list on the next frame.
		lastPreferredHeight = -1;
	}

	protected override void Update()
	{
		float height = ItemsRoot.rect.height;
		if (height != lastPreferredHeight)
		{
			lastPreferredHeight = height;
			// Heights above 611 are clamped, and the rest of the list scrolls.
			ItemsLayout.preferredHeight = Mathf.Min(height, MaxItemsHeight);
			Scroll.verticalNormalizedPosition = 1f;
		}
	}

	private void AddItem(TacticsItems item)
	{
		foreach (TacticsRewardItem i in uiItems)
		{
			if (i.Item == item)
			{
				i.Count++;
				return;
			}
		}

		TacticsRewardItem uiItem = Instantiate(ItemTemplate);
		uiItem.transform.SetParent(ItemsRoot, false);

		uiItem.Initialize(item);
		uiItems.Add(uiItem);
	}

	private void AddMoneyItem(int moneyAmount)
	{
		TacticsRewardItem uiItem = Instantiate(ItemTemplate);
		uiItem.transform.SetParent(ItemsRoot, false);

		uiItem.Initialize(moneyAmount);
		uiItems.Add(uiItem);
	}

	private void ClearAll()
	{
		foreach (TacticsRewardItem uiItem in uiItems)
		{
			Destroy(uiItem.gameObject);
		}
		uiItems.Clear();
	}

	protected override void OnClose()
	{
		// The rows are destroyed before the callback runs.
		ClearAll();
		closeCallback?.Invoke();
	}
}
