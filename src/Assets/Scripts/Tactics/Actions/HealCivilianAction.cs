/*
 * Heals the civilian on the target cell with a big medkit. The cop stands up toward the civilian's
 * cell, the heal callout plays and the interact animation starts. The animation's first callback
 * removes a big medkit, marks the civilian healed and adds a marker, and the second sits the cop
 * down and finishes.
 */
using UnityEngine;

public class HealCivilianAction : TacticsAction
{
    public HealCivilianAction(Cop cop, Battle battle) : base(cop, battle)
    {

    }

    public override TacticsActions ActionType
    {
        get { return TacticsActions.HealCivilian; }
    }

    protected override bool HasStandardCallout
    {
        get { return false; }
    }

	protected override void OnExecute()
	{
		Cop.BeginExecutingAction(ActionType);
		var civ = battle.Battleground.GetObjectInCell (cell.PositionX, cell.PositionY) as Civilian;
		StandUpIfNeeded (civ.Cell.PositionWorldSpace3D,
			delegate
            {
				TacticsCallOuts.Heal(Cop);
                Cop.AnimationLibrary.Interact(delegate
                {
				    Cop.Items.Remove (TacticsItems.MedKitBig);
    				civ.IsHealed = true;
    				UnitOverlayInfoManager.AddMarker(civ, OverlayMarkers.MedkitBig);
                }, delegate {
                    SitDownIfNeeded(delegate
                    {
                        Finish(true);
                    });
                });
            });
	}
}
