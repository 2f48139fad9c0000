/*
 * A selectable shop card that stands for one of three things: a loot id, a TacticsItem, or the
 * extra-inventory slot. Each initializer clears the other two identities, fills the image and
 * title, makes the card interactable and visible, then calls UpdatePrice. The Price setter writes
 * the result straight into the price label. Selection changes go to the callback the panel passed
 * in, and CompareTo gives the grid its sort order.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShopItem : AnimatedGridItem, IComparable, IComparable<ShopItem>
{
	[SerializeField]
	private TextMeshProUGUI Title;

	[SerializeField]
	private TextMeshProUGUI PriceText;

	[SerializeField]
	private Image Image;

	private int price;

	private Action onSelectionChanged;

	/// <summary>
	/// The extra-inventory card takes two cells, which the grid turns into a double-width card.
	/// </summary>
	public override int NumCells => IsExtraInventory ? 2 : 1;

	public string LootId
	{
		get;
		private set;
	}

	public TacticsItem Item
	{
		get;
		private set;
	}

	public bool IsExtraInventory
	{
		get;
		set;
	}

	public int Price
	{
		get
		{
			return price;
		}
		set
		{
			price = value;
			PriceText.text = GameUtilities.FormatMoney(price);
		}
	}

	public virtual void Initialize(string lootId, Action onSelectionChanged)
	{
		this.onSelectionChanged = onSelectionChanged;
		LootId = lootId;
		Item = null;
		IsExtraInventory = false;
		Image.sprite = LootDatabase.GetImage(lootId);
		Title.text = TextDatabase.Localize(lootId + "_NAME");
		Interactable = true;
		IsVisible = true;
		UpdatePrice();
	}

	public virtual void Initialize(TacticsItem item, Action onSelectionChanged)
	{
		this.onSelectionChanged = onSelectionChanged;
		Item = item;
		LootId = null;
		IsExtraInventory = false;
		// Whether this card is a ShopBuyItem is passed to GetBigImage, and the same test picks buy
		// or sell pricing in UpdatePrice.
		Image.sprite = TacticsItemsExtensions.GetBigImage(item.Item, this is ShopBuyItem);
		Title.text = TacticsItemsExtensions.GetName(item.Item);
		Interactable = true;
		IsVisible = true;
		UpdatePrice();
	}

	public void InitializeExtraInventory(Action onSelectionChanged)
	{
		this.onSelectionChanged = onSelectionChanged;
		Item = null;
		LootId = null;
		IsExtraInventory = true;
		Image.sprite = GameAssetBundleManager.Load<Sprite>(AssetCategory.Loots, "ExtraInventory");
		Title.text = TextDatabase.Localize("ExtraInventory_NAME");
		Interactable = true;
		IsVisible = true;
		UpdatePrice();
	}

	/// <summary>
	/// The branch order matters: IsExtraInventory wins over Item, and a card with neither is priced
	/// by LootId. Item prices depend on StreetCred, so this has to run again when StreetCred
	/// changes.
	/// </summary>
	public void UpdatePrice()
	{
		if (IsExtraInventory)
		{
			Price = GameManager.State.Shop.GetBuyPrice(GameParametersDatabase.Instance.ExtraInventory);
		}
		else if (Item != null)
		{
			Price = ((!(this is ShopBuyItem)) ? TacticsItemsExtensions.GetSellPrice(Item.Item, GameManager.State.StreetCred) : TacticsItemsExtensions.GetBuyPrice(Item.Item, GameManager.State.StreetCred));
		}
		else
		{
			Price = LootDatabase.Instance.GetSellPrice(LootId);
		}
	}

	protected override void OnSelectionChanged()
	{
		onSelectionChanged();
	}

	/// <summary>
	/// Extra-inventory cards sort before all others, because false.CompareTo(true) is -1 when only
	/// this card is the extender; two extenders compare equal. Item cards are then ordered by
	/// GetOrder and loot cards by LootId. A non-ShopItem argument counts as equal.
	/// </summary>
	public int CompareTo(object obj)
	{
		if (!(obj is ShopItem))
		{
			return 0;
		}
		ShopItem shopItem = obj as ShopItem;
		if (IsExtraInventory || shopItem.IsExtraInventory)
		{
			return shopItem.IsExtraInventory.CompareTo(IsExtraInventory);
		}
		if (Item != null)
		{
			return TacticsItemsExtensions.GetOrder(Item.Item).CompareTo(TacticsItemsExtensions.GetOrder(shopItem.Item.Item));
		}
		return LootId.CompareTo(shopItem.LootId);
	}

	int IComparable<ShopItem>.CompareTo(ShopItem otherShopItem)
	{
		if (IsExtraInventory || otherShopItem.IsExtraInventory)
		{
			return otherShopItem.IsExtraInventory.CompareTo(IsExtraInventory);
		}
		if (Item != null)
		{
			return TacticsItemsExtensions.GetOrder(Item.Item).CompareTo(TacticsItemsExtensions.GetOrder(otherShopItem.Item.Item));
		}
		return LootId.CompareTo(otherShopItem.LootId);
	}
}
