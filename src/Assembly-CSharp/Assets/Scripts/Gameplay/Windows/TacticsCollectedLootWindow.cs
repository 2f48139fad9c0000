/*
 * Shows the collected loot grouped by id, with a total sale price, and lets the player sell all of
 * it. Show sorts the loot so equal ids sit together and builds one row for each run. SellAll pays
 * out the total and empties the list. Closing without selling moves the loot into the player's
 * stored loot. With no loot, the window is skipped and the callback runs at once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CollectedLootItem : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI Title;
	[SerializeField]
	private TextMeshProUGUI PriceText;
	[SerializeField]
	private TextMeshProUGUI CountText;

	public int Price { get; private set; }

	public void Initialize(string lootId, int price, int count)
	{
		Title.text = LootDatabase.GetName(lootId);
		PriceText.text = GameUtilities.FormatMoney(price);
		// The price text shows the unit price, while Price stores price times count; a count of 1
		// shows no count text.
		CountText.text = count <= 1 ? "" : "x" + count;
		Price = price * count;
	}
}

public class StreetCredItem : MonoBehaviour
{
	[SerializeField]
	private Image Background;
	[SerializeField]
	private TextMeshProUGUI Text;
	[SerializeField]
	private TextMeshProUGUI Points;
	[SerializeField]
	private Color PositiveColor = Color.blue;
	[SerializeField]
	private Color NegativeColor = Color.red;

	public void Initialize(string text, int points)
	{
		Text.text = text;
		// Zero shows as "0" in the positive colour; only values above zero get a "+".
		Points.text = points > 0 ? "+" + points : points.ToString();
		Background.color = points >= 0 ? PositiveColor : NegativeColor;
	}
}

public class TacticsCollectedLootWindow : BaseWindowSingleton<TacticsCollectedLootWindow>
{
	[SerializeField]
	private Transform ItemGrid;
	[SerializeField]
	private CollectedLootItem ItemTemplate;
	[SerializeField]
	private TMPro.TextMeshProUGUI TotalPriceText;
	[SerializeField]
	private ScrollRect Scroll;

	private System.Action closeCallback;
	private List<CollectedLootItem> items = new List<CollectedLootItem>();
	private int totalPrice;
 
	public void Show(System.Action callback)
	{
		if (GameManager.State.Tactics.CollectedLoot.Count == 0) // autoskip the loot window if there are not any loot
		{
			callback();
			return;
		}

		this.closeCallback = callback;
		base.Open();
		GameManager.State.Tactics.CollectedLoot.Sort();

		totalPrice = 0;
		int count = 0;
		string prevId = "";
		// Run-length grouping: for a, a, b, the second a raises count to 2, b adds the row (a, 2),
		// and the check after the loop adds (b, 1).
		foreach (string i in GameManager.State.Tactics.CollectedLoot)
		{
			if (i == prevId)
			{
				count++;
			}
			else if(count > 0)
			{
				totalPrice += AddItem(prevId, count);
				count = 1;
			}
			else
			{
				count = 1;
			}

			prevId = i;
		}
		if (count > 0)
		{
			totalPrice += AddItem(prevId, count);
		}

		TotalPriceText.text = GameUtilities.FormatMoney(totalPrice);
		Scroll.verticalNormalizedPosition = 1f;
	}

	protected override void OnOpen()
	{
		Scroll.verticalNormalizedPosition = 1f;
	}

	public void SellAll()
	{
		SoundEffectManager.PlaySound("SpendMoney", true, true);
		GameManager.State.Money += totalPrice;
		// Emptying the list here means OnClose moves nothing into stored loot.
		GameManager.State.Tactics.CollectedLoot.Clear();
		// Sales at or above the threshold open the money share window and close this window after
		// the player chooses.
		if (totalPrice >= GameParametersDatabase.Instance.MoneyShareThreshold)
		{
			BaseWindowSingleton<MoneyShareWindow>.Instance.Show(totalPrice, (int choice) => { Close(); });
		}
		else
		{
			Close();
		}
	}

	protected override void OnClose()
	{
		foreach (CollectedLootItem i in items)
		{
			Destroy(i.gameObject);
		}
		items.Clear();

		GameManager.State.Loot.AddRange(GameManager.State.Tactics.CollectedLoot);
		GameManager.State.Tactics.CollectedLoot.Clear();
		closeCallback();
	}

	private int AddItem(string id, int count)
	{
		LootData data = LootDatabase.Instance[id];
		if (data == null)
		{
			Debug.LogError("There is no loot with this ID in DB: " + id);
			// An unknown id is logged, gets no row and adds nothing to the total.
			return 0;
		}

		CollectedLootItem item = Instantiate(ItemTemplate, ItemGrid);
		item.gameObject.SetActive(true);
		item.Initialize(id, data.SellPrice, count);

		items.Add(item);

		return data.SellPrice * count;
	}
}
