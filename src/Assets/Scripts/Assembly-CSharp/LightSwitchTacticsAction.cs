/*
 * Toggles the lights of a room from a switch cell the cop stands on. The room comes from the
 * switch data for that cell, and a helper GameObject is moved to the room centre so the camera can
 * pan there. The cop stands, faces the switch and interacts; the camera then moves to the room,
 * the light toggles, and a sound plays. After one second the camera returns to the cop, the grid
 * is updated, and the cop sits down before Finish.
 */
using UnityEngine;

public class LightSwitchTacticsAction : TacticsAction 
{
	/// <summary>
	/// Created on first use and reused by later executions.
	/// </summary>
	private GameObject fakeTarget;
	
    public override TacticsActions ActionType => TacticsActions.LightSwitch;

    public override bool IsAvailable
	{
		get
		{
			return this.target == this.Cop && battle.grid.GetCellBy2DCoords(Cop.GridX, Cop.GridY).Content == CellContent.LightSwitch;		
		}
	}
	
	public LightSwitchTacticsAction(Cop cop, Battle battle) : base(cop, battle)
	{
	}
	
	protected override void OnExecute()
	{
		Cop.BeginExecutingAction(ActionType);
		var c = battle.grid.GetCellBy2DCoords(Cop.GridX, Cop.GridY);
		int roomId = battle.StartData.GetLightSwitchData(c).RoomId;
		// RoomId is offset by one against RoomBounds, so room 1 reads index 0.
		Vector3 roomCenter = battle.grid.RoomBounds[roomId - 1].Center;
		if (fakeTarget == null)
		{
			fakeTarget = new GameObject("LightSwitchRoomCenter");
		}

		fakeTarget.transform.position = roomCenter;
		// The switch sits one unit ahead of the cop along the cell's content rotation.
		Vector3 switchPos = Cop.GridWorldPosition3D + c.ContentRotation * Vector3.forward;
        StandUpIfNeeded(switchPos, () => {
			Cop.LookAtPosition(switchPos, false, false, () =>
			{
				Cop.AnimationLibrary.Interact(() =>
				{
					battle.CameraController.SetTarget(fakeTarget.transform, Vector2.zero, false, () =>
					{
						battle.Battleground.ToggleLight(roomId);
						// The light state is read after toggling, so the sound matches the new
						// state.
						SoundEffectManager.PlaySound3D(battle.Battleground.IsLightOn(roomId) ? "LampOn" : "LampOff", roomCenter, 10f, true);
						CoroutineScheduler.Invoke(() =>
						{
							battle.CameraController.SetTarget(Cop.transform, Vector2.zero, true, () =>
							{
								// The cop's grid data is refreshed after the lighting change and
								// before the cop sits down.
								battle.Battleground.UpdateGridForCharacter(Cop);
								SitDownIfNeeded(() => Finish());
							}, 0f);
						}, 1f);
					}, 0f);
				});
			});
		});
	}
}
