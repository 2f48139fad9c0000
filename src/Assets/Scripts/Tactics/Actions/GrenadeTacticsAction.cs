/*
 * Throws a stun grenade from the cop's items. OnExecute resets the camera and asks the input
 * manager for a target cell within the throw range. A chosen cell starts the throw. When the
 * throw's first callback fires, eligible units around the impact are stunned, one grenade is
 * removed, and Finish runs one second later with the target coordinates.
 */
using UnityEngine;

public class GrenadeTacticsAction : TacticsAction
{
	/// <summary>
	/// Grid-cell ranges passed to both target selection and the throw; the effect range also bounds
	/// the stun scan in DoStun.
	/// </summary>
	const int throwMinRange = 3;
	const int throwMaxRange = 7;
	const int throwEffectRange = 2;

	public override TacticsActions ActionType
	{
		get { return TacticsActions.StunGrenade; }
	}

	public override bool IsAvailable
	{
		get { return target == Cop; }
	}

    public override bool IsActive
    {
        get { return !Cop.IsCarrying && Cop.HandsIsAlright && Cop.Items.Contains(TacticsItems.StunGrenade); }
    }

	public GrenadeTacticsAction (Cop cop, Battle battle) : base(cop, battle)
	{
	}

	protected override void OnExecute()
	{
		battle.CameraController.ResetTarget();
		battle.InputManager.SelectGrenadeThrowTarget(throwMinRange,throwMaxRange, throwEffectRange, 
			delegate(int x, int y) {
				// Coordinates of -1 skip the throw, so no grenade is used and Finish is not called
				// on that path.
				if (x != -1 && y != -1) {
					DoThrow(x, y);
				}
			});
	}

	private void DoThrow(int x, int y)
	{
		Cop.BeginExecutingAction(ActionType);
		Cop.DoGrenadeThrow(x, y, throwMinRange, throwMaxRange, 
			delegate {
                VibrationManager.PlayVibration(VibrationTypes.BigHit);
				DoStun(x,y);
				
				Cop.Items.Remove(TacticsItems.StunGrenade);
				CoroutineScheduler.Invoke(delegate {
					Finish(true, true, null, x, y);
				}, 1f);
			},
			delegate {
            }
		);
    }

	private void DoStun(int x, int y)
	{
        int xpGain = 0;
		// Scans the 5×5 square centred on the impact, using offsets -2 to 2. CanGrenadeAffect
		// decides which of those cells the blast actually reaches.
		for (int dx = -throwEffectRange; dx <= throwEffectRange; dx++) {
			for (int dy = -throwEffectRange; dy <= throwEffectRange; dy++) {
				if (battle.Battleground.CanGrenadeAffect (x, y, x + dx, y + dy, throwEffectRange)) {
					TacticsUnit unit = battle.Battleground.GetObjectInCell (x + dx, y + dy) as TacticsUnit;
					// Skips units that have a torso injury, are dead, are in a safe zone, or are
					// carrying or being carried. Arrested enemies are skipped by the next check.
					if (unit != null && unit.Injury != InjuryBodyParts.Torso && !unit.IsDead && !unit.IsInSafeZone && !unit.IsCarrying && !unit.IsBeingCarried) {
                        if (!(unit is Enemy) || !(unit as Enemy).IsArrested)
                        {
                            var enemy = unit as Enemy;
                            if (enemy != null)
                            {
                                // Strong enemies are still stunned but get no grenade marker.
                                if (!enemy.IsStrong)
                                {
                                    UnitOverlayInfoManager.AddMarker(unit, OverlayMarkers.Grenade);
                                }
                            }
                            else
                            {
                                UnitOverlayInfoManager.AddMarker(unit, OverlayMarkers.Grenade);
                            }
                            unit.GetStunned(2, false, Cop);
                            // XP is earned only for enemies, and civilians are stunned without XP.
                            // Example: two normal enemies and one strong enemy give 2×NormalStunXP
                            // + StrongStunXP.
                            if (unit is Enemy)
                            {
                                var e = unit as Enemy;
                                if (e.IsStrong)
                                {
                                    xpGain += GameParametersDatabase.Instance.StrongStunXP;
                                }
                                else
                                {
                                    xpGain += GameParametersDatabase.Instance.NormalStunXP;
                                }
                            }
                        }
                    }
				}
			}
        }
        // XP is granted once as a total, and not at all when no enemy was stunned.
        if (xpGain > 0)
        {
            Cop.GainXP(xpGain, ActionCategory.Neutral);
        }
    }
}
