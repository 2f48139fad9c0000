/*
 * Fills the large info card for one unit in a single Fill call. It shows status counters,
 * injuries, stat pips, skills, regular inventory slots and special item slots. Colors follow the
 * battle's alarm state: a bright color for active or present things and a dark variant for absent
 * ones. Regular items are packed into a fixed set of slots, where stackables merge into one slot
 * and anything past capacity is not shown. Special items are listed separately in their own slots.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public class CopInfoUI : MonoBehaviour
{
	public void Fill(Cop cop)
	{
		// The bright color and its dark partner are both picked from the alarm state, so the whole
		// card switches palette together.
		Color color = (!cop.Battle.PhaseController.AlarmIsRaised) ? TacticsDatabase.Instance.NormalColor : TacticsDatabase.Instance.AlarmColor;
		Color color2 = (!cop.Battle.PhaseController.AlarmIsRaised) ? TacticsDatabase.Instance.NormalColorDark : TacticsDatabase.Instance.AlarmColorDark;
		this.Bar.color = color;
		this.GunInfo.UpdateInfo(cop);
		this.StatusIcons[0].Show((!cop.IsDead) ? cop.BloodlossTurnsTillDeath : 0, (cop.BloodlossTurnsTillDeath <= 0 && !cop.IsDead) ? color2 : color);
		this.StatusIcons[1].Show(cop.StunnedTurns, (cop.StunnedTurns <= 0) ? color2 : color);
		// Unlike the small panel, all three injury icons stay visible and only the injured body
		// part gets the bright color.
		this.HandInjury.color = ((cop.Injury != InjuryBodyParts.Hand) ? color2 : color);
		this.LegInjury.color = ((cop.Injury != InjuryBodyParts.Leg) ? color2 : color);
		this.TorsoInjury.color = ((cop.Injury != InjuryBodyParts.Torso) ? color2 : color);
		this.Helmet.color = (cop.HasHelmet ? color : color2);
		this.Armor.color = ((cop.BodyArmorPoints <= 0) ? color2 : color);
		this.Armor.sprite = (((!cop.HasBodyArmor || cop.BodyArmorPoints == 2) ? this.NormalArmor : ((cop.BodyArmorPoints != 1) ? this.NormalArmor : this.DamagedArmor)));
		// Each stat has three pips, and pip i is lit when i is below the stat value. For example,
		// Strength 2 lights pips 0 and 1 and greys out pip 2.
		for (int i = 0; i < 3; i++)
		{
			this.Strength[i].color = (((i >= cop.EmployeeData.Stats.Strength) ? this.SkillEmptyColor : color));
		}
		for (int j = 0; j < 3; j++)
		{
			this.Speed[j].color = (((j >= cop.EmployeeData.Stats.Speed) ? this.SkillEmptyColor : color));
		}
		for (int k = 0; k < 3; k++)
		{
			this.Shooting[k].color = (((k >= cop.EmployeeData.Stats.Shooting) ? this.SkillEmptyColor : color));
		}
		// The perk slot index is cast directly to the skill enum, so slot order must match the
		// enum's order.
		for (int l = 0; l < this.Perks.Length; l++)
		{
			TacticsSkills tacticsSkills = (TacticsSkills)l;
			bool hasSkill = cop.EmployeeData.Stats.Skills.Contains(tacticsSkills);
			Color color3 = (!hasSkill) ? color2 : color;
			this.Perks[l].Initialize(tacticsSkills, color3, hasSkill);
		}
		TradeableItem[] items = this.Items;
		for (int m = 0; m < items.Length; m++)
		{
			items[m].Clear();
		}
		int slotCount = this.Items.Length;
		// Without the extra-inventory purchase, slots 3 to 5 are shown locked and only the first
		// three take items. This needs Items to hold at least six entries.
		if (!GameManager.State.Inventory.BoughtExtraInventory)
		{
			for (int n = 3; n < 6; n++)
			{
				this.Items[n].Lock();
			}
			slotCount = 3;
		}
		int nextSlot = 0;
		foreach (TacticsItem tacticsItem in cop.Items)
		{
			if (!tacticsItem.Item.IsArmor() && !tacticsItem.Item.IsSpecialItem())
			{
				if (!tacticsItem.Item.IsFirearm())
				{
					if (tacticsItem.Item.IsStackable())
					{
						// Looks for a slot that already shows the same item type. For example, a
						// second identical stackable item raises that slot's count instead of
						// using a new slot.
						int stackSlot = -1;
						for (int slot = 0; slot < slotCount; slot++)
						{
							if (this.Items[slot].Item != null && this.Items[slot].Item.Item == tacticsItem.Item)
							{
								stackSlot = slot;
								break;
							}
						}
						if (stackSlot != -1)
						{
							TradeableItem tradeableItem = this.Items[stackSlot];
							int count = tradeableItem.Count;
							tradeableItem.Count = count + 1;
						}
						else if (nextSlot < slotCount)
						{
							this.Items[nextSlot].Initialize(tacticsItem);
							this.Items[nextSlot].SetColor(color);
							nextSlot++;
						}
					}
					else if (nextSlot < slotCount)
					{
						this.Items[nextSlot].Initialize(tacticsItem);
						this.Items[nextSlot].SetColor(color);
						nextSlot++;
					}
				}
			}
		}
		TradeableItem[] specialItems = this.SpecialItems;
		for (int specialSlot = 0; specialSlot < specialItems.Length; specialSlot++)
		{
			specialItems[specialSlot].Clear();
		}
		// The slot cursor is reset because special items fill their own separate array, in the
		// order they appear in the unit's item list.
		nextSlot = 0;
		foreach (TacticsItem tacticsItem2 in cop.Items)
		{
			if (tacticsItem2.Item.IsSpecialItem() && nextSlot < this.SpecialItems.Length)
			{
				this.SpecialItems[nextSlot].Initialize(tacticsItem2);
				this.SpecialItems[nextSlot].SetColor(color);
				nextSlot++;
			}
		}
	}

	[SerializeField]
	private Image Bar;

	[SerializeField]
	private UnitGunInfo GunInfo;

	[SerializeField]
	private UnitStatusIcon[] StatusIcons;

	[SerializeField]
	private Image HandInjury;

	[SerializeField]
	private Image LegInjury;

	[SerializeField]
	private Image TorsoInjury;

	[SerializeField]
	private BottomPanelSkillItem[] Perks;

	[SerializeField]
	private TradeableItem[] Items;

	[SerializeField]
	private TradeableItem[] SpecialItems;

	[SerializeField]
	private Image Helmet;

	[SerializeField]
	private Image Armor;

	[SerializeField]
	private Sprite NormalArmor;

	[SerializeField]
	private Sprite DamagedArmor;

	[SerializeField]
	private Image[] Strength;

	[SerializeField]
	private Image[] Speed;

	[SerializeField]
	private Image[] Shooting;

	[SerializeField]
	private Color SkillEmptyColor = Color.gray;
}
