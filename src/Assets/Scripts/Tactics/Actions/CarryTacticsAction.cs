/*
 * Picks up a unit or a loot box from a cell orthogonally next to the cop. SetTarget caches whether
 * the action is active. OnExecute either takes OverrideObejct directly or asks the input manager
 * for a cell. PickUp then chains asynchronous steps, each started from the previous step's
 * callback: stand up, face the object, pick it up, optionally pan the camera over safe zones, show
 * the one-time safe-zone tutorial, refresh the grid and walkable overlay, and finish. The nesting
 * fixes that order, so moving a step outside its callback would run it before the earlier
 * animation completes.
 */
using System;

public class CarryTacticsAction : TacticsAction
{
    /// <summary>
    /// Result computed in SetTarget; it keeps its last value until SetTarget runs again.
    /// </summary>
    private bool isActive;

    public override bool IsAvailable
    {
        get
        {
            // Reports unavailable for every target; whether the action can be used is tracked
            // separately through IsActive.
            return false;
        }
    }

    public override bool IsActive
    {
        get { return isActive; }
    }

    public override TacticsActions ActionType
    {
        get { return TacticsActions.Carry; }
    }

	/// <summary>
	/// When set, OnExecute picks up this object directly and skips cell selection.
	/// </summary>
	public TacticsObject OverrideObejct { get; set; }

    public override int ActionPointCost
    {
        get { return 0; }
    }

    public CarryTacticsAction(Cop cop, Battle battle) : base(cop, battle)
    {

    }

    public override void SetTarget(TacticsObject target)
    {
        base.SetTarget(target);

        // Only a target equal to the cop itself can activate the action. The four CanPickup checks
        // cover the east, west, north and south neighbours and no diagonals; for a cop at (4,7)
        // they test (5,7), (3,7), (4,8) and (4,6). With a cost of 0, the action-point check passes
        // for any non-negative points.
        if (target == Cop)
        {
            isActive = !Cop.IsCarrying && Cop.ActionPoints >= ActionPointCost && Cop.NoSignificantInjury &&
                       (CanPickup(1, 0) || CanPickup(-1, 0) || CanPickup(0, 1) || CanPickup(0, -1));
        }
        else
        {
            isActive = false;
        }
    }

    protected override void OnExecute()
    {
		if (OverrideObejct != null) {
			PickUp (OverrideObejct);
		} else {
			battle.InputManager.SelectCarryTarget (true, (int x, int y) => {
				// A callback with -1 coordinates picks nothing up, so PickUp and Finish are not
				// reached on that path.
				if (x != -1 && y != -1) {
					TacticsObject obj = battle.Battleground.GetObjectInCell (x, y);
					PickUp (obj);
				}
			});
		}
    }

    private void PickUp(TacticsObject obj)
    {
        // Pins are cleared and the action begins before the first animation step starts.
        battle.TacticsUI.ObjectPinManager.ClearAllPins();
        Cop.BeginExecutingAction(ActionType);
        StandUpIfNeeded(obj.transform.position, delegate
            {
                Cop.LookAtPosition(obj.transform.position, false, true, delegate
                    {
                        DoPickUp(obj, delegate
                            {
                                DoSafeZoneTutorial(battle, delegate
                                    {
                                        // These updates run last, after the tutorial window's
                                        // callback, and only then is Finish called with success.
                                        battle.Battleground.UpdateGridForCharacter(Cop);
                                        battle.InputManager.WalkableVisualizer.ForceUpdate();
                                        Finish(true);
                                    });
                            });
                    });
            });
    }

    private void DoPickUp(TacticsObject obj, Action callback)
    {
        // The mission is notified before any pick-up animation starts, on both the unit path and
        // the box path.
        battle.Mission.OnObjectPickedUp(obj);

        // Units go through PickUpBody directly. Any other object is cast to TacticsLootBox and
        // picked up only after the cop switches to empty-handed.
        if (obj is TacticsUnit)
        {
            Cop.PickUpBody(obj as TacticsUnit, delegate
                {
                    var unit = obj as TacticsUnit;
                    // Enemy and Civilian each carry their own ShowSafeZoneOnCollect flag; other
                    // unit types go straight to the callback without camera panning.
                    if (unit is Enemy)
                    {
                        if ((unit as Enemy).ShowSafeZoneOnCollect)
                        {
                            CameraFocusRecursive(0, callback);
                        }
                        else
                        {
                            callback();
                        }
                    }
                    else if (unit is Civilian)
                    {
                        if ((unit as Civilian).ShowSafeZoneOnCollect)
                        {
                            CameraFocusRecursive(0, callback);
                        }
                        else
                        {
                            callback();
                        }
                    }
                    else
                    {
                        callback();
                    }
                });
        }
        else
        {
            Cop.SwitchToEmptyHanded(delegate
                {
                    Cop.PickUpBox(obj as TacticsLootBox, delegate
                        {
                            if ((obj as TacticsLootBox).Data.ShowSafeZoneOnCollect)
                            {
                                CameraFocusRecursive(0, callback);
                            }
                            else
                            {
                                callback();
                            }
                        });
                });
        }
    }

    /// <summary>
    /// Walks SafeZoneCells from index onward, panning the camera to each cell that has
    /// SafeZoneCameraFocus set and is an active safe zone. It waits for the camera callback before
    /// moving on, while cells that don't qualify are skipped without waiting. Past the last index
    /// it focuses back on the cop and runs callback. Example: with three safe-zone cells where only
    /// index 1 qualifies, the calls go 0, then 1 (pan and wait), then 2, then 3, then the camera
    /// returns to the cop.
    /// </summary>
    public void CameraFocusRecursive(int index, Action callback)
    {
        if (index < battle.grid.SafeZoneCells.Count)
        {
            if (battle.grid.cells[battle.grid.SafeZoneCells[index]].SafeZoneCameraFocus
                && battle.Battleground.IsActiveSafeZone(
                    battle.grid.cells[battle.grid.SafeZoneCells[index]].PositionX,
                    battle.grid.cells[battle.grid.SafeZoneCells[index]].PositionY))
            {
                // A temporary GameObject gives the camera a transform at the cell's world
                // position. It is destroyed in the completion delegate after the next recursion
                // step has been started.
                var tempGamObject = new UnityEngine.GameObject();
                tempGamObject.transform.position = battle.grid.cells[battle.grid.SafeZoneCells[index]].PositionWorldSpace3D;
                battle.CameraController.SetTarget(tempGamObject.transform, UnityEngine.Vector2.zero, true,
                    delegate
                        {
                            CameraFocusRecursive(++index, callback);
                            UnityEngine.GameObject.Destroy(tempGamObject);
                        }, 0);
            }
            else
            {
                CameraFocusRecursive(++index, callback);
            }
        }
        else
        {
            battle.CameraController.SetTarget(Cop.gameObject.transform, UnityEngine.Vector2.zero, true, callback);
        }
    }

    /// <summary>
    /// Shows the safe-zone tutorial at most once per saved settings. If the flag is already set, or
    /// the mission is the intro tutorial location or horde mode, it only invokes callback, skipping
    /// a null callback. Otherwise it sets and saves the flag before opening the window, and the
    /// window receives the callback.
    /// </summary>
    public static void DoSafeZoneTutorial(Battle battle, Action callback)
    {
        if (GameSettings.Current.Tutorial.SafeZoneTutorial
            || battle.Mission.Location == RiptonMapLocations.TutorialIntro
            || battle.Mission.IsHordeMode)
        {
            if (callback != null)
            {
                callback();
            }
        }
        else
        {
            GameSettings.Current.Tutorial.SafeZoneTutorial = true;
            GameSettings.Current.Save();
            BaseWindowSingleton<TutorialWithIconWindow>.Instance.ShowSingle(null, "Tutorial_SafeZones", "SafeZoneIcon",
                callback);
        }
    }

    /// <summary>
    /// Asks the battleground whether an object can be picked up from the cop's cell at the given
    /// offset.
    /// </summary>
    private bool CanPickup(int xOffset, int yOffset)
    {
        return battle.Battleground.CanPickup(
            Cop.GridX,
            Cop.GridY,
            Cop.GridX + xOffset,
            Cop.GridY + yOffset);
    }
}
