/*
 * Lets a cop remove the cover from a covered civilian standing one cell up, down, left or right of
 * them. SetTarget decides activity from the cop's state, range and pickup rules, while IsAvailable
 * only checks that the targeted cell holds a covered civilian. Execution stands the cop up, turns
 * them toward the civilian, plays the interact animation, sits them down, and only then clears
 * IsCovered and finishes. The action reports CollectLoot as its type.
 */
using UnityEngine;

public class UncoverCivilianAction : TacticsAction
{
	private bool isActive;

	public override bool IsAvailable
	{
		get
		{
			// No range check happens here; range and the cop's own condition are handled in
			// SetTarget through isActive.
			if (this.cell != null)
			{
				Civilian civilian2;
				if ((civilian2 = (this.battle.Battleground.GetObjectInCell(this.cell.PositionX, this.cell.PositionY) as Civilian)) != null)
				{
					return civilian2.IsCovered;
				}
			}
			return false;
		}
	}

	public override bool IsActive
	{
		get
		{
			return this.isActive;
		}
	}

	public override TacticsActions ActionType
	{
		get
		{
			return TacticsActions.CollectLoot;
		}
	}

	public UncoverCivilianAction(Cop cop, Battle battle) : base(cop, battle)
	{
	}

	public override void SetTarget(CellData cell)
	{
		base.SetTarget(cell);
		// Example: a cop at (3,4) targeting (4,4) passes CanCollect(1,0), while a diagonal target
		// (4,5) matches no offset and stays inactive.
		this.isActive = (!this.Cop.IsCarrying && this.Cop.ActionPoints >= this.ActionPointCost && this.Cop.HandsIsAlright && (this.CanCollect(1, 0) || this.CanCollect(-1, 0) || this.CanCollect(0, 1) || this.CanCollect(0, -1)));
		UncoverCivilianAction uncoverCivilianAction = this;
		bool wasActive = this.isActive;
		Civilian civilian = this.battle.Battleground.GetObjectInCell(cell.PositionX, cell.PositionY) as Civilian;
		Civilian civilian2 = civilian;
		// The adjacency result is ANDed with a direct check that the target cell itself holds a
		// covered civilian.
		uncoverCivilianAction.isActive = (wasActive & (civilian != null && civilian2.IsCovered));
	}

	protected override void OnExecute()
	{
		this.Cop.BeginExecutingAction(this.ActionType);
		Civilian civilian = this.battle.Battleground.GetObjectInCell(this.cell.PositionX, this.cell.PositionY) as Civilian;
		this.OpenCivilianCover(civilian);
	}

	private void OpenCivilianCover(Civilian civilian)
	{
		// The world position of the civilian's grid cell is used both for standing up and for
		// facing.
		Vector3 pos = this.battle.grid.GetCellBy2DCoords(civilian.GridX, civilian.GridY).PositionWorldSpace3D;
		this.StandUpIfNeeded(new Vector3?(pos), delegate()
		{
			this.Cop.LookAtPosition(pos, false, false, delegate()
			{
				this.Cop.AnimationLibrary.Interact(delegate()
				{
					this.SitDownIfNeeded(delegate()
					{
						// Cover is cleared only after the sit-down, right before Finish. The
						// interact end callback is null, so everything runs off the first
						// callback.
						civilian.IsCovered = false;
						this.Finish(true, true, null, null, null, null);
					});
				}, null);
			});
		});
	}

	private bool CanCollect(int xOffset, int yOffset)
	{
		// The offset plus the cop's position must equal the target cell, so for a given target at
		// most one of the four calls in SetTarget can succeed.
		if (this.cell != null && this.Cop.GridX + xOffset == this.cell.PositionX && this.Cop.GridY + yOffset == this.cell.PositionY && this.battle.Battleground.CanPotentiallyPickup(this.Cop.GridX, this.Cop.GridY, this.Cop.GridX + xOffset, this.Cop.GridY + yOffset))
		{
			Civilian civilian;
			if ((civilian = (this.battle.Battleground.GetObjectInCell(this.Cop.GridX + xOffset, this.Cop.GridY + yOffset) as Civilian)) != null)
			{
				return civilian.IsCovered;
			}
			return false;
		}
		return false;
	}
}
