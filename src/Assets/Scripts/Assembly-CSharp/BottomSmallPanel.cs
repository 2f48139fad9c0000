/*
 * Shows a compact status strip for the player's currently selected unit: bleed-out and stun
 * counters, injury icons, both weapons with their ammo, helmet and armor state, and inventory
 * icons. Update fades the whole strip in or out each frame depending on whether a unit is selected
 * and no blocking UI is up. When the selection changes, a coroutine fades the content out, refills
 * it and fades it back in. Initialize must run before any refresh, because UpdateInfo reads the
 * selected unit through the stored battle. Inventory icons are recycled through a pool instead of
 * being destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BottomSmallPanel : MonoBehaviour
{
	/// <summary>
	/// Stores the battle and subscribes to the player phase's action-finished event, so the strip
	/// is fully refreshed, inventory included, after every unit action.
	/// </summary>
	public void Initialize(Battle battle)
	{
		this.battle = battle;
		battle.PhaseController.PlayerPhase.UnitDoneHisAction += delegate (TacticsUnit unit)
		{
			this.UpdateInfo(false);
		};
	}

	/// <summary>
	/// Passing true rebuilds nothing in the inventory and only recolors the existing item icons, so
	/// a palette change keeps the icon layout.
	/// </summary>
	public void SetDynamicColor(Color normalColor, Color darkColor)
	{
		this.normalColor = normalColor;
		this.darkColor = darkColor;
		this.UpdateInfo(true);
	}

	public void ForceUpdate()
	{
		this.UpdateInfo(false);
	}

	/// <summary>
	/// The template is kept hidden because it only serves as the source for clones. The strip
	/// starts fully transparent so that Update fades it in.
	/// </summary>
	private void Awake()
	{
		this.ItemTemplate.gameObject.SetActive(false);
		this.CanvasGroup.alpha = 0f;
	}

	/// <summary>
	/// Resyncs after the object was disabled, since event-driven refreshes may have been missed
	/// meanwhile; the null check skips this before Initialize.
	/// </summary>
	private void OnEnable()
	{
		if (this.battle != null)
		{
			this.UpdateInfo(false);
		}
	}

	private void Update()
	{
		if (this.battle == null)
		{
			return;
		}
		Cop selectedUnit = this.battle.PhaseController.PlayerPhase.SelectedUnit;
		// At 4 alpha units per second, a full fade takes about 0.25 s. CanvasGroup clamps alpha to
		// 0..1, so the value stops changing at either end.
		if (selectedUnit == null || this.battle.Mission.GameEnded || this.battle.TacticsUI.RadialMenu.IsVisible || WindowManager.AnyWindowOpen || BaseTacticsCutscene.Playing || TacticsScreenUI.ForceUIOff)
		{
			this.CanvasGroup.alpha -= Time.unscaledDeltaTime * 4f;
		}
		else
		{
			this.CanvasGroup.alpha += Time.unscaledDeltaTime * 4f;
		}
		// Only a change of selection triggers the swap animation; deselecting just lets the outer
		// fade above hide the strip.
		if (selectedUnit != this.previousCop)
		{
			this.previousCop = selectedUnit;
			if (selectedUnit != null)
			{
				// Stopping any running transition first keeps two coroutines from fighting over
				// ContentCanvasGroup.alpha during rapid selection changes.
				base.StopAllCoroutines();
				base.StartCoroutine(this.UpdateInfoCoroutine());
			}
		}
	}

	/// <summary>
	/// Fades the content out, swaps in the new unit's data while it is invisible, then fades it in,
	/// so the old and new values never show mixed.
	/// </summary>
	private IEnumerator UpdateInfoCoroutine()
	{
		while (this.ContentCanvasGroup.alpha > 0f)
		{
			this.ContentCanvasGroup.alpha -= Time.unscaledDeltaTime * 4f;
			yield return null;
		}
		// The selection may have been cleared during the fade-out; the content is then left
		// transparent rather than filled.
		if (this.battle.PhaseController.PlayerPhase.SelectedUnit == null)
		{
			yield break;
		}
		this.UpdateInfo(false);
		while (this.ContentCanvasGroup.alpha < 1f)
		{
			this.ContentCanvasGroup.alpha += Time.unscaledDeltaTime * 4f;
			yield return null;
		}
		yield break;
	}

	private void UpdateInfo(bool onlyColorChange)
	{
		Cop selectedUnit = this.battle.PhaseController.PlayerPhase.SelectedUnit;
		if (selectedUnit == null)
		{
			return;
		}
		// A dead unit shows 0 on the bleed counter. The dark color marks a living unit that is not
		// bleeding.
		this.StatusIcons[0].Show((!selectedUnit.IsDead) ? selectedUnit.BloodlossTurnsTillDeath : 0, (selectedUnit.BloodlossTurnsTillDeath <= 0 && !selectedUnit.IsDead) ? this.darkColor : this.normalColor);
		this.StatusIcons[1].Show(selectedUnit.StunnedTurns, (selectedUnit.StunnedTurns <= 0) ? this.darkColor : this.normalColor);
		this.HandInjury.color = this.normalColor;
		this.HandInjury.gameObject.SetActive(selectedUnit.Injury == InjuryBodyParts.Hand);
		this.LegInjury.color = this.normalColor;
		this.LegInjury.gameObject.SetActive(selectedUnit.Injury == InjuryBodyParts.Leg);
		this.TorsoInjury.color = this.normalColor;
		this.TorsoInjury.gameObject.SetActive(selectedUnit.Injury == InjuryBodyParts.Torso);
		this.GunIcon.enabled = (selectedUnit.SmallWeapon.WeaponType > WeaponTypes.EmptyHanded);
		this.GunBullets.enabled = (selectedUnit.SmallWeapon.WeaponType > WeaponTypes.EmptyHanded);
		if (selectedUnit.SmallWeapon.WeaponType > WeaponTypes.EmptyHanded)
		{
			this.GunIcon.sprite = selectedUnit.SmallWeapon.Item.Icon;
		}
		// The weapon currently in hand is drawn in white and the other one in the dynamic color,
		// which marks which one is active.
		this.GunIcon.color = ((selectedUnit.ActiveWeapon != selectedUnit.SmallWeapon) ? this.normalColor : Color.white);
		this.GunBullets.color = ((selectedUnit.ActiveWeapon != selectedUnit.SmallWeapon) ? this.normalColor : Color.white);
		// The cached count starts at -1, so the first refresh always writes the text. Later
		// refreshes format a new string only when the ammo count actually changed.
		if (this.smallGunBullets != selectedUnit.NumBulletsInSmallWeapon)
		{
			this.smallGunBullets = selectedUnit.NumBulletsInSmallWeapon;
			this.GunBullets.text = this.smallGunBullets.ToString();
		}
		this.BigGunIcon.enabled = (selectedUnit.BigWeapon.WeaponType > WeaponTypes.EmptyHanded);
		this.BigGunBullets.enabled = (selectedUnit.BigWeapon.WeaponType > WeaponTypes.EmptyHanded);
		this.BigGunBullets.color = this.normalColor;
		if (selectedUnit.BigWeapon.WeaponType > WeaponTypes.EmptyHanded)
		{
			this.BigGunIcon.sprite = selectedUnit.BigWeapon.Item.Icon;
		}
		this.BigGunIcon.color = ((selectedUnit.ActiveWeapon != selectedUnit.BigWeapon) ? this.normalColor : Color.white);
		this.BigGunBullets.color = ((selectedUnit.ActiveWeapon != selectedUnit.BigWeapon) ? this.normalColor : Color.white);
		if (this.bigGunBullets != selectedUnit.NumBulletsInBigWeapon)
		{
			this.bigGunBullets = selectedUnit.NumBulletsInBigWeapon;
			this.BigGunBullets.text = this.bigGunBullets.ToString();
		}
		this.Helmet.color = (selectedUnit.HasHelmet ? this.normalColor : this.darkColor);
		this.Armor.color = ((selectedUnit.BodyArmorPoints <= 0) ? this.darkColor : this.normalColor);
		// DamagedArmor appears only when the unit has body armor with exactly 1 point. For
		// example, 2 points, 0 points or no armor all give NormalArmor.
		this.Armor.sprite = (((!selectedUnit.HasBodyArmor || selectedUnit.BodyArmorPoints == 2) ? this.NormalArmor : ((selectedUnit.BodyArmorPoints != 1) ? this.NormalArmor : this.DamagedArmor)));
		this.Bar.color = this.normalColor;
		this.Tooltip.color = this.normalColor;
		if (onlyColorChange)
		{
			for (int i = 0; i < this.items.Count; i++)
			{
				this.items[i].SetColor(this.normalColor);
			}
		}
		else
		{
			this.AddInventoryIcons(selectedUnit);
		}
	}

	/// <summary>
	/// Firearms and armor are left out because they already have dedicated icons above. Special
	/// items go under SpecialsRoot and everything else under InventoryRoot.
	/// </summary>
	private void AddInventoryIcons(Cop cop)
	{
		this.ClearIcons();
		for (int i = 0; i < cop.Items.Count; i++)
		{
			TacticsItem tacticsItem = cop.Items[i];
			if (!tacticsItem.Item.IsFirearm() && !tacticsItem.Item.IsArmor())
			{
				this.AddItem((!tacticsItem.Item.IsSpecialItem()) ? this.InventoryRoot : this.SpecialsRoot, tacticsItem);
			}
		}
	}

	private void AddItem(Transform root, TacticsItem item)
	{
		TradeableItem tradeableItem;
		// Stackable items of an item type already shown only increase that icon's count. For
		// example, three identical stackable items give one icon with count 3.
		if (item.Item.IsStackable() && this.itemsAdded.TryGetValue(item.Item, out tradeableItem))
		{
			TradeableItem tradeableItem2 = tradeableItem;
			int count = tradeableItem2.Count;
			tradeableItem2.Count = count + 1;
		}
		else
		{
			// Reuses a hidden icon from the pool when one is available and clones the template
			// only when it yields none.
			TradeableItem tradeableItem3 = this.pool.PopItem<TradeableItem>();
			if (tradeableItem3 == null)
			{
				tradeableItem3 = UnityEngine.Object.Instantiate<TradeableItem>(this.ItemTemplate);
			}
			tradeableItem3.transform.SetParent(root, false);
			// Moving the icon to the end keeps icons in the order of the unit's item list, even
			// for recycled ones.
			tradeableItem3.transform.SetAsLastSibling();
			tradeableItem3.Initialize(item);
			tradeableItem3.gameObject.SetActive(true);
			tradeableItem3.SetColor(this.normalColor);
			this.items.Add(tradeableItem3);
			this.itemsAdded[item.Item] = tradeableItem3;
		}
	}

	/// <summary>
	/// Icons are deactivated and moved to the pool rather than destroyed. The lookup is cleared so
	/// that stacking starts fresh for the next unit.
	/// </summary>
	private void ClearIcons()
	{
		for (int i = 0; i < this.items.Count; i++)
		{
			this.items[i].gameObject.SetActive(false);
		}
		this.pool.AddRange(this.items);
		this.items.Clear();
		this.itemsAdded.Clear();
	}

	[SerializeField]
	private CanvasGroup CanvasGroup;

	[SerializeField]
	private CanvasGroup ContentCanvasGroup;

	[SerializeField]
	private Image GunIcon;

	[SerializeField]
	private TextMeshProUGUI GunBullets;

	[SerializeField]
	private Image BigGunIcon;

	[SerializeField]
	private TextMeshProUGUI BigGunBullets;

	[SerializeField]
	private Transform InventoryRoot;

	[SerializeField]
	private Transform SpecialsRoot;

	[SerializeField]
	private TradeableItem ItemTemplate;

	[SerializeField]
	private Image Helmet;

	[SerializeField]
	private Image Armor;

	[SerializeField]
	private Sprite NormalArmor;

	[SerializeField]
	private Sprite DamagedArmor;

	[SerializeField]
	private UnitStatusIcon[] StatusIcons;

	[SerializeField]
	private Image HandInjury;

	[SerializeField]
	private Image LegInjury;

	[SerializeField]
	private Image TorsoInjury;

	[SerializeField]
	private Image Bar;

	[SerializeField]
	private Image Tooltip;

	private Battle battle;

	private Color normalColor;

	private Color darkColor;

	/// <summary>
	/// Last ammo counts written to the labels, used to skip redundant text updates.
	/// </summary>
	private int smallGunBullets = -1;

	private int bigGunBullets = -1;

	/// <summary>
	/// Maps an item type to its shown icon so that stackable duplicates can be merged during one
	/// rebuild.
	/// </summary>
	private Dictionary<TacticsItems, TradeableItem> itemsAdded = new Dictionary<TacticsItems, TradeableItem>();

	private List<TradeableItem> items = new List<TradeableItem>();

	private List<TradeableItem> pool = new List<TradeableItem>();

	/// <summary>
	/// Selection seen on the previous frame, used to detect changes in Update.
	/// </summary>
	private Cop previousCop;
}
