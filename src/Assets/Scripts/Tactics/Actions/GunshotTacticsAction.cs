/*
 * Gun attack on an enemy in one of three forms fixed at construction: plain, aimed (costs 2
 * points) or multiple shots (needs 3 bullets). The action's own OnExecute is empty. It owns four
 * body-part sub-actions whose chances it fills in SetTarget, and executing one of them calls back
 * into OnABodyPartSelected, which runs the shot sequence. That method drives Cop.DoAction with a
 * per-shot callback that spends bullets, registers noise, applies damage on the first hit and may
 * grant one retry for the adrenaline rush skill. It then waits through InvokeWhen until shooting
 * and injury are both done before calling FinishGunshot.
 */
using UnityEngine;

public class GunshotTacticsAction : TacticsAction
{
	/// <summary>
	/// One sub-action per body part, each holding the chance computed for the current target.
	/// </summary>
	private GunshotBodyPartAction shootHand;
	private GunshotBodyPartAction shootLeg;
	private GunshotBodyPartAction shootTorso;
	private GunshotBodyPartAction shootHead;
	/// <summary>
	/// Fixed at construction; when both are true, isAimed decides the action type and cost, and
	/// isMultiple still sets the bullet count.
	/// </summary>
	private bool isAimed;
	private bool isMultiple;

    public override TacticsActions ActionType
	{
        get { return isAimed ? TacticsActions.AimedShot : (isMultiple ? TacticsActions.MultipleGunshots : TacticsActions.Gun); }
    }

    public override int ActionPointCost
    {
        get { return isAimed ? 2 : 1; }
    }

    public override bool IsNoisy
    {
        get
        {
            // A silencer on the active weapon makes the shot quiet; otherwise the base rule
            // decides.
            return (Cop.ActiveWeapon == null ||
                    Cop.ActiveWeapon.Item == null ||
                    Cop.ActiveWeapon.Item.Attachment != TacticsItems.Silencer)
                   && base.IsNoisy;
        }
    }

    public override string Title
    {
        get
        {
            // Appends the weapon in parentheses, with any attachment after a plus sign, giving a
            // title of the form "title (item + attachment)".
            var result = base.Title;
            var activeItem = Cop?.ActiveWeapon?.Item;
            if (activeItem != null)
            {
                result += " (" + activeItem.Item.GetName();
                if (activeItem.Attachment != TacticsItems.None)
                {
                    result += " + " + activeItem.Attachment.GetName();
                }

                result += ")";
            }
            return result;
        }
    }

    public override bool IsAvailable
    {
		get
        {
	        // Plain shots also require the enemy not to be arrested; aimed and multiple shots
	        // accept any alive enemy target.
	        return ActionType == TacticsActions.Gun ? TargetIsAliveEnemy && !((target as Enemy).IsArrested) : TargetIsAliveEnemy;        
	        }
    }

    public override bool IsActive
    {
        get
        {
            // Plain shots need no skill, while aimed and multiple shots need CopHasSkill. The cop
            // also needs working hands, free hands, enough bullets and enough action points, and
            // the enemy must exist and be killable.
            return (ActionType == TacticsActions.Gun || CopHasSkill) && Cop.HandsIsAlright &&
                !Cop.IsCarrying &&
                Cop.NumBulletsInGun >= NumNeededBullets && Cop.ActionPoints >= ActionPointCost&& Enemy != null &&
                Enemy.CanBeKilled;
        }
    }

	public int NumNeededBullets
	{
		get { return isMultiple ? 3 : 1; }
	}

	public GunshotTacticsAction (Cop cop, Battle battle, bool isAimed, bool isMultiple) : base(cop, battle)
	{
		this.isAimed = isAimed;
		this.isMultiple = isMultiple;

		SubActions = new System.Collections.Generic.List<TacticsAction>();
		shootHand = new GunshotBodyPartAction(cop, battle, TacticsActions.ShootHand, OnABodyPartSelected);
		SubActions.Add(shootHand);
		shootLeg = new GunshotBodyPartAction(cop, battle, TacticsActions.ShootLeg, OnABodyPartSelected);
		SubActions.Add(shootLeg);
		shootTorso = new GunshotBodyPartAction(cop, battle, TacticsActions.ShootTorso, OnABodyPartSelected);
		SubActions.Add(shootTorso);
		shootHead = new GunshotBodyPartAction(cop, battle, TacticsActions.ShootHead, OnABodyPartSelected);
		SubActions.Add(shootHead);
	}

	public override void SetTarget(TacticsObject target)
	{
		base.SetTarget(target);

		shootHand.SetChance(GetChance(InjuryBodyParts.Hand));
		shootLeg.SetChance(GetChance(InjuryBodyParts.Leg));
		shootTorso.SetChance(GetChance(InjuryBodyParts.Torso));
		shootHead.SetChance(GetChance(InjuryBodyParts.Head));

		// The overall Chance is the best of the four body-part chances.
		Chance = Mathf.Max(new[] {shootHand.Chance, shootLeg.Chance, shootTorso.Chance, shootHead.Chance});
	}

	private float GetChance(InjuryBodyParts bodyPart)
	{
		Enemy e = target as Enemy;
		// A non-enemy target, or a shot that CanShoot rejects, gives 0 for every body part.
		if (e == null)
		{
			return 0;
		}

		int crowded;
		int crowdedFar;
		int crowdedNear;
		int distance;

		int includedEnemies, includedWantedEnemies;
		if (
			!battle.Battleground.CanShoot(
				Cop,
				e,
				out crowded,
				out crowdedFar,
				out crowdedNear,
				out distance,
				out includedEnemies, out includedWantedEnemies, 
				Cop.CurrentShotRange))
		{
			return 0;
		}

		// The aimed and multiple flags are set only for the GetActionChance call and cleared right
		// after, so they are not left set on the cop.
		Cop.IsDoingAimedShot = isAimed;
		Cop.IsDoingMultipleShots = isMultiple;
		float chance = Cop.GetActionChance(bodyPart.GetAction(), e, crowded, crowdedFar, distance, includedEnemies, includedWantedEnemies);
		Cop.IsDoingMultipleShots = false;
		Cop.IsDoingAimedShot = false;

        return chance;
	}

	protected override void OnExecute()
	{
	}

    /// <summary>
    /// Body-part entry that is always available and active at zero cost. Its Execute hands off to
    /// the parent's callback with its own action type instead of running its own OnExecute.
    /// </summary>
    private class GunshotBodyPartAction : TacticsAction
    {
        private float chance;
		private TacticsActions bodyPartAction;
		private System.Action<TacticsActions, System.Action> callback;

        public override TacticsActions ActionType
        {
			get { return bodyPartAction; }
        }

        public override bool IsAvailable
        {
            get { return true; }
        }

        public override bool IsActive
        {
            get { return true; }
        }

        public override int ActionPointCost
        {
            get { return 0; }
        }

        public override float Chance
        {
            get { return chance; }
        }

        public override bool IsNoisy
        {
            get
            {
                return (Cop.ActiveWeapon == null ||
                        Cop.ActiveWeapon.Item == null ||
                        Cop.ActiveWeapon.Item.Attachment != TacticsItems.Silencer)
                       && base.IsNoisy;
            }
        }

        public GunshotBodyPartAction(Cop cop, Battle battle, TacticsActions bodyPartAction, System.Action<TacticsActions, System.Action> callback): base(cop, battle)
        {
			this.bodyPartAction = bodyPartAction;
			this.callback = callback;
        }

		public void SetChance(float chance)
		{
			this.chance = chance;
		}

        public override void Execute(System.Action callback, bool doCallout = true)
        {
            this.callback(bodyPartAction, callback);
        }

        protected override void OnExecute()
        {
        }

        private InjuryBodyParts GetBodyPart(TacticsActions bodyPartAction)
		{
            // Maps the four shoot actions to body parts and throws for any other action.
            switch (bodyPartAction)
				{
                case TacticsActions.ShootHand:
                    return InjuryBodyParts.Hand;
                case TacticsActions.ShootLeg:
                    return InjuryBodyParts.Leg;
                case TacticsActions.ShootTorso:
                    return InjuryBodyParts.Torso;
                case TacticsActions.ShootHead:
                    return InjuryBodyParts.Head;
                default:
                    throw new System.Exception("Invalid action: " + bodyPartAction);
				}
		}
    }

	private void OnABodyPartSelected(TacticsActions action, System.Action callback)
	{
		// The parent's Execute runs with the callback before the shot starts; the parent's own
		// OnExecute is empty.
		Execute (callback);

		bool gunshotDone = false;
		bool injuryDone = false;
		bool successShot = false;

		WeaponTypes weaponType = Cop.ActiveWeapon.WeaponType;

		Cop.BeginExecutingAction (this.ActionType);
		if (isAimed)
		{
			Cop.IsDoingAimedShot = true;
			VibrationManager.PlayVibration (VibrationTypes.PerkUsed);
            SoundEffectManager.PlaySound3D("TacticsPerkUsed", Cop.transform.position);
            UnitOverlayInfoManager.AddMarker(Cop, OverlayMarkers.AimedShot);
        }

		if (isMultiple)
		{
			Cop.IsDoingMultipleShots = true;
			VibrationManager.PlayVibration (VibrationTypes.PerkUsed);
            SoundEffectManager.PlaySound3D("TacticsPerkUsed", Cop.transform.position);
            UnitOverlayInfoManager.AddMarker(Cop, OverlayMarkers.MultipleGunshots);
        }

		bool adrenalineRush = false;
		// Adrenaline rush applies only to plain shots with at least 2 bullets loaded, allowing one
		// extra try after a miss.
		if (!isAimed && !isMultiple && Cop.EmployeeData.Stats.Skills.Contains(TacticsSkills.AdrenalineRush) && Cop.NumBulletsInGun >= 2)
		{
			adrenalineRush = true;
		}

		int numShotsLeft = isMultiple? 3 : 1;
		bool hit = false;
		bool retrying = false;
		// Each shot callback returns a float to DoAction: a random 1.1–1.4 on the adrenaline retry
		// path and 0 otherwise. The second delegate marks the whole gunshot sequence as done.
		Cop.DoAction (action, Enemy, delegate(bool success) {
			Cop.VerticalAim.StopAiming ();
			
			//play sound
			Cop.PlayGunshotSound (Cop.ActiveWeapon.Sound);
			
			VibrationManager.PlayVibration (success ? VibrationTypes.BigHit : VibrationTypes.SmallHit);
			successShot = success;
			Cop.NumBulletsInGun--;
			RegisterGunshotNoise();
			Cop.ActiveWeapon.Item.OnUsed(Cop);

			--numShotsLeft;

			// On a miss with adrenaline rush pending, the flag is consumed so the retry happens
			// only once, one shot is granted, and the hit and miss handling below is skipped for
			// this shot.
			if (!success && adrenalineRush)
			{
				gunshotDone = false;
				retrying = true;
				adrenalineRush = false;
				UnitOverlayInfoManager.AddMarker(target, OverlayMarkers.Miss);

				SoundEffectManager.PlaySound3D("TacticsPerkUsed", Cop.transform.position);
				UnitOverlayInfoManager.AddMarker(Cop, OverlayMarkers.AdrenalineRush);
				
				numShotsLeft = 1;
				return Random.Range(1.1f, 1.4f);
			}
			else
			{
				retrying = false;
			}

			// Damage is applied only on the first successful shot, so later hits in a multiple
			// burst change nothing. A miss marker appears only when every shot is used without a
			// hit. Example: a burst that misses, hits, then misses deals damage once, on the
			// second shot.
			if (success && !hit) {
				hit = true;
				Enemy.AttackedByOtherOpponents = false;
				Enemy.TakeDamage (action.GetBodyPart(), true, Cop, delegate {
					injuryDone = true;
				});
			} else if (numShotsLeft == 0 && !hit)
			{
				UnitOverlayInfoManager.AddMarker(target, OverlayMarkers.Miss);
				injuryDone = true;
			}

			return 0f;
		}, delegate
        {
			gunshotDone = true;
		});

		// Finish waits until the sequence delegate has fired and, after a hit, until the damage
		// callback has fired too. While a retry is pending, the check keeps returning false.
		CoroutineScheduler.InvokeWhen (delegate {
			if (gunshotDone)
			{
				if(injuryDone || !hit)
					return !retrying;
			}

			return false;
		},	delegate {
			FinishGunshot(action, successShot);
		});
	}
}
