/*
 * Opens a closed door or window on one grid edge. SetTarget stores the edge and works out once
 * whether the cop can use it, and IsActive returns that result. OnExecute chains these steps:
 * stand up, turn to the edge, play the open animation, tell the mission, open the edge in the
 * battleground and have the camera show any enemies revealed. The camera reveal and the
 * animation's end callback can finish in either order, so two flags track them and Finish runs
 * from whichever completes second.
 */
using System.Collections.Generic;
using UnityEngine;

public class OpenDoorWindowTacticsAction : TacticsAction
{
	public override TacticsActions ActionType
	{
		get
		{
			return TacticsActions.OpenDoorWindow;
		}
	}

	public override bool IsAvailable
	{
		get
		{
			// Offered only when an edge is set (-1 means none) and the grid still reports that
			// edge as a closed door or window.
			return this.edgeIndex != -1 && this.battle.grid.IsClosedDoorOrWindow(this.edgeIndex);
		}
	}

	public override bool IsActive
	{
		get
		{
			return this.isActive;
		}
	}

	public override void SetTarget(int edgeIndex)
	{
		base.SetTarget(edgeIndex);
		// The cop must not be carrying anything, must have at least ActionPointCost points and no
		// significant injury, and the edge must be among the door/window edges reachable from the
		// cop's cell in extended range.
		this.isActive = (!this.Cop.IsCarrying && this.Cop.ActionPoints >= this.ActionPointCost && this.Cop.NoSignificantInjury && this.battle.Battleground.GetInteractiveDoorsWindowsIndicesForUnitExtendedRange(this.Cop.GridX, this.Cop.GridY).Contains(edgeIndex));
	}

	public OpenDoorWindowTacticsAction(Cop cop, Battle battle) : base(cop, battle)
	{
	}

	protected override void OnExecute()
	{
		InteractWithEdgeDirection directionToInteractiveDoorWindow = this.battle.Battleground.Grid.GetDirectionToInteractiveDoorWindow(this.Cop.GridX, this.Cop.GridY, this.edgeIndex);
		CellData openDoorWindowCell = this.battle.Battleground.Grid.GetOpenDoorWindowCell(this.Cop.GridX, this.Cop.GridY, this.edgeIndex);
		Vector3 lookPosition;
		// For Center the cop looks at the edge itself, raised by 0.7 when the door cell is Raised
		// and by 0 otherwise; for any other direction it looks at the centre of that cell.
		if (directionToInteractiveDoorWindow == InteractWithEdgeDirection.Center)
		{
			Vector3 b = Vector3.up * ((openDoorWindowCell.Height == CellHeights.Raised) ? 0.7f : 0f);
			lookPosition = this.battle.Battleground.Grid.GetEdgeByIndex(this.edgeIndex).GetWorldPosition3D() + b;
		}
		else
		{
			lookPosition = openDoorWindowCell.PositionWorldSpace3D;
		}
		this.Cop.BeginExecutingAction(this.ActionType);
		bool enemiesShown = false;
		bool actionComplete = false;
		base.StandUpIfNeeded(new Vector3?(lookPosition), delegate
		{
			this.Cop.LookAtPosition(lookPosition, false, false, delegate
			{
				this.Cop.AnimationLibrary.OpenDoorWindow(directionToInteractiveDoorWindow, delegate
				{
					this.battle.Mission.OnDoorWindowOpenedOrBroken(this.edgeIndex, delegate
					{
						this.battle.Battleground.OpenDoorOrWindow(this.edgeIndex, this.Cop.GridX, this.Cop.GridY, delegate(List<TacticsObject> enemies)
						{
							this.battle.CameraController.ShowObjects<TacticsObject>(this.Cop, enemies, delegate
							{
								enemiesShown = true;
								// Finish runs only when the animation chain has also ended and the
								// cop is still marked as executing this action.
								if (actionComplete && this.Cop.IsExecutingAction)
								{
									this.Finish(true, true, null, null, null, null);
								}
							});
						}, true, true);
						// The second half of a double door opens automatically with a null
						// callback, so the action never waits for it.
						DoorData doorDataForEdge = this.battle.StartData.GetDoorDataForEdge(this.edgeIndex);
						if (doorDataForEdge != null && doorDataForEdge.IsDoubleDoor)
						{
							this.battle.Battleground.OpenDoorOrWindowAutomatically(doorDataForEdge.SecondHalfIndex, this.Cop.transform.position, null);
						}
					});
				}, delegate
				{
					base.SitDownIfNeeded(delegate
					{
						actionComplete = true;
						if (enemiesShown && this.Cop.IsExecutingAction)
						{
							this.Finish(true, true, null, null, null, null);
						}
					});
				});
			});
		});
	}

	private bool isActive;
}
