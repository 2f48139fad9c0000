/*
 * Decides which battlefield objects get outlines and clickable action pins for the selected cop,
 * and which object under the cursor gets a highlight. UpdateForCop is the main entry: it drops the
 * cursor highlight, skips work when nothing relevant changed, otherwise calls Clear and then
 * MarkInteractiveObjects. MarkInteractiveObjects walks each object category, storing outlines
 * through SetOutline in the outlines dictionary and adding pins through the DoPinFor methods.
 * Every pin gets three callbacks: hover copies the matching action's cost into ActionPointToSpend,
 * leave resets it to zero, and click runs the action through the input manager.
 * HighlightObjectOnCursor uses HighlightObject, which hides a stored outline while a stronger
 * highlight is shown and resets the change cache so the next UpdateForCop rebuilds. Initialize
 * must run first because every method dereferences battle.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InteractiveObjectManager : MonoBehaviour
{
	/// <summary>
	/// Set by Initialize; every other method reads it without a null check.
	/// </summary>
	private Battle battle;

	/// <summary>
	/// The next three fields and previousActionPoints form the cache that UpdateForCop compares
	/// against to skip rebuilding pins and outlines.
	/// </summary>
	private Cop previousCop;

	private TutorialAction previousTutorialAction;

	private bool wasExecutingAction;

	/// <summary>
	/// Clear removes each entry of addedMarkers from this marker and then drops the reference.
	/// </summary>
	private UnitMarker marker;

	/// <summary>
	/// Outline created by HighlightObject for the object under the cursor; null when nothing is
	/// highlighted.
	/// </summary>
	private OutlineEffect highlightOutline;

	/// <summary>
	/// Regular outline from outlines that HighlightObject hid because its object is now
	/// highlighted; UpdateForCop shows it again, ClearAllOutlines clears it.
	/// </summary>
	private OutlineEffect hiddenOutline;

	/// <summary>
	/// When false, UpdateForCop returns at once and leaves the current outlines and pins untouched.
	/// </summary>
	public bool IsVisible { get; set; }

	public void Initialize(Battle battle)
	{
		this.battle = battle;
		IsVisible = true;
	}

	/// <summary>
	/// Returns the object under the cursor that the current input mode can act on, after outlining
	/// it, or null. Modes are tested in a fixed order: grenade throw, carry area while picking up,
	/// trading area, clip-throw target, sniper control, then the default. The overlay info panel is
	/// updated before any mode check, so it follows the cell's content even in modes that highlight
	/// nothing.
	/// </summary>
	public TacticsObject HighlightObjectOnCursor(CellData selectedCell)
	{
		Cop selectedUnit = battle.PhaseController.PlayerPhase.SelectedUnit;
		// With no cell or no selected unit there is nothing to compare against, so all automatic
		// outlines and the overlay are cleared.
		if (selectedCell == null || selectedUnit == null)
		{
			OutlineEffectManager.ClearAllAutoOutlines();
			battle.TacticsUI.UnitOverlayInfo.Hide();
			return null;
		}
		TacticsObject objectInCell = battle.Battleground.GetObjectInCell(selectedCell.PositionX, selectedCell.PositionY);
		if (objectInCell != null)
		{
			battle.TacticsUI.UnitOverlayInfo.Show(objectInCell);
		}
		else
		{
			battle.TacticsUI.UnitOverlayInfo.Hide();
		}
		// While aiming a grenade the overlay still shows, but no object is outlined.
		if (battle.InputManager.IsThrowingGrenade)
		{
			ClearAllOutlines();
			return null;
		}
		// Carry-area and trading modes highlight in green only objects that Battleground reports
		// reachable from the selected unit's cell.
		if (battle.InputManager.IsChoosingCarryArea && battle.InputManager.PickingUp)
		{
			if (!(objectInCell != null) || !battle.Battleground.CanPickup(selectedUnit.GridX, selectedUnit.GridY, selectedCell.PositionX, selectedCell.PositionY))
			{
				ClearAllOutlines();
				return null;
			}
			HighlightObject(objectInCell.gameObject, null, Color.green);
			return objectInCell;
		}
		else if (battle.InputManager.IsChoosingTradingArea)
		{
			if (!(objectInCell != null) || !battle.Battleground.CanTrade(selectedUnit.GridX, selectedUnit.GridY, selectedCell.PositionX, selectedCell.PositionY))
			{
				ClearAllOutlines();
				return null;
			}
			HighlightObject(objectInCell.gameObject, null, Color.green);
			return objectInCell;
		}
		else
		{
			// Only another cop that can receive a thrown clip from the selected unit qualifies.
			if (battle.InputManager.PickingThrowClipTarget)
			{
				Cop cop = objectInCell as Cop;
				Cop cop2 = cop;
				if (cop != null && battle.Battleground.CanThrowClipTo(selectedUnit, cop2))
				{
					HighlightObject(objectInCell.gameObject, null, Color.green);
					return objectInCell;
				}
				ClearAllOutlines();
				return null;
			}
			else
			{
				// Under sniper control any living, visible enemy is highlighted in its own outline
				// color; no range check is made here.
				if (battle.InputManager.SniperControl.IsControlling)
				{
					Enemy enemy = objectInCell as Enemy;
					if (enemy != null && !enemy.IsDead && enemy.IsVisible)
					{
						HighlightObject(enemy.gameObject, null, enemy.OutlineColor);
						return objectInCell;
					}
					ClearAllOutlines();
					return null;
				}
				else
				{
					// Default mode: a cop that can still act is highlighted white together with
					// what it carries; an enemy only if alive, visible and shootable within
					// CurrentInteractionRange. Unlike the other modes, a miss here returns null
					// without calling ClearAllOutlines.
					Cop cop3;
					if ((cop3 = (objectInCell as Cop)) != null)
					{
						if (cop3.CanExecuteActions)
						{
							HighlightObject(cop3.gameObject, cop3.CarryingGameObject, Color.white);
							return objectInCell;
						}
					}
					else
					{
						Enemy enemy2 = objectInCell as Enemy;
						Enemy enemy3 = enemy2;
						if (enemy2 != null && !enemy3.IsDead && enemy3.IsVisible && battle.Battleground.CanShoot(selectedUnit, enemy3, selectedUnit.CurrentInteractionRange, false))
						{
							HighlightObject(enemy3.gameObject, null, Color.white);
							return objectInCell;
						}
					}
					return null;
				}
			}
		}
	}

	/// <summary>
	/// Asks each stored outline to refresh its renderers without adding or removing entries.
	/// </summary>
	public void UpdateOutlinesForCop()
	{
		foreach (KeyValuePair<GameObject, OutlineEffect> keyValuePair in outlines)
		{
			keyValuePair.Value.UpdateRenderers();
		}
	}

	/// <summary>
	/// Rebuilds outlines and pins for cop. The cursor highlight is always dropped first and the
	/// hidden outline restored, even for a null cop, which then returns with the old pins left in
	/// place. forced bypasses the change cache.
	/// </summary>
	public void UpdateForCop(Cop cop, bool forced = false)
	{
		if (!IsVisible)
		{
			return;
		}
		if (highlightOutline != null)
		{
			highlightOutline.ClearOutline();
		}
		highlightOutline = null;
		if (hiddenOutline != null)
		{
			hiddenOutline.Show();
		}
		hiddenOutline = null;
		if (cop == null)
		{
			return;
		}
		// Cache check: same cop, same action points, same tutorial action and same executing state
		// means nothing to redo. Example: after the cop spends 2 of 6 points, ActionPoints becomes
		// 4, differs from the cached 6, and the rebuild runs.
		if (cop == previousCop && cop.ActionPoints == previousActionPoints && previousTutorialAction == battle.InputManager.ExecutingTutorialAction && !forced && (cop == null || cop.IsExecutingAction == wasExecutingAction))
		{
			return;
		}
		previousCop = cop;
		previousActionPoints = cop.ActionPoints;
		previousTutorialAction = battle.InputManager.ExecutingTutorialAction;
		wasExecutingAction = (cop != null && cop.IsExecutingAction);
		// Clear must run before marking, because SetOutline ignores objects already in outlines
		// and pins would otherwise accumulate.
		Clear();
		if (!battle.InputManager.IsDoingAreaAction)
		{
			MarkInteractiveObjects(cop);
		}
	}

	/// <summary>
	/// Outlines and pins every interactive object category for cop, then sorts the pins. Because
	/// SetOutline keeps the first color set for an object, the order of the categories below
	/// decides which color wins when an object appears in two of them.
	/// </summary>
	private void MarkInteractiveObjects(Cop cop)
	{
		// Outlines are drawn even when canAct is false; only pins, which trigger actions, need it.
		// The caller already checks IsDoingAreaAction, so here it mainly depends on whether the
		// cop is mid-action.
		bool canAct = !battle.InputManager.IsDoingAreaAction && !cop.IsExecutingAction;
		// The back door of the cop's own cell is outlined in the interactive color only if it can
		// be opened from that cell.
		TacticsDoor backDoorForUnit = battle.Battleground.GetBackDoorForUnit(cop.GridX, cop.GridY);
		if (backDoorForUnit != null)
		{
			Color outlineColor = backDoorForUnit.CanBeOpened(cop.GridX, cop.GridY) ? InteractiveColor : NonInteractiveColor;
			SetOutline(backDoorForUnit.gameObject, null, outlineColor);
		}
		// Light switches and camera feeds on the cop's own cell get an outline but no pin.
		CellData cellBy2DCoords = battle.grid.GetCellBy2DCoords(cop.GridX, cop.GridY);
		if (cellBy2DCoords.Content == CellContent.LightSwitch)
		{
			SetOutline(battle.StartData.GetLightSwitchData(cellBy2DCoords).ObjectInScene, null, InteractiveColor);
		}
		if (cellBy2DCoords.Content == CellContent.CameraFeed)
		{
			SetOutline(battle.StartData.GetCameraFeedData(cellBy2DCoords).ObjectInScene, null, InteractiveColor);
		}
		// Bombs count only while undefused, visible and not hidden under a shown roof.
		for (int i = 0; i < battle.Battleground.Bombs.Count; i++)
		{
			TacticsBomb tacticsBomb = battle.Battleground.Bombs[i];
			if (!tacticsBomb.IsDefused && tacticsBomb.IsVisible && ShouldBeDisplayedUnderRoof(tacticsBomb.Cell))
			{
				SetOutline(tacticsBomb.gameObject, null, InteractiveColor);
				if (canAct)
				{
					DoPinForBomb(cop, tacticsBomb);
				}
			}
		}
		// A usable switch gets a pin even when not visible; its outline also needs visibility, a
		// scene object and either importance or distance under 25 units.
		foreach (TacticsSwitch tacticsSwitch in battle.Battleground.Switches)
		{
			if (tacticsSwitch.CanBeUsed && ShouldBeDisplayedUnderRoof(tacticsSwitch.Cell))
			{
				if (tacticsSwitch.IsVisible && tacticsSwitch.Data.SwitchObject != null && (tacticsSwitch.Data.IsImportant || IsCloseForOutline(tacticsSwitch.Data.SwitchObject, cop)))
				{
					SetOutline(tacticsSwitch.Data.SwitchObject, null, InteractiveColor);
				}
				if (canAct)
				{
					DoPinForSwitch(cop, tacticsSwitch);
				}
			}
		}
		// IsCarrying does not change inside the loop, so the break means a carrying cop gets no
		// lootable outlines or pins at all.
		List<TacticsLootable> lootables = battle.Battleground.Lootables;
		for (int j = 0; j < lootables.Count; j++)
		{
			if (cop.IsCarrying)
			{
				break;
			}
			TacticsLootable tacticsLootable = lootables[j];
			if (!tacticsLootable.IsLooted && ShouldBeDisplayedUnderRoof(tacticsLootable.Cell))
			{
				// The spotted flag and callout are raised before the visibility test, for each
				// lootable whose ShouldGetACallout is true.
				if (tacticsLootable.ShouldGetACallout)
				{
					tacticsLootable.HasBeenSpotted = true;
					TacticsCallOuts.LootSpotted(cop);
				}
				if (tacticsLootable.Data.IsImportant || tacticsLootable.IsVisible)
				{
					if (tacticsLootable.Data.IsImportant || IsCloseForOutline(tacticsLootable.Data.LootableObject, cop))
					{
						SetOutline(tacticsLootable.Data.LootableObject, null, InteractiveColor);
					}
					if (canAct)
					{
						DoPinForLootable(cop, tacticsLootable);
					}
				}
			}
		}
		// First pass: closed doors and windows outside the cop's extended interaction range are
		// outlined only when their edge is visible, the cop stands at that edge's greatest height
		// and within 25 units; they get no pin.
		List<GameObject> interactiveDoorsWindowsForUnitExtendedRange = battle.Battleground.GetInteractiveDoorsWindowsForUnitExtendedRange(cop.GridX, cop.GridY);
		List<GameObject> allClosedDoorsAndWindows = battle.Battleground.GetAllClosedDoorsAndWindows();
		for (int k = 0; k < allClosedDoorsAndWindows.Count; k++)
		{
			GameObject gameObject = allClosedDoorsAndWindows[k];
			if (!interactiveDoorsWindowsForUnitExtendedRange.Contains(gameObject))
			{
				TacticsDoor component = gameObject.GetComponent<TacticsDoor>();
				TacticsDoorWindow tacticsWindow = gameObject.GetComponent<TacticsDoorWindow>();
				bool condition = (component != null && battle.Battleground.IsEdgeVisible(component.EdgeIndex)) || (tacticsWindow != null && battle.Battleground.IsEdgeVisible(tacticsWindow.EdgeIndex));
				CellHeights height = battle.grid.GetCellBy2DCoords(cop.GridX, cop.GridY).Height;
				CellHeights edgeGreatestHeight = (component != null) ? battle.grid.GetEdgeGreatestHeight(component.EdgeIndex) : battle.grid.GetEdgeGreatestHeight(tacticsWindow.EdgeIndex);
				if (condition && height == edgeGreatestHeight && IsCloseForOutline(gameObject, cop))
				{
					SetOutline(gameObject, null, InteractiveColor);
				}
			}
		}
		// Reset each pass. When one half of a double door gets a pin, its SecondHalfIndex is
		// recorded so the half whose door data carries that EdgeIndex is outlined but gets no
		// second pin.
		doubleDoorHalfs.Clear();
		for (int l = 0; l < interactiveDoorsWindowsForUnitExtendedRange.Count; l++)
		{
			// Injured legs or a carried load stop the loop before any in-range door or window is
			// outlined.
			if (!cop.LegsIsAlright || cop.IsCarrying)
			{
				break;
			}
			GameObject doorWindow = interactiveDoorsWindowsForUnitExtendedRange[l];
			SetOutline(doorWindow, null, InteractiveColor);
			TacticsDoor tacticsDoor = doorWindow.GetComponent<TacticsDoor>();
			if (tacticsDoor != null)
			{
				DoorData doorDataForEdge = battle.StartData.GetDoorDataForEdge(tacticsDoor.EdgeIndex);
				if (doorDataForEdge != null)
				{
					if (doorDataForEdge.IsDoubleDoor)
					{
						if (!doubleDoorHalfs.Contains(doorDataForEdge.EdgeIndex))
						{
							if (canAct)
							{
								DoPinForDoorsAndWindows(doorWindow, cop, doorDataForEdge, null);
							}
							doubleDoorHalfs.Add(doorDataForEdge.SecondHalfIndex);
						}
					}
					else if (canAct)
					{
						DoPinForDoorsAndWindows(doorWindow, cop, doorDataForEdge, null);
					}
				}
			}
			else if (canAct)
			{
				TacticsDoorWindow tacticsWindow = doorWindow.GetComponent<TacticsDoorWindow>();
				WindowData windowDataForEdge = battle.StartData.GetWindowDataForEdge(tacticsWindow.EdgeIndex);
				DoPinForDoorsAndWindows(doorWindow, cop, null, windowDataForEdge);
			}
		}
		// Another cop that can be picked up or healed gets the interactive color and, unless the
		// acting cop is carrying, a pin. The acting cop itself fails the cop != cop2 test and
		// falls to the action-points color if it can still act.
		for (int m = 0; m < battle.Battleground.Cops.Count; m++)
		{
			Cop cop2 = battle.Battleground.Cops[m] as Cop;
			if (cop2.IsActiveOnGround)
			{
				bool canPickUpCop = battle.Battleground.CanPickup(cop.GridX, cop.GridY, cop2.GridX, cop2.GridY);
				bool canHealCop = battle.Battleground.CanHeal(cop.GridX, cop.GridY, cop2.GridX, cop2.GridY);
				if ((canPickUpCop || canHealCop) && cop != cop2)
				{
					SetOutline(cop2.gameObject, cop2.CarryingGameObject, InteractiveColor);
					if (canAct && !cop.IsCarrying)
					{
						DoPinForCop(cop, cop2);
					}
				}
				else if (cop2.CanExecuteActions)
				{
					SetOutline(cop2.gameObject, cop2.CarryingGameObject, TacticsDatabase.Instance.CopWithActionPointsOutlineColor);
				}
			}
		}
		// Enemies out of shot range keep their own outline color; in range they get the shoot
		// color, which depends on the cop's hands. A pin also needs diagonal access, pickup or an
		// injury, empty hands and different cells; DoPinForEnemy may still add none.
		for (int n = 0; n < battle.Battleground.Enemies.Count; n++)
		{
			Enemy enemy = battle.Battleground.Enemies[n] as Enemy;
			if (enemy.IsVisible && enemy.IsActiveOnGround)
			{
				if (!battle.Battleground.CanShoot(cop, enemy, cop.CurrentShotRange, false))
				{
					SetOutline(enemy.gameObject, null, enemy.OutlineColor);
				}
				else
				{
					SetOutline(enemy.gameObject, null, GetShootEnemyColor(cop));
					if (canAct)
					{
						bool hasAccess = battle.Battleground.HasAccessDiagonal(cop.GridX, cop.GridY, enemy.GridX, enemy.GridY, false);
						bool canPickUpEnemy = battle.Battleground.CanPickup(cop.GridX, cop.GridY, enemy.GridX, enemy.GridY) && cop.CanCarry;
						bool onSameCell = cop.GridX == enemy.GridX && cop.GridY == enemy.GridY;
						if (hasAccess && (canPickUpEnemy || enemy.Injury != InjuryBodyParts.None) && !cop.IsCarrying && !onSameCell)
						{
							DoPinForEnemy(cop, enemy);
						}
					}
				}
			}
		}
		// A cop that cannot carry gets no loot-box outlines or pins; the spotted callout fires
		// before the active check.
		for (int lootBoxIndex = 0; lootBoxIndex < battle.Battleground.LootBoxes.Count; lootBoxIndex++)
		{
			if (!cop.CanCarry)
			{
				break;
			}
			TacticsLootBox tacticsLootBox = battle.Battleground.LootBoxes[lootBoxIndex];
			if (tacticsLootBox.ShouldGetACallout)
			{
				tacticsLootBox.HasBeenSpotted = true;
				TacticsCallOuts.LootSpotted(cop);
			}
			if (tacticsLootBox.IsActiveOnGround && ShouldBeDisplayedUnderRoof(tacticsLootBox.Cell))
			{
				if (tacticsLootBox.IsVisible && IsCloseForOutline(tacticsLootBox.gameObject, cop))
				{
					SetOutline(tacticsLootBox.gameObject, null, InteractiveColor);
				}
				if (canAct && (tacticsLootBox.Data.IsImportant || battle.Battleground.CanPickup(cop.GridX, cop.GridY, tacticsLootBox.GridX, tacticsLootBox.GridY)))
				{
					DoPinForLootBox(cop, tacticsLootBox);
				}
			}
		}
		// Spawned horde loot is always outlined, and its color reflects whether this cop can
		// collect it.
		for (int hordeLootIndex = 0; hordeLootIndex < battle.Battleground.HordeLoot.Count; hordeLootIndex++)
		{
			TacticsHordeLoot tacticsHordeLoot = battle.Battleground.HordeLoot[hordeLootIndex];
			if (tacticsHordeLoot.IsSpawned)
			{
				bool outlineColor2 = tacticsHordeLoot.CanCollect(cop);
				SetOutline(tacticsHordeLoot.gameObject, null, outlineColor2 ? InteractiveColor : NonInteractiveColor);
				if (canAct)
				{
					DoPinForHordeLoot(cop, tacticsHordeLoot);
				}
			}
		}
		// Civilians are skipped when the cop cannot carry. DoPinForCivilian draws its own
		// outlines, so a civilian gets none unless a pin path is taken.
		for (int civilianIndex = 0; civilianIndex < battle.Battleground.Civilians.Count; civilianIndex++)
		{
			if (!cop.CanCarry)
			{
				break;
			}
			Civilian civilian = battle.Battleground.Civilians[civilianIndex];
			if (civilian.IsActiveOnGround && ShouldBeDisplayedUnderRoof(civilian.Cell) && (civilian.NeedsHealing || battle.Battleground.IsObjectVisible(civilian.GridX, civilian.GridY)) && canAct)
			{
				DoPinForCivilian(cop, civilian);
			}
		}
		// The carrying, conscious and hands checks do not change per hostage, so they either pass
		// for all hostages or stop the loop at the first.
		for (int hostageIndex = 0; hostageIndex < battle.Battleground.Hostages.Count; hostageIndex++)
		{
			if (!cop.IsCarrying && cop.IsConscious && cop.HandsIsAlright)
			{
				Hostage hostage = battle.Battleground.Hostages[hostageIndex];
				if (hostage.NeedsToBeSaved && hostage.IsActiveOnGround && hostage.IsVisible && ShouldBeDisplayedUnderRoof(hostage.Cell) && canAct)
				{
					DoPinForHostage(cop, hostage);
				}
				continue;
			}
			break;
		}
		// A carrying cop gets one extra pin to put the load down.
		if (cop.IsCarrying && canAct)
		{
			DoPutDownPin(cop);
		}
		// Sorting happens once, after every pin for this pass has been added.
		battle.TacticsUI.ObjectPinManager.SortPins();
	}

	/// <summary>
	/// Straight-line world distance between the cop and the object must be under 25 units; 24.9
	/// passes, exactly 25 does not.
	/// </summary>
	private bool IsCloseForOutline(GameObject obj, Cop cop)
	{
		return Vector3.Distance(cop.transform.position, obj.transform.position) < 25f;
	}

	/// <summary>
	/// CellRoofAreas holds 0 for cells with no roof area and n for roof Roofs[n-1]. Example: a
	/// value of 3 looks up Roofs[2], and the object shows only while that roof is hidden.
	/// </summary>
	private bool ShouldBeDisplayedUnderRoof(CellData cellData)
	{
		int roofArea = battle.grid.CellRoofAreas[battle.grid.GetCellIndex(cellData.PositionX, cellData.PositionY)];
		return cellData != null && (roofArea == 0 || !battle.Roofs[roofArea - 1].IsVisible);
	}

	/// <summary>
	/// Makes obj the single cursor highlight. previousCop and previousActionPoints are reset so the
	/// next UpdateForCop rebuilds instead of hitting the cache. Re-highlighting the same object
	/// returns early; otherwise the old highlight is cleared, the previously hidden outline
	/// restored, and this object's stored outline hidden so the two outlines are not drawn
	/// together.
	/// </summary>
	private void HighlightObject(GameObject obj, GameObject additional, Color color)
	{
		previousCop = null;
		previousActionPoints = -1;
		if (highlightOutline != null)
		{
			if (highlightOutline.OutlinedObject == obj)
			{
				return;
			}
			highlightOutline.ClearOutline();
			highlightOutline = null;
		}
		if (hiddenOutline != null)
		{
			hiddenOutline.Show();
		}
		hiddenOutline = null;
		OutlineEffectManager.ClearOutline(obj);
		OutlineEffect outlineEffect;
		if (outlines.TryGetValue(obj, out outlineEffect))
		{
			hiddenOutline = outlineEffect;
			hiddenOutline.Hide();
		}
		highlightOutline = OutlineEffectManager.SetOutline(obj, additional, color, true);
	}

	/// <summary>
	/// Unlike UpdateForCop, which shows the hidden outline again, this clears it. Entries in
	/// outlines are not removed here.
	/// </summary>
	public void ClearAllOutlines()
	{
		if (highlightOutline != null)
		{
			highlightOutline.ClearOutline();
			highlightOutline = null;
		}
		if (hiddenOutline != null)
		{
			hiddenOutline.ClearOutline();
			hiddenOutline = null;
		}
		OutlineEffectManager.ClearAllAutoOutlines();
	}

	/// <summary>
	/// The first color set for an object wins until Clear empties the dictionary. The effect is
	/// stored under its OutlinedObject; a null effect or a null target is not stored.
	/// </summary>
	private void SetOutline(GameObject go, GameObject additional, Color color)
	{
		if (outlines.ContainsKey(go))
		{
			return;
		}
		OutlineEffect outlineEffect = OutlineEffectManager.SetOutline(go, additional, color, true);
		if (outlineEffect != null && outlineEffect.OutlinedObject != null)
		{
			outlines[outlineEffect.OutlinedObject] = outlineEffect;
		}
	}

	/// <summary>
	/// Index 0 of DoorWindColors is used when the opening is blocked for this cop, index 1 when it
	/// is usable.
	/// </summary>
	private Color GetDoorWindowColor(Cop cop, bool canBeOpened)
	{
		if (!canBeOpened || cop.IsCarrying || !cop.LegsIsAlright)
		{
			return TacticsDatabase.Instance.DoorWindColors[0];
		}
		return TacticsDatabase.Instance.DoorWindColors[1];
	}

	/// <summary>
	/// Non-interactive while the cop carries something or has an injured leg or hand.
	/// </summary>
	private Color GetCopCarryColor(Cop cop)
	{
		if (cop.IsCarrying || !cop.LegsIsAlright || !cop.HandsIsAlright)
		{
			return NonInteractiveColor;
		}
		return InteractiveColor;
	}

	/// <summary>
	/// Only hand health decides whether a shootable enemy looks interactive.
	/// </summary>
	private Color GetShootEnemyColor(Cop cop)
	{
		if (cop.HandsIsAlright)
		{
			return InteractiveColor;
		}
		return NonInteractiveColor;
	}

	/// <summary>
	/// Removes all pins, clears and forgets every stored outline, removes added permanent markers
	/// and hides object markers. highlightOutline and hiddenOutline are not touched.
	/// </summary>
	public void Clear()
	{
		battle.TacticsUI.ObjectPinManager.ClearAllPins();
		foreach (KeyValuePair<GameObject, OutlineEffect> keyValuePair in outlines)
		{
			keyValuePair.Value.ClearOutline();
		}
		outlines.Clear();
		if (marker != null)
		{
			foreach (OverlayMarkers item in addedMarkers)
			{
				marker.RemovePermanentMarker(item);
			}
			marker = null;
		}
		addedMarkers.Clear();
		battle.TacticsUI.ObjectsOverlayInfo.HideObjectMarkers();
	}

	/// <summary>
	/// The pin is usable only when the cop stands on the bomb's cell with working hands. Each
	/// callback looks the action up again when it runs, so it reflects the cop's actions at that
	/// moment.
	/// </summary>
	private void DoPinForBomb(Cop cop, TacticsBomb bomb)
	{
		TacticsObjectPin tacticsObjectPin = battle.TacticsUI.ObjectPinManager.AddPin();
		bool activable = cop.GridX == bomb.GridX && cop.GridY == bomb.GridY && cop.HandsIsAlright;
		tacticsObjectPin.InitializeBomb(bomb.MeshCenter, activable, delegate(int option)
		{
			TacticsAction action = GetAction(cop, bomb.Cell, TacticsActions.DiffuseBomb);
			cop.ActionPointToSpend = action.ActionPointCost;
		}, delegate
		{
			cop.ActionPointToSpend = 0;
		}, delegate(int option)
		{
			TacticsAction action = GetAction(cop, bomb.Cell, TacticsActions.DiffuseBomb);
			battle.InputManager.ExecuteAction(action, true);
		});
	}

	/// <summary>
	/// hasItem compares the cop's items against the switch's NeededItem.
	/// </summary>
	private void DoPinForSwitch(Cop cop, TacticsSwitch s)
	{
		TacticsObjectPin tacticsObjectPin = battle.TacticsUI.ObjectPinManager.AddPin();
		Vector3 position = s.PinPosition;
		bool activable = s.Cell.PositionX == cop.GridX && s.Cell.PositionY == cop.GridY && cop.HandsIsAlright;
		TacticsItems neededItem = s.NeededItem;
		TacticsObjectPin tacticsObjectPin2 = tacticsObjectPin;
		Vector3 position2 = position;
		bool activable2 = activable;
		string pinText = s.PinText;
		string actionText = s.ActionText;
		TacticsItems neededItem2 = s.NeededItem;
		bool hasItem = cop.Items.Contains(neededItem);
		tacticsObjectPin2.InitializeSwitch(position2, activable2, pinText, actionText, neededItem2, hasItem, delegate(int option)
		{
			TacticsAction action = GetAction(cop, s.Cell, TacticsActions.Interact);
			if (action != null)
			{
				cop.ActionPointToSpend = action.ActionPointCost;
			}
		}, delegate
		{
			cop.ActionPointToSpend = 0;
		}, delegate(int option)
		{
			ExecuteActionForSwitch(cop, GetAction(cop, s.Cell, TacticsActions.Interact), s);
		});
	}

	/// <summary>
	/// Unlocked switches and item locks run the action directly. Code and mechanical locks first
	/// open an input window; on success the action runs and the safe-open callout plays.
	/// UpdateForCop is forced only when unlocking fails, because the cop's state is unchanged then
	/// and the cache would otherwise skip the rebuild.
	/// </summary>
	private void ExecuteActionForSwitch(Cop cop, TacticsAction action, TacticsSwitch s)
	{
		if (!s.Data.IsLock)
		{
			battle.InputManager.ExecuteAction(action, true);
			return;
		}
		if (s.NeededItem != TacticsItems.None)
		{
			battle.InputManager.ExecuteAction(action, true);
			return;
		}
		if (s.Data.IsElectronicLock)
		{
			BaseWindowSingleton<SecurityCodeWindow>.Instance.Show(s.NeededPassword, delegate(bool unlocked)
			{
				if (unlocked && action != null)
				{
					battle.InputManager.ExecuteAction(action, false);
					TacticsCallOuts.OpenSafe(cop);
				}
				UpdateForCop(cop, !unlocked);
			});
			return;
		}
		BaseWindowSingleton<MechanicalLockWindow>.Instance.Show(s.NeededPassword, delegate(bool unlocked)
		{
			if (unlocked && action != null)
			{
				battle.InputManager.ExecuteAction(action, false);
				TacticsCallOuts.OpenSafe(cop);
			}
			UpdateForCop(cop, !unlocked);
		});
	}

	/// <summary>
	/// Adds a pin only for important loot or loot the cop can reach; the reachability result is
	/// also passed as the pin's free-pickup flag.
	/// </summary>
	private void DoPinForLootable(Cop cop, TacticsLootable lootable)
	{
		bool freePickup = battle.Battleground.CanInteractWithLoot(cop.GridX, cop.GridY, lootable.Cell.PositionX, lootable.Cell.PositionY);
		if (!lootable.Data.IsImportant && !freePickup)
		{
			return;
		}
		TacticsObjectPin tacticsObjectPin = battle.TacticsUI.ObjectPinManager.AddPin();
		Vector3 pinPosition;
		// The pin sits at the object's renderer bounds center or at the lootable's world position,
		// depending on PinOnObjectCenter.
		if (lootable.Data.PinOnObjectCenter)
		{
			pinPosition = lootable.Data.LootableObject.GetComponent<Renderer>().bounds.center;
		}
		else
		{
			pinPosition = lootable.PositionWorldSpace3D;
		}
		tacticsObjectPin.InitializeLootPickup(pinPosition, lootable, freePickup, lootable.IsActive, delegate(int option)
		{
			TacticsAction action = GetAction(cop, lootable.Cell, TacticsActions.CollectLoot);
			cop.ActionPointToSpend = action.ActionPointCost;
		}, delegate
		{
			cop.ActionPointToSpend = 0;
		}, delegate(int option)
		{
			// Password-locked loot opens the mechanical lock window; only a correct entry collects
			// the loot.
			if (lootable.Data.IsLockedWithPassword)
			{
				BaseWindowSingleton<MechanicalLockWindow>.Instance.Show(lootable.Data.Password, delegate(bool unlocked)
				{
					if (unlocked)
					{
						battle.InputManager.ExecuteAction(GetAction(cop, lootable.Cell, TacticsActions.CollectLoot), false);
						TacticsCallOuts.OpenSafe(cop);
					}
					UpdateForCop(cop, !unlocked);
				});
				return;
			}
			battle.InputManager.ExecuteAction(GetAction(cop, lootable.Cell, TacticsActions.CollectLoot), true);
		});
	}

	/// <summary>
	/// During a tutorial action, door pins appear only when that action allows opening or breaking.
	/// Break options are offered only outside tutorials and for doors that can be broken.
	/// </summary>
	private void DoPinForDoorsAndWindows(GameObject doorWindow, Cop cop, DoorData door, WindowData window)
	{
		if (this.battle.InputManager.ExecutingTutorialAction != null && this.battle.InputManager.ExecutingTutorialAction.AllowedAction != TacticsActions.OpenDoorWindow && this.battle.InputManager.ExecutingTutorialAction.AllowedAction != TacticsActions.BreakDoorWindow)
		{
			return;
		}
		TacticsObjectPin tacticsObjectPin = this.battle.TacticsUI.ObjectPinManager.AddPin();
		MeshRenderer componentInChildren = doorWindow.GetComponentInChildren<MeshRenderer>();
		Vector3 position = (componentInChildren != null) ? componentInChildren.bounds.center : doorWindow.transform.position;
		bool canBeBroken = (door == null || door.CanBeBroken) && this.battle.InputManager.ExecutingTutorialAction == null;
		bool hasItem = true;
		// When door is null, window supplies the edge index.
		int edgeIndex = (door != null) ? door.EdgeIndex : window.EdgeIndex;
		DoorWindowPinTypes type;
		TacticsItems lockItem = TacticsItems.None;
		// Lock kinds are tested in order: item lock, password lock, plain lock (needs a lock
		// pick), then an unlocked door. Windows are only locked or unlocked, and hasItem covers
		// the lock-pick need.
		if (door != null)
		{
			if (door.IsLockedByItem)
			{
				type = DoorWindowPinTypes.CardLockedDoor;
				hasItem = cop.Items.Contains(door.RequireItem);
				lockItem = door.RequireItem;
			}
			else if (door.IsLockedByPassword)
			{
				type = DoorWindowPinTypes.CodeLockedDoor;
			}
			else if (door.IsLocked)
			{
				type = DoorWindowPinTypes.LockedDoor;
				hasItem = cop.Items.Contains(TacticsItems.LockPick);
			}
			else
			{
				type = DoorWindowPinTypes.Door;
			}
		}
		else
		{
			type = (window.IsLocked ? DoorWindowPinTypes.LockedWindow : DoorWindowPinTypes.Window);
			hasItem = (!window.IsLocked || cop.Items.Contains(TacticsItems.LockPick));
		}
		tacticsObjectPin.InitializeDoorWindow(position, true, type, hasItem, canBeBroken, lockItem, delegate(int option)
		{
			// option indexes the list from GetDoorActions, whose order follows the cop's action
			// list for this edge.
			List<TacticsAction> doorActions = this.GetDoorActions(cop, edgeIndex);
			cop.ActionPointToSpend = doorActions[option].ActionPointCost;
		}, delegate()
		{
			cop.ActionPointToSpend = 0;
		}, delegate(int option)
		{
			List<TacticsAction> actions = this.GetDoorActions(cop, edgeIndex);
			// A password door opens the code window; a correct code runs the first door action,
			// grants XP and plays the callout, and the rebuild is forced only on failure.
			if (door != null && door.IsLockedByPassword)
			{
				BaseWindowSingleton<SecurityCodeWindow>.Instance.Show(door.LockPassword, delegate(bool unlocked)
				{
					if (unlocked)
					{
						this.battle.InputManager.ExecuteAction(actions[0], false);
						cop.GainXP(GameParametersDatabase.Instance.OpenDoorWindowWithCodeXP, ActionCategory.Neutral);
						TacticsCallOuts.CodedDoorOpen(cop);
					}
					this.UpdateForCop(cop, !unlocked);
				});
				return;
			}
			if (door != null && door.IsLockedByItem)
			{
				this.battle.InputManager.ExecuteAction(actions[0], true);
				return;
			}
			// Choosing option 0 on a locked door or window spends one lock pick, shows the
			// lock-pick marker and grants XP before the action runs.
			if (((door != null && door.IsLocked) || (window != null && window.IsLocked)) && option == 0)
			{
				cop.Items.Remove(TacticsItems.LockPick, false);
				UnitOverlayInfoManager.AddMarker(cop, OverlayMarkers.LockPick, 0);
				cop.GainXP(GameParametersDatabase.Instance.LockPickDoorWindowXP, ActionCategory.Neutral);
			}
			this.battle.InputManager.ExecuteAction(actions[option], true);
		});
	}

	/// <summary>
	/// Option 0 is pick up, 1 the big medkit, 2 the small medkit; both callbacks use the same
	/// mapping. Pickup is disabled during tutorial actions, and the injured flag excludes dead
	/// cops.
	/// </summary>
	private void DoPinForCop(Cop cop, Cop otherCop)
	{
		TacticsObjectPin tacticsObjectPin = battle.TacticsUI.ObjectPinManager.AddPin();
		Vector3 positionWorldSpace3D = battle.grid.GetCellBy2DCoords(otherCop.GridX, otherCop.GridY).PositionWorldSpace3D;
		bool activable = battle.Battleground.CanPickup(cop.GridX, cop.GridY, otherCop.GridX, otherCop.GridY) && cop.CanCarry;
		bool canHeal = battle.Battleground.CanHeal(cop.GridX, cop.GridY, otherCop.GridX, otherCop.GridY);
		bool hasBigMedkit = canHeal && cop.Items.Contains(TacticsItems.MedKitBig);
		bool hasSmallMedkit = canHeal && cop.Items.Contains(TacticsItems.MedKitSmall);
		activable &= (battle.InputManager.ExecutingTutorialAction == null);
		tacticsObjectPin.InitializeInjuredCop(positionWorldSpace3D, activable, otherCop.Injury != InjuryBodyParts.None && !otherCop.IsDead, hasBigMedkit, hasSmallMedkit, otherCop.Name, delegate(int option)
		{
			switch (option)
			{
			case 0:
			{
				TacticsAction pickUpAction = GetPickUpAction(cop, otherCop);
				cop.ActionPointToSpend = pickUpAction.ActionPointCost;
				return;
			}
			case 1:
			{
				TacticsAction healWithBigMedkitAction = GetHealWithBigMedkitAction(cop, otherCop);
				cop.ActionPointToSpend = healWithBigMedkitAction.ActionPointCost;
				return;
			}
			case 2:
			{
				TacticsAction healWithSmallMedkitAction = GetHealWithSmallMedkitAction(cop, otherCop);
				cop.ActionPointToSpend = healWithSmallMedkitAction.ActionPointCost;
				return;
			}
			default:
				return;
			}
		}, delegate
		{
			cop.ActionPointToSpend = 0;
		}, delegate(int option)
		{
			switch (option)
			{
			case 0:
				battle.InputManager.ExecuteAction(GetPickUpAction(cop, otherCop), true);
				return;
			case 1:
				battle.InputManager.ExecuteAction(GetHealWithBigMedkitAction(cop, otherCop), true);
				return;
			case 2:
				battle.InputManager.ExecuteAction(GetHealWithSmallMedkitAction(cop, otherCop), true);
				return;
			default:
				return;
			}
		});
	}

	/// <summary>
	/// Returns without a pin when neither pickup nor either medkit is possible. The tutorial check
	/// reduces canPickUp only after that test, so a pin can appear with pickup disabled but healing
	/// available.
	/// </summary>
	private void DoPinForEnemy(Cop cop, Enemy enemy)
	{
		bool canPickUp = battle.Battleground.CanPickup(cop.GridX, cop.GridY, enemy.GridX, enemy.GridY) && cop.CanCarry;
		bool canHeal = battle.Battleground.CanHeal(cop.GridX, cop.GridY, enemy.GridX, enemy.GridY);
		bool hasBigMedkit = canHeal && cop.Items.Contains(TacticsItems.MedKitBig);
		bool hasSmallMedkit = canHeal && cop.Items.Contains(TacticsItems.MedKitSmall);
		if (!canPickUp && !hasBigMedkit && !hasSmallMedkit)
		{
			return;
		}
		TacticsObjectPin tacticsObjectPin = battle.TacticsUI.ObjectPinManager.AddPin();
		Vector3 positionWorldSpace3D = battle.grid.GetCellBy2DCoords(enemy.GridX, enemy.GridY).PositionWorldSpace3D;
		canPickUp &= (battle.InputManager.ExecutingTutorialAction == null);
		tacticsObjectPin.InitializeEnemy(positionWorldSpace3D, canPickUp, enemy.Injury != InjuryBodyParts.None && !enemy.IsDead, hasBigMedkit, hasSmallMedkit, enemy.Name, delegate(int option)
		{
			switch (option)
			{
			case 0:
			{
				TacticsAction pickUpAction = GetPickUpAction(cop, enemy);
				cop.ActionPointToSpend = pickUpAction.ActionPointCost;
				return;
			}
			case 1:
			{
				TacticsAction healWithBigMedkitAction = GetHealWithBigMedkitAction(cop, enemy);
				cop.ActionPointToSpend = healWithBigMedkitAction.ActionPointCost;
				return;
			}
			case 2:
			{
				TacticsAction healWithSmallMedkitAction = GetHealWithSmallMedkitAction(cop, enemy);
				cop.ActionPointToSpend = healWithSmallMedkitAction.ActionPointCost;
				return;
			}
			default:
				return;
			}
		}, delegate
		{
			cop.ActionPointToSpend = 0;
		}, delegate(int option)
		{
			switch (option)
			{
			case 0:
				battle.InputManager.ExecuteAction(GetPickUpAction(cop, enemy), true);
				return;
			case 1:
				battle.InputManager.ExecuteAction(GetHealWithBigMedkitAction(cop, enemy), true);
				return;
			case 2:
				battle.InputManager.ExecuteAction(GetHealWithSmallMedkitAction(cop, enemy), true);
				return;
			default:
				return;
			}
		});
	}

	/// <summary>
	/// The pin is usable only when Battleground allows pickup from the cop's cell.
	/// </summary>
	private void DoPinForLootBox(Cop cop, TacticsLootBox lootbox)
	{
		TacticsObjectPin tacticsObjectPin = battle.TacticsUI.ObjectPinManager.AddPin();
		Vector3 positionWorldSpace3D = battle.grid.GetCellBy2DCoords(lootbox.GridX, lootbox.GridY).PositionWorldSpace3D;
		bool activable = battle.Battleground.CanPickup(cop.GridX, cop.GridY, lootbox.GridX, lootbox.GridY);
		tacticsObjectPin.InitializeObjectPickup(positionWorldSpace3D, activable, lootbox.Name, delegate(int option)
		{
			TacticsAction pickUpAction = GetPickUpAction(cop, lootbox);
			if (pickUpAction != null)
			{
				cop.ActionPointToSpend = pickUpAction.ActionPointCost;
			}
		}, delegate
		{
			cop.ActionPointToSpend = 0;
		}, delegate(int option)
		{
			battle.InputManager.ExecuteAction(GetPickUpAction(cop, lootbox), true);
		});
	}

	/// <summary>
	/// Usable only with diagonal access to the loot's cell and when this cop can collect it.
	/// </summary>
	private void DoPinForHordeLoot(Cop cop, TacticsHordeLoot lootbox)
	{
		TacticsObjectPin tacticsObjectPin = battle.TacticsUI.ObjectPinManager.AddPin();
		Vector3 center = lootbox.Center;
		bool activable = this.battle.Battleground.HasAccessDiagonal(cop.GridX, cop.GridY, lootbox.Cell.PositionX, lootbox.Cell.PositionY, true);
		activable &= lootbox.CanCollect(cop);
		tacticsObjectPin.InitializeHordeLoot(center, activable, lootbox.Name, delegate(int option)
		{
			TacticsAction hordeLootAction = GetHordeLootAction(cop, lootbox);
			if (hordeLootAction != null)
			{
				cop.ActionPointToSpend = hordeLootAction.ActionPointCost;
			}
		}, delegate
		{
			cop.ActionPointToSpend = 0;
		}, delegate(int option)
		{
			this.battle.InputManager.ExecuteAction(GetHordeLootAction(cop, lootbox), true);
		});
	}

	/// <summary>
	/// Three cases: a covered civilian gets an uncover pin on its cover object if pickup is
	/// potentially possible; an unhealed civilian needing healing gets a heal pin; otherwise a
	/// pickup pin if pickup is possible. A covered civilian that fails the first check gets
	/// nothing.
	/// </summary>
	private void DoPinForCivilian(Cop cop, Civilian civilian)
	{
		if (civilian.IsCovered)
		{
			if (this.battle.Battleground.CanPotentiallyPickup(cop.GridX, cop.GridY, civilian.GridX, civilian.GridY))
			{
				this.SetOutline(civilian.CoverObject, null, this.InteractiveColor);
				TacticsObjectPin tacticsObjectPin = battle.TacticsUI.ObjectPinManager.AddPin();
				MeshRenderer componentInChildren = civilian.CoverObject.GetComponentInChildren<MeshRenderer>();
				Vector3 position = (componentInChildren != null) ? componentInChildren.bounds.center : civilian.CoverObject.transform.position;
				tacticsObjectPin.InitializeUncoverCivilian(position, true, "Car Trunk", delegate(int option)
				{
					TacticsAction action = GetAction<UncoverCivilianAction>(cop, civilian.Cell);
					cop.ActionPointToSpend = action.ActionPointCost;
				}, delegate()
				{
					cop.ActionPointToSpend = 0;
				}, delegate(int option)
				{
					battle.InputManager.ExecuteAction(GetAction<UncoverCivilianAction>(cop, civilian.Cell), true);
				});
				return;
			}
		}
		else
		{
			if (civilian.NeedsHealing && !civilian.IsHealed)
			{
				this.SetOutline(civilian.gameObject, null, this.InteractiveColor);
				// The free-pickup flag comes from whether the two cells are clear-connected, not
				// from the pickup rules.
				bool freePickup = this.battle.grid.AreClearConnected(cop.GridX, cop.GridY, civilian.GridX, civilian.GridY, false);
				TacticsObjectPin tacticsObjectPin2 = battle.TacticsUI.ObjectPinManager.AddPin();
				Vector3 positionWorldSpace3D = this.battle.grid.GetCellBy2DCoords(civilian.GridX, civilian.GridY).PositionWorldSpace3D;
				bool hasBigMedkit = cop.Items.Contains(TacticsItems.MedKitBig);
				tacticsObjectPin2.InitializeHealCivilian(positionWorldSpace3D, true, freePickup, hasBigMedkit, civilian.Name, delegate(int option)
				{
					TacticsAction action = GetAction<HealCivilianAction>(cop, civilian.Cell);
					cop.ActionPointToSpend = action.ActionPointCost;
				}, delegate()
				{
					cop.ActionPointToSpend = 0;
				}, delegate(int option)
				{
					battle.InputManager.ExecuteAction(GetAction<HealCivilianAction>(cop, civilian.Cell), true);
				});
				return;
			}
			if (this.battle.Battleground.CanPickup(cop.GridX, cop.GridY, civilian.GridX, civilian.GridY))
			{
				this.SetOutline(civilian.gameObject, null, this.InteractiveColor);
				TacticsObjectPin tacticsObjectPin3 = battle.TacticsUI.ObjectPinManager.AddPin();
				Vector3 positionWorldSpace3D2 = this.battle.grid.GetCellBy2DCoords(civilian.GridX, civilian.GridY).PositionWorldSpace3D;
				tacticsObjectPin3.InitializeObjectPickup(positionWorldSpace3D2, true, civilian.Name, delegate(int option)
				{
					TacticsAction carryCivAction = GetPickUpAction(cop, civilian);
					if (carryCivAction != null)
					{
						cop.ActionPointToSpend = carryCivAction.ActionPointCost;
					}
				}, delegate()
				{
					cop.ActionPointToSpend = 0;
				}, delegate(int option)
				{
					battle.InputManager.ExecuteAction(GetPickUpAction(cop, civilian), true);
				});
			}
		}
	}

	/// <summary>
	/// The pin floats one unit above the hostage; free-pickup follows clear connection between the
	/// two cells.
	/// </summary>
	private void DoPinForHostage(Cop cop, Hostage hostage)
	{
		this.SetOutline(hostage.gameObject, null, this.InteractiveColor);
		TacticsObjectPin tacticsObjectPin = battle.TacticsUI.ObjectPinManager.AddPin();
		Vector3 position = hostage.transform.position + Vector3.up;
		bool freePickup = this.battle.grid.AreClearConnected(cop.GridX, cop.GridY, hostage.GridX, hostage.GridY, false);
		tacticsObjectPin.InitializeSaveHostage(position, true, freePickup, hostage.Name, delegate(int option)
		{
			TacticsAction saveHostageAction = GetSaveHostageAction(cop, hostage);
			cop.ActionPointToSpend = saveHostageAction.ActionPointCost;
		}, delegate()
		{
			cop.ActionPointToSpend = 0;
		}, delegate(int option)
		{
			battle.InputManager.ExecuteAction(GetSaveHostageAction(cop, hostage), true);
		});
	}

	/// <summary>
	/// Labels the pin with the carried unit's name, or the carried loot's name when no unit is
	/// carried, 1.5 units above the cop.
	/// </summary>
	private void DoPutDownPin(Cop cop)
	{
		TacticsObjectPin tacticsObjectPin = battle.TacticsUI.ObjectPinManager.AddPin();
		Vector3 position = cop.transform.position + new Vector3(0f, 1.5f, 0f);
		string name = (cop.CarryingUnit != null) ? cop.CarryingUnit.Name : cop.CarryingLoot.Name;
		tacticsObjectPin.InitializePutDown(position, false, true, name, delegate(int option)
		{
			TacticsAction putDownAction = GetPutDownAction(cop);
			if (putDownAction != null)
			{
				cop.ActionPointToSpend = putDownAction.ActionPointCost;
			}
		}, delegate()
		{
			cop.ActionPointToSpend = 0;
		}, delegate(int option)
		{
			TacticsAction action = GetPutDownAction(cop);
			battle.InputManager.ExecuteAction(action, true);
		});
	}

	/// <summary>
	/// Returns the first action on cell whose ActionType matches, or null when none does.
	/// </summary>
	private TacticsAction GetAction(Cop cop, CellData cell, TacticsActions action)
	{
		List<TacticsAction> actions = cop.GetActions(cell);
		for (int i = 0; i < actions.Count; i++)
		{
			if (actions[i].ActionType == action)
			{
				return actions[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Matches by runtime type instead of ActionType; returns the first match or null.
	/// </summary>
	private TacticsAction GetAction<T>(Cop cop, CellData cell)
	{
		List<TacticsAction> actions = cop.GetActions(cell);
		for (int i = 0; i < actions.Count; i++)
		{
			if (actions[i] is T)
			{
				return actions[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Builds a fresh list of the break and open actions for the edge, keeping the cop's order; pin
	/// options index into it.
	/// </summary>
	private List<TacticsAction> GetDoorActions(Cop cop, int edgeIndex)
	{
		List<TacticsAction> list = new List<TacticsAction>();
		List<TacticsAction> actions = cop.GetActions(edgeIndex);
		for (int i = 0; i < actions.Count; i++)
		{
			if (actions[i].ActionType == TacticsActions.BreakDoorWindow || actions[i].ActionType == TacticsActions.OpenDoorWindow)
			{
				list.Add(actions[i]);
			}
		}
		return list;
	}

	/// <summary>
	/// Takes the first carry action from the cop's own action list and retargets it at obj by
	/// setting OverrideObejct. The same instance is returned, so hover and click each set the
	/// target right before using it.
	/// </summary>
	private TacticsAction GetPickUpAction(Cop cop, TacticsObject obj)
	{
		List<TacticsAction> actions = cop.GetActions(cop);
		foreach (TacticsAction tacticsAction in actions)
		{
			CarryTacticsAction carryTacticsAction2 = tacticsAction as CarryTacticsAction;
			if (carryTacticsAction2 != null)
			{
				carryTacticsAction2.OverrideObejct = obj;
				return carryTacticsAction2;
			}
		}
		return null;
	}

	/// <summary>
	/// Same retargeting pattern as GetPickUpAction, setting Loot on the first horde loot action.
	/// </summary>
	private TacticsAction GetHordeLootAction(Cop cop, TacticsHordeLoot obj)
	{
		List<TacticsAction> actions = cop.GetActions(cop);
		foreach (TacticsAction tacticsAction in actions)
		{
			HordeLootAction hordeLootAction = tacticsAction as HordeLootAction;
			if (hordeLootAction != null)
			{
				hordeLootAction.Loot = obj;
				return hordeLootAction;
			}
		}
		return null;
	}

	/// <summary>
	/// Looks up the small medkit action among the actions the cop has against targetUnit; null if
	/// absent.
	/// </summary>
	private TacticsAction GetHealWithSmallMedkitAction(Cop cop, TacticsUnit targetUnit)
	{
		List<TacticsAction> actions = cop.GetActions(targetUnit);
		for (int i = 0; i < actions.Count; i++)
		{
			if (actions[i].ActionType == TacticsActions.MedKitSmall)
			{
				return actions[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Big medkit counterpart of GetHealWithSmallMedkitAction.
	/// </summary>
	private TacticsAction GetHealWithBigMedkitAction(Cop cop, TacticsUnit targetUnit)
	{
		List<TacticsAction> actions = cop.GetActions(targetUnit);
		for (int i = 0; i < actions.Count; i++)
		{
			if (actions[i].ActionType == TacticsActions.MedKitBig)
			{
				return actions[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the first put-down action from the cop's own action list, or null.
	/// </summary>
	private TacticsAction GetPutDownAction(Cop cop)
	{
		List<TacticsAction> actions = cop.GetActions(cop);
		foreach (TacticsAction tacticsAction in actions)
		{
			if (tacticsAction is PutDownTacticsAction)
			{
				return tacticsAction;
			}
		}
		return null;
	}

	/// <summary>
	/// Finds the save action for the hostage's cell and points it at this hostage.
	/// </summary>
	private TacticsAction GetSaveHostageAction(Cop cop, Hostage hostage)
	{
		TacticsAction action = GetAction<SaveHostageTacticsAction>(cop, hostage.Cell);
		action.SetTarget(hostage);
		return action;
	}

	/// <summary>
	/// Serialized, so the inspector value overrides this default.
	/// </summary>
	[SerializeField]
	private Color InteractiveColor = Color.yellow;

	[SerializeField]
	private Color NonInteractiveColor = new Color(0.84f, 0.84f, 0.84f);

	/// <summary>
	/// -1 means no cached state; HighlightObject resets it to -1 to force the next rebuild.
	/// </summary>
	private int previousActionPoints = -1;

	/// <summary>
	/// Outlines owned by the current pass, keyed by outlined object; emptied by Clear.
	/// </summary>
	private Dictionary<GameObject, OutlineEffect> outlines = new Dictionary<GameObject, OutlineEffect>();

	private List<OverlayMarkers> addedMarkers = new List<OverlayMarkers>();

	/// <summary>
	/// Second-half edge indexes of double doors that already have a pin in the current pass.
	/// </summary>
	private List<int> doubleDoorHalfs = new List<int>();
}
