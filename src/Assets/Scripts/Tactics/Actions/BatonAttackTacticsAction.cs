/// <summary>
/// Strikes a close-range target with a baton the cop carries, stunning it for two turns; no torso
/// or arrest checks apply, only whether the target can be stunned. Execution stands the cop up and
/// turns it to the target. It then either plays the strike or runs DoLeaderFreeze under the same
/// freeze rule as arrest, and it sits back down before Finish.
/// </summary>
public class BatonAttackTacticsAction : CloseRangeTacticsAction
{
  public override bool IsAvailableUnderCover => true;

  public override TacticsActions ActionType => TacticsActions.Baton;

  public override bool IsAvailable => TargetIsCloseRange && TargetCanBeStunned;

  public override bool IsActive =>
    !Cop.IsCarrying && Cop.HandsIsAlright && Cop.Items.Contains(TacticsItems.Baton);

  public BatonAttackTacticsAction(Cop cop, Battle battle) : base(cop, battle)
  {
  }

  protected override void OnExecute()
  {
    Cop.BeginExecutingAction(ActionType);

    StandUpIfNeeded(target.transform.position, () =>
    {
      Cop.LookAtPosition(target.transform.position, callback: () =>
      {
        if (!Enemy.WillFreezeCopsInCloseCombat || Cop.IsInvincible)
          DoBatonAttack();
        else
          DoLeaderFreeze();
      });
    });
  }

  private void DoBatonAttack()
  {
    Cop.AnimationLibrary.BatonAttack(() =>
    {
      VibrationManager.PlayVibration(VibrationTypes.SmallHit);
      int stunTurns = 2;

      // The baton marker is shown only for non-strong enemies, but the stun is applied either way.
      if (!(target as Enemy).IsStrong)
        UnitOverlayInfoManager.AddMarker(target, OverlayMarkers.Baton);

      (target as Enemy).GetStunned(stunTurns, false, Cop, true);
    }, () => SitDownIfNeeded(() => Finish()));
  }
}
