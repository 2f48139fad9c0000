/*
 * Lets a cop carrying a lockpick open a closed door or window next to its cell. The action is
 * active only if the cop is not carrying anything and has no torso injury. On execution it plays
 * the perk feedback and finds the edge to open. The cop stands, faces the edge and plays a door or
 * window animation. At the animation's action point the edge opens and the camera shows any
 * enemies it reveals. Finish needs both that reveal and the cop's sit-down to complete, in either
 * order.
 */
using System;
using UnityEngine;

public class LockPickTacticsAction : TacticsAction 
{
    public override TacticsActions ActionType => TacticsActions.LockPick;
	
	public override bool IsAvailable
	{
		get
		{
			return this.target == this.Cop;
		}
	}
	
	public override bool IsActive
	{
		get
		{
            return this.Cop.Items.Contains(TacticsItems.LockPick) && !this.Cop.IsCarrying && this.Cop.Injury != InjuryBodyParts.Torso && CanOpenDoorOrWindow();
        }
	}
	
	public LockPickTacticsAction(Cop cop, Battle battle) : base(cop, battle)
	{
	}
	
	protected override void OnExecute()
	{
		VibrationManager.PlayVibration(VibrationTypes.PerkUsed, false);
		SoundEffectManager.PlaySound3D("TacticsPerkUsed", Cop.transform.position, 10f, true);
		// The edge index is taken from the cop's current cell; OpenAnimation looks it up again the
		// same way.
		int edgeIndex = battle.Battleground.Grid.GetClosedWindowDoorEdgeIndexAroundCell(Cop.GridX, Cop.GridY);
		Vector3 edgePosition = battle.Battleground.Grid.GetEdgeByIndex(edgeIndex).GetWorldPosition3D();
		Cop.BeginExecutingAction(ActionType);
		bool enemiesShown = false;
		bool actionComplete = false;
        StandUpIfNeeded(edgePosition,
        () => {
            Cop.LookAtPosition(edgePosition, false, false, () =>
            {
                OpenAnimation(() =>
                {
                    battle.Battleground.OpenDoorOrWindow(edgeIndex, Cop.GridX, Cop.GridY, enemies =>
                    {
                        battle.CameraController.ShowObjects(Cop, enemies, () =>
                        {
                            enemiesShown = true;
                            // Finish only runs while the cop is still executing, so it is not
                            // called after the action has already ended.
                            if (actionComplete && Cop.IsExecutingAction)
                                Finish();
                        }
                        );
                    },
                    false, true);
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
	
	void OpenAnimation(Action callback, Action endCallback)
	{
		int edgeIndex = battle.Battleground.Grid.GetClosedWindowDoorEdgeIndexAroundCell(Cop.GridX, Cop.GridY);
		// Closed doors get the door-opening animation. Anything else found here gets the window
		// sound and the generic interact animation.
		if (battle.Battleground.Grid.Edges[edgeIndex] == EdgeTypes.DoorClosed)
		{
			Cop.AnimationLibrary.OpenDoorWindow(InteractWithEdgeDirection.Center, callback, endCallback);
		}
		else
		{
			SoundEffectManager.PlaySound3D("TacticsOpenWindow", Cop.transform.position, 10f, true);
			// The first callback, which opens the edge, fires at the interaction point, and
			// endCallback fires when the animation ends.
			Cop.AnimationLibrary.Interact(() => callback(), endCallback);
		}
	}
	
	bool CanOpenDoorOrWindow()
	{
		// True when an interactive door or window is found for the cop's cell.
		return battle.Battleground.GetNormalInteractiveDoorOrWindowForUnit(Cop.GridX, Cop.GridY) != null;
	}
}
