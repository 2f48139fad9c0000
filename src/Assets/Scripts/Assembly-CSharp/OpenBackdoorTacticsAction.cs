/*
 * Opens the back door next to the cop's cell, together with a second back door found on a
 * neighbouring cell. The action is available only when the nearby back door can be opened from the
 * cop's cell. Execution follows the same pattern as the lockpick action: stand, face the edge,
 * animate, open and reveal enemies. The second door is opened just before the main edge. Finish
 * waits for both the camera reveal and the cop's sit-down, and runs only while the cop is still
 * executing.
 */
using UnityEngine;

public class OpenBackdoorTacticsAction : CloseRangeTacticsAction 
{
    public override TacticsActions ActionType => TacticsActions.OpenBackDoor;

    public override bool IsAvailable
	{
		get
		{
			return this.target == this.Cop && CanOpenDoorOrWindow();
		}
	}
	
	public override bool IsActive
	{
		get
		{
            // Only a conscious cop that is not carrying anything can use the back door.
            return !this.Cop.IsCarrying && this.Cop.IsConscious;
        }
	}
	
	public OpenBackdoorTacticsAction(Cop cop, Battle battle) : base(cop, battle)
	{
	}
	
	protected override void OnExecute()
	{
		VibrationManager.PlayVibration(VibrationTypes.PerkUsed, false);
		SoundEffectManager.PlaySound3D("TacticsPerkUsed", Cop.transform.position, 10f, true);
		int edgeIndex = battle.grid.GetClosedWindowDoorEdgeIndexAroundCell(Cop.GridX, Cop.GridY);
		Vector3 edgePosition = battle.grid.GetEdgeByIndex(edgeIndex).GetWorldPosition3D();
		Cop.BeginExecutingAction(ActionType);
		bool enemiesShown = false;
		bool actionComplete = false;
        StandUpIfNeeded(edgePosition,
        () => {
            Cop.LookAtPosition(edgePosition, false, false, () =>
            {
                Cop.AnimationLibrary.OpenDoorWindow(InteractWithEdgeDirection.Center, () =>
                {
                    // The second door opens first, with no reveal of its own; only the main edge's
                    // enemies are shown.
                    OpenSecondDoor();
                    battle.Battleground.OpenDoorOrWindow(edgeIndex, Cop.GridX, Cop.GridY, enemies =>
                    {
                        battle.CameraController.ShowObjects(Cop, enemies, () =>
                        {
                            enemiesShown = true;
                            if (actionComplete && Cop.IsExecutingAction)
                                Finish();
                        }
                        );
                    }, false, true);
                }, () =>
                {
                    SitDownIfNeeded(() =>
                    {
                        actionComplete = true;
                        if (enemiesShown && Cop.IsExecutingAction)
                            Finish();
                    });
                });
            });
        });
    }
	
	bool CanOpenDoorOrWindow()
	{
        TacticsDoor backDoor = battle.Battleground.GetBackDoorForUnit(Cop.GridX, Cop.GridY);
        // The door must exist and must be openable from the cop's current cell.
        return backDoor != null && backDoor.CanBeOpened(Cop.GridX, Cop.GridY);
	}
	
	void OpenSecondDoor()
	{
        TacticsDoor backDoor = null;
		// The direction to the main door picks the axis to search. For example, dir (1, 0, 0.2)
		// has |x| > |z|, so the cells (x, y-1) and then (x, y+1) are checked; otherwise (x-1, y)
		// and then (x+1, y) are checked.
		Vector3 dir = battle.Battleground.GetBackDoorForUnit(Cop.GridX, Cop.GridY).transform.position - Cop.transform.position;
		int x = Cop.GridX;
		int y = Cop.GridY;
		if (Mathf.Abs(dir.x) > Mathf.Abs(dir.z))
		{
			y = Cop.GridY - 1;
			backDoor = battle.Battleground.GetBackDoorForUnit(x, y);
			if (!backDoor)
			{
				y = Cop.GridY + 1;
				backDoor = battle.Battleground.GetBackDoorForUnit(x, y);
			}
		}
		else
		{
			x = Cop.GridX - 1;
			backDoor = battle.Battleground.GetBackDoorForUnit(x, y);
			if (!backDoor)
			{
				x = Cop.GridX + 1;
				backDoor = battle.Battleground.GetBackDoorForUnit(x, y);
			}
		}
		
		// If neither neighbour has a back door, only the main door opens.
		if (!backDoor)
			return;

        // The null callback means no enemies are shown for this door.
        battle.Battleground.OpenDoorOrWindow(backDoor.EdgeIndex, x, y, null, false, true);
	}
}
