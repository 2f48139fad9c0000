/*
 * Puts down whatever the cop is carrying on a cell the player picks. The action is never offered
 * through IsAvailable but is active while carrying and costs no action points. After a cell is
 * chosen the cop turns to it and sets down either the carried unit or a box, then the grid and
 * walkable overlay are refreshed before Finish.
 */
using UnityEngine;

public class PutDownTacticsAction : TacticsAction
{
	public override TacticsActions ActionType
	{
		get
		{
			return TacticsActions.PutDown;
		}
	}

	public override bool IsAvailable
	{
		get
		{
			return false;
		}
	}

	public override bool IsActive
	{
		get
		{
			return this.Cop.IsCarrying;
		}
	}

	public override int ActionPointCost
	{
		get
		{
			return 0;
		}
	}

	public PutDownTacticsAction(Cop cop, Battle battle) : base(cop, battle)
	{
	}

	protected override void OnExecute()
	{
		this.battle.InputManager.SelectCarryTarget(false, delegate(int x, int y)
		{
			// A -1 coordinate means the pick was cancelled, so nothing starts and Finish is never
			// called.
			if (x != -1 && y != -1)
			{
				this.Cop.BeginExecutingAction(this.ActionType);
				this.Cop.LookAtPosition(CellData.GetCellWorldPos3D(x, y), false, true, delegate
				{
					if (this.Cop.CarryingUnit)
					{
						// Kept in a local so the callback checks the unit that was set down.
						TacticsUnit unitBeingPutDown = this.Cop.CarryingUnit;
						this.Cop.PutDownBody(x, y, delegate
						{
							// Evacuation XP is given only when the unit set down is a living Cop
							// inside the safe zone.
							if (unitBeingPutDown.IsInSafeZone && unitBeingPutDown is Cop && !unitBeingPutDown.IsDead)
							{
								this.Cop.GainXP(GameParametersDatabase.Instance.EvacuationXP, ActionCategory.Neutral);
							}
							this.battle.Battleground.UpdateGridForCharacter(this.Cop);
							this.battle.InputManager.WalkableVisualizer.ForceUpdate();
							this.Finish(true, true, null, null, null, null);
						});
						return;
					}
					// With no carried unit the load is treated as a box, and the cop then switches
					// back to its active weapon.
					this.Cop.PutDownBox(x, y, delegate
					{
						this.Cop.SwitchBackToActiveWeapon(delegate
						{
							this.battle.Battleground.UpdateGridForCharacter(this.Cop);
							this.battle.InputManager.WalkableVisualizer.ForceUpdate();
							this.Finish(true, true, null, null, null, null);
						});
					});
				});
			}
		});
	}
}
