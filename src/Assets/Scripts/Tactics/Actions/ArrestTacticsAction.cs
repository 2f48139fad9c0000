/*
 * Lets a cop arrest a nearby living enemy whose injury isn't to the torso. Executing runs the
 * arrest directly, unless the enemy freezes cops in close combat and the cop isn't invincible;
 * then the cop stands, turns and runs DoLeaderFreeze. The arrest chains the cop's roll, the
 * enemy's and cop's animations, and a snap back to the cell, then calls Finish.
 */
using UnityEngine;

public class ArrestTacticsAction : CloseRangeTacticsAction
{
  public override bool IsAvailableUnderCover => true;

  public override TacticsActions ActionType => TacticsActions.Arrest;

  protected override bool HasStandardCallout => false;

  public override bool IsAvailable =>
    TargetIsCloseRange && TargetIsAliveEnemy && (target as Enemy).Injury != InjuryBodyParts.Torso;

  public override bool IsActive =>
    !Cop.IsCarrying && Cop.HandsIsAlright && !(target as Enemy).IsArrested;

  /// <summary>
  /// Warns about distance only when the action is inactive and the target isn't in an adjacent
  /// cell.
  /// </summary>
  public override string AdditionalInfo
  {
    get
    {
      if (!IsActive && !TargetIsRightNextCell)
        return TextDatabase.Localize("ArrestDistanceWarning", true);

      return null;
    }
  }

  public ArrestTacticsAction(Cop cop, Battle battle) : base(cop, battle)
  {
  }

  /// <summary>
  /// Chance is set only for Enemy targets; other targets keep the previous value.
  /// </summary>
  public override void SetTarget(TacticsObject target)
  {
    base.SetTarget(target);

    if (target is Enemy enemy)
      Chance = Cop.GetActionChance(ActionType, enemy);
  }

  protected override void OnExecute()
  {
    Cop.BeginExecutingAction(ActionType);

    if (!Enemy.WillFreezeCopsInCloseCombat || Cop.IsInvincible)
    {
      DoArrestAction();
    }
    else
    {
      StandUpIfNeeded(target.transform.position, () =>
      {
        Cop.LookAtPosition(target.transform.position, callback: DoLeaderFreeze);
      });
    }
  }

  private void DoArrestAction()
  {
    // Grid distance is 1 for side neighbours and about 1.41 for diagonal ones, so 1.1 separates
    // the two and picks the diagonal finishing animation.
    bool isDiagonal = CellData.DistanceInCells(Enemy.GridX, Enemy.GridY, Cop.GridX, Cop.GridY) > 1.1f;
    VibrationManager.PlayVibration(VibrationTypes.PerkUsed);
    SoundEffectManager.PlaySound3D("TacticsPerkUsed", Cop.transform.position, 10f, true);

    Cop.DoAction(ActionType, Enemy, success =>
    {
      if (success)
      {
        Enemy.Arrest(Cop);
        UnitOverlayInfoManager.AddMarker(target, OverlayMarkers.Arrest);

        Enemy.AnimationLibrary.Arrest(() =>
        {
          Cop.VerticalAim.StopAiming();
          Cop.AnimationLibrary.StopAiming();
          Cop.AnimationLibrary.FinishArrest(isDiagonal, () =>
          {
            // Snaps the cop back to its cell centre, because the finishing animation can move it.
            Cop.transform.position = Cop.Battle.grid.GetCellBy2DCoords(Cop.GridX, Cop.GridY).PositionWorldSpace3D;
            Cop.FinishAction(Enemy, success, () =>
            {
              if (Enemy.IsArrested && Enemy.ShouldDisappearWhenArrested)
                Enemy.Disappear();

              Finish(success);
            });
          });
        });
      }
      else
      {
        // On failure, the action is finished before the enemy reacts to the failed attempt.
        UnitOverlayInfoManager.AddMarker(target, OverlayMarkers.Miss);
        Cop.VerticalAim.StopAiming();
        Cop.AnimationLibrary.StopAiming();
        Finish(success);
        Enemy.OnCopActionFailed();
      }

      return 0;
    }, () => { });
  }
}
