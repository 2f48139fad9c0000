/*
 * Breaks a closed door or window on a grid edge within the cop's extended reach. The cop stands,
 * turns to the edge and plays a kick or window-break animation. At the impact point, the mission
 * hook, the breaking of the edge and the camera reveal of the enemies behind it run in order.
 * Finish waits for both the reveal and the end of the animation, whichever comes last.
 */
using UnityEngine;

public class BreakDoorWindowTacticsAction : TacticsAction
{
  /// <summary>
  /// Cached in SetTarget, because the checks depend on the chosen edge.
  /// </summary>
  private bool isActive;

  public override TacticsActions ActionType => TacticsActions.BreakDoorWindow;

  /// <summary>
  /// An edge index of -1 means no edge has been targeted.
  /// </summary>
  public override bool IsAvailable => edgeIndex != -1 && battle.grid.IsClosedDoorOrWindow(edgeIndex);

  public override bool IsActive => isActive;

  protected override bool HasStandardCallout => false;

  public override void SetTarget(int edgeIndex)
  {
    base.SetTarget(edgeIndex);

    isActive = !Cop.IsCarrying &&
      Cop.ActionPoints >= ActionPointCost &&
      Cop.NoSignificantInjury &&
      battle.Battleground.GetInteractiveDoorsWindowsIndicesForUnitExtendedRange(Cop.GridX, Cop.GridY).Contains(
        edgeIndex);
  }

  public BreakDoorWindowTacticsAction(Cop cop, Battle battle) : base(cop, battle)
  {
  }

  protected override void OnExecute()
  {
    Vector3 lookPosition;
    InteractWithEdgeDirection edgeDirection =
      battle.Battleground.Grid.GetDirectionToInteractiveDoorWindow(Cop.GridX, Cop.GridY, edgeIndex);

    CellData openWindowCell =
      battle.Battleground.Grid.GetOpenDoorWindowCell(Cop.GridX, Cop.GridY, edgeIndex);

    // When facing the edge head-on, the cop looks at the edge itself, 0.7 higher when standing on
    // a raised cell; otherwise it looks at the open cell beside the edge.
    if (edgeDirection == InteractWithEdgeDirection.Center)
    {
      Vector3 heightOffset = Vector3.up * (openWindowCell.Height == CellHeights.Raised ? 0.7f : 0f);
      lookPosition = battle.Battleground.Grid.GetEdgeByIndex(edgeIndex).GetWorldPosition3D() + heightOffset;
    }
    else
    {
      lookPosition = openWindowCell.PositionWorldSpace3D;
    }

    Cop.BeginExecutingAction(ActionType);
    // Two flags let either callback finish the action, only after the other has also completed and
    // only while the cop is still executing.
    bool enemiesShown = false;
    bool actionComplete = false;

    StandUpIfNeeded(lookPosition, () =>
    {
      Cop.LookAtPosition(lookPosition, callback: () =>
      {
        BreakAnimation(edgeDirection, () =>
        {
          battle.Mission.OnDoorWindowOpenedOrBroken(edgeIndex, () =>
          {
            battle.Battleground.BreakDoorOrWindow(edgeIndex, Cop, enemies =>
            {
              battle.CameraController.ShowObjects(Cop, enemies, () =>
              {
                enemiesShown = true;

                if (actionComplete && Cop.IsExecutingAction)
                  Finish();
              });
            }, true, true);

            // The second half of a double door is broken too, with no camera reveal callback.
            DoorData doorDataForEdge = battle.StartData.GetDoorDataForEdge(edgeIndex);

            if (doorDataForEdge != null && doorDataForEdge.IsDoubleDoor)
              battle.Battleground.BreakDoorOrWindow(doorDataForEdge.SecondHalfIndex, Cop, null, true, false);
          });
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

  private void BreakAnimation(InteractWithEdgeDirection edgeDirection, System.Action callback, System.Action endCallback)
  {
    // A closed door gets a kick callout and a sound at the impact moment; any other edge plays the
    // window animation.
    if (battle.grid.Edges[edgeIndex] == EdgeTypes.DoorClosed)
    {
      TacticsCallOuts.DoorKick(Cop);

      Cop.AnimationLibrary.BreakDoor(edgeDirection, () =>
      {
        SoundEffectManager.PlaySound3D("TacticsBreakDoor", Cop.transform.position, 10f, true);
        callback();
      }, endCallback);
    }
    else
    {
      Cop.AnimationLibrary.BreakWindow(edgeDirection, callback, endCallback);
    }
  }
}
