/*
 * Shared behaviour for the small and big medkits; subclasses only choose the kit through
 * IsSmallMedkit. The action is active only if the matching kit is carried and the cop has a leg or
 * hand injury. Execution consumes the kit, stands the cop up, and faces the patient when it is not
 * the cop. Heal then either just stops bleeding, for a small kit on a torso wound, or heals fully.
 * After any recovery animation, another unit's cover is updated and a conscious enemy that is not
 * alert is alerted. Last, the cop sits down and Finish runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class MedkitBaseTacticsAction : TacticsAction 
{
    /// <summary>
    /// The base class defaults to the small kit.
    /// </summary>
    protected virtual bool IsSmallMedkit => true;

	public override bool IsActive
	{
		get
		{
			if (IsSmallMedkit && !this.Cop.Items.Contains(TacticsItems.MedKitSmall))
				return false;
			if (!IsSmallMedkit && !this.Cop.Items.Contains(TacticsItems.MedKitBig))
				return false;
			// A torso injury or no injury leaves the action inactive. The check is on the cop, not
			// on the target.
			return (this.Cop.Injury == InjuryBodyParts.Leg || this.Cop.Injury == InjuryBodyParts.Hand);
		}
	}
	
	public override bool IsAvailable
	{
		get
		{
			return this.target == this.Cop;
		}
	}
	
	protected override bool HasStandardCallout
	{
		get
		{
			// For other targets, the explicit TacticsCallOuts.Heal calls in StopBleeding and
			// HealFully are used.
			return target == this.Cop;
		}
	}

	public MedkitBaseTacticsAction(Cop cop, Battle battle) : base(cop, battle)
	{
	}
	
	protected override void OnExecute()
	{
		var injuredUnit = target as TacticsUnit;		
		battle.CameraController.ResetTarget();
        // If a grid coordinate is -1 or the target is not a TacticsUnit, nothing happens: no kit
        // is used and the action is not begun.
        if (target.GridX != -1 && target.GridY != -1 && injuredUnit != null)
        {            
            Cop.BeginExecutingAction(ActionType);
            // The kit is removed before any animation plays.
            if (IsSmallMedkit)
                Cop.Items.Remove(TacticsItems.MedKitSmall);
            else
                Cop.Items.Remove(TacticsItems.MedKitBig);
                
		    // A null position is passed when healing self, so no facing target is given.
		    StandUpIfNeeded(injuredUnit != Cop ? injuredUnit.transform.position : (Vector3?)null, 
            () => {
                if (injuredUnit != Cop)
                {
                    Cop.LookAtPosition(target.GridWorldPosition3D, false, true, () => Heal(injuredUnit));
                }
                else
                {
                    Heal(injuredUnit);
                }
            });
        }		
	}
	
	void Heal(TacticsUnit injuredUnit)
	{
		// A small kit only stops the bleeding of a torso wound; every other case gets a full heal.
		if (injuredUnit.Injury == InjuryBodyParts.Torso && IsSmallMedkit)
		{
			StopBleeding(injuredUnit);
		}
		else
		{
			HealFully(injuredUnit);
		}
	}
	
	private void StopBleeding(TacticsUnit injuredUnit)
	{
		if (target != Cop)
			TacticsCallOuts.Heal(Cop);

        Cop.AnimationLibrary.Interact(() => {
			injuredUnit.StopBloodloss();
			DoMarker(injuredUnit);
		}, 
		() => {
			SitDownIfNeeded(() =>
			{
				Finish();
			    UnitOverlayInfoManager.RemoveAllPremanentMarkersForObject(injuredUnit.transform);
			});
		});
	}
	
	private void HealFully(TacticsUnit injuredUnit)
	{
		// These are captured before Heal changes the unit, so the animation choice uses the injury
		// as it was before healing.
		bool noSignifInjury = injuredUnit.NoSignificantInjury;
		var injuryType = injuredUnit.Injury;
		if (target != Cop)
			TacticsCallOuts.Heal(Cop);

		Cop.AnimationLibrary.Interact(() => {
			// The flag passed is true only for a torso injury outside the bonus mission location.
			injuredUnit.Heal(injuryType == InjuryBodyParts.Torso && GameManager.State.Tactics.Location != RiptonMapLocations.BonusMission);
			DoMarker(injuredUnit);
		}, 

		() => {
			DoHealAnimation(injuredUnit, injuryType, noSignifInjury, () => {
				if (target != Cop)
				{
					UpdateCover(injuredUnit, () => FinishUp(injuredUnit));
				}
				else
				{
					FinishUp(injuredUnit);
				}
				
			});
		});
	}
	
	private void DoHealAnimation(TacticsUnit injuredUnit, InjuryBodyParts injuryType, bool noSignifInjury, Action callback)
	{
		// There is no recovery animation for a minor injury or for an arrested enemy.
		if (noSignifInjury || (injuredUnit as Enemy ?? null) != null && ((Enemy)injuredUnit).IsArrested)
		{
			callback();
			return;
		}
		
		injuredUnit.AnimationLibrary.SetInjury(injuredUnit.EffectiveInjury);
		if (injuryType == InjuryBodyParts.Torso)
		{
			injuredUnit.AnimationLibrary.StandUpFromTorsoInjury(callback);
		}
		else if (injuryType == InjuryBodyParts.Leg && !injuredUnit.HasResilienceSkill && Cop != injuredUnit)
		{ 
			injuredUnit.AnimationLibrary.StandUp(() => callback());
		}
		else
		{
			callback();
		}
	}
	
	void FinishUp(TacticsUnit injuredUnit)
	{
		var enemy = injuredUnit as Enemy;
    	// An enemy healed this way that is conscious and not already alert is put into alert at
    	// the cop's cell.
    	if (enemy != null && enemy.IsConscious && !enemy.IsInAlert)
    	{
        	enemy.PutInAlertState(Cop.GridX, Cop.GridY, true);	
    	}

        SitDownIfNeeded(() => {
			Finish();
		    // Permanent markers are removed after Finish.
		    UnitOverlayInfoManager.RemoveAllPremanentMarkersForObject(injuredUnit.transform);
		});
	}
	
	void DoMarker(TacticsUnit injuredUnit)
	{
		if (IsSmallMedkit)
			UnitOverlayInfoManager.AddMarker(injuredUnit, OverlayMarkers.MedkitSmall, 0);
		else
			UnitOverlayInfoManager.AddMarker(injuredUnit, OverlayMarkers.MedkitBig, 0);
	}
}
