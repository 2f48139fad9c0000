/*
 * Lets a cop standing on a camera-feed cell use it. The camera visits each hidden, free, living
 * enemy in the feed's room one after another and then returns to the cop. Revealed enemies keep an
 * outline until the current phase ends, when OnPhaseEnded unsubscribes itself and clears them.
 */
using System.Collections.Generic;
using UnityEngine;

public class CameraFeedTacticsAction : TacticsAction
{
  /// <summary>
  /// Outlines added during the feed, held until phase end so they can be removed together.
  /// </summary>
  private List<OutlineEffect> outlines = new List<OutlineEffect>();

  public override TacticsActions ActionType => TacticsActions.CameraFeed;

  /// <summary>
  /// The cop must target itself and stand on a CameraFeed cell.
  /// </summary>
  public override bool IsAvailable =>
    target == Cop && battle.grid.GetCellBy2DCoords(Cop.GridX, Cop.GridY).Content == CellContent.CameraFeed;

  public CameraFeedTacticsAction(Cop cop, Battle battle) : base(cop, battle)
  {
  }

  protected override void OnExecute()
  {
    Cop.BeginExecutingAction(ActionType);
    CellData cellBy2DCoords = battle.grid.GetCellBy2DCoords(Cop.GridX, Cop.GridY);
    int roomId = battle.StartData.GetCameraFeedData(cellBy2DCoords).RoomId;
    // The switch is one unit ahead of the cop along the cell content's rotation.
    Vector3 switchPos = Cop.GridWorldPosition3D + cellBy2DCoords.ContentRotation * Vector3.forward;

    StandUpIfNeeded(switchPos, () =>
    {
      Cop.LookAtPosition(switchPos, callback: () =>
      {
        Cop.AnimationLibrary.Interact(() =>
        {
          // Subscribed on each use and removed in OnPhaseEnded, so every outline is cleared once
          // per phase.
          battle.PhaseController.OnPhaseEnded += OnPhaseEnded;

          ShowEnemy(0, roomId, () =>
            SitDownIfNeeded(() => Finish()));
        });
      });
    });
  }

  /// <summary>
  /// Scans from index for the next enemy that is hidden, not arrested, alive and in the room,
  /// outlines it, then pans to it and recurses from the following index. Example: with matches at 1
  /// and 4, the camera visits 1, then 4, then finds none and returns to the cop. With no match it
  /// returns at once, turns off zoom-out and runs the callback.
  /// </summary>
  private void ShowEnemy(int index, int roomId, System.Action callback)
  {
    Enemy unit = null;

    while (index < battle.PhaseController.EnemyPhase.UnitsCount)
    {
      Enemy unit1 = battle.PhaseController.EnemyPhase[index] as Enemy;
      int cellIndex = battle.grid.GetCellIndex(unit1.GridX, unit1.GridY);

      if (!unit1.IsVisible && !unit1.IsArrested && !unit1.IsDead &&
        battle.grid.CellRoomIds[cellIndex] == roomId)
      {
        unit = unit1;
        break;
      }

      ++index;
    }

    if (unit != null)
    {
      outlines.Add(OutlineEffectManager.SetOutline(unit.gameObject, null, unit.OutlineColor));
      battle.CameraController.SetTarget(unit.transform, Vector2.zero, callback: () =>
      {
        ShowEnemy(index + 1, roomId, callback);
      });
    }
    else
    {
      battle.CameraController.SetTarget(Cop.transform, Vector2.zero, true, () =>
      {
        battle.CameraController.IsZoomedOut = false;
        callback();
      });
    }
  }

  private void OnPhaseEnded()
  {
    battle.PhaseController.OnPhaseEnded -= OnPhaseEnded;
    ClearOutlines();
  }

  private void ClearOutlines()
  {
    foreach (OutlineEffect outlineEffect in outlines)
      outlineEffect.ClearOutline();

    outlines.Clear();
  }
}
