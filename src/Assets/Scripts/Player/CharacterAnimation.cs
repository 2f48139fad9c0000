using System;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Controls the character mesha and its animations
/// Also manages the side effects caused by the animations (ex. shot particles, hitted score display)
/// </summary>
public class CharacterAnimation : MonoBehaviour
{
    /// <summary> Animator of the character </summary>
    [SerializeField]
    public Animator Animator;

    /// <summary> Center of mass in the skeleton </summary>
    [SerializeField]
    private Transform CenterOfMass;

    /// <summary> Gameobject that contains all unit items </summary>
    [SerializeField]
    public UnitItemsInMesh Items;

    /// <summary> Root for the loot box apperance in carry/throw animations </summary>
    [SerializeField]
    private Transform BoxRoot;

    /// <summary> Component to solve the spine when carrying a lootbox </summary>
    [SerializeField]
    public BoxCarrySpineFix BoxCarrySpine;

    /// <summary> Callback ivoked when the item visibility changed </summary>
    public Action ItemVisibilityChanged;

    /// <summary> Current injury of the character </summary>
    private InjuryBodyParts injury;

    /// <summary> Layer for injured big weapon </summary>
    private const int RifleInjuredLayerIndex = 4;

    /// <summary> Do we have bare hand? </summary>
    private bool goingBareHand;

    /// <summary> Angle to perform the direction if the animation started at an angle of the target </summary>
    private float angleDiff;

    /// <summary> Flag to check if we are doing an action that requires removing weapons from the hands (taser attack, knife attack) </summary>
    private bool doingActionThatNeedsRemovingWeapon;

    /// <summary> Direction at the end of the animations with change cover </summary>
    private Vector3? finalCoverDirection;

    /// <summary> Target value of suspiciousness </summary>
    private float? targetSuspiciousValue;

    /// <summary> Current value of suspiciousness </summary>
    private float currentSuspiciousValue;

    /// <summary> Tag we are waiting for the enter action event </summary>
    private string tagToWait;

    /// <summary> Tag we are waiting for the exit action event </summary>
    private string tagEndToWait;

    /// <summary> direction to look when in idle with the help of wall </summary>
    private CoverDirections? lookDirection;

    /// <summary> Flag to check if we are targeted by the player </summary>
    private bool lookAtTarget;

    /// <summary> Time targeted since start </summary>
    private float targetingTime;

    /// <summary> Flag to check if we are inverse mapping  </summary>
    private bool lookToInitialDirection;

    /// <summary> Flag to check if we are updating the position with the delta position (ie: animations with movement) </summary>
    private bool updatePosition;

    /// <summary> Duration of the smoothly rotating the character when blending between target and direction </summary>
    private const float targetBlendDuration = 0.5f;

    /// <summary> Number of frames waitng for the animator to play the new change cover animation </summary>
    private int numFramesWaitingForCoverChange;

    /// <summary> Called when first created </summary>
    [ContextMenu("Setup")]
    public void Reset()
    {
        Animator = GetComponent<Animator>();

        CenterOfMass = transform.FindChildRecursive("Hips");

        Items = GetComponent<UnitItemsInMesh>();
        // An existing UnitItemsInMesh is reset, while a missing one is added.
        if (Items == null)
        {
            Items = gameObject.AddComponent<UnitItemsInMesh>();
        }
        else
        {
            Items.Reset();
        }

        // Find box root if found
        BoxRoot = transform.Find("box");
        // The box carry spine component is only looked up or added when a direct child named "box"
        // exists.
        if (BoxRoot != null)
        {
            // Setup box carrying
            BoxCarrySpine = GetComponent<BoxCarrySpineFix>();
            if (BoxCarrySpine == null)
            {
                BoxCarrySpine = gameObject.AddComponent<BoxCarrySpineFix>();
            }
        }
    }

    /// <summary> Weapon to switch for the test </summary>
    private WeaponTypes currentWeaponTypeTest = WeaponTypes.Revolver;

    /// <summary> Toggle switching weapons </summary>
    [ContextMenu("Test Switch Weapon")]
    public void TestWeaponSwitch()
    {
        var from = currentWeaponTypeTest;
        var next = (WeaponTypes)Random.Range(0, 5);
        // Rerolls until next differs from the current weapon, and the two are not both above 2 or
        // both 1 or 2. The first draw covers 0 to 4, while rerolls only cover 0 to 3 because the
        // upper bound of the int Random.Range is exclusive.
        while (from == next || ((int)from > 2 && (int)next > 2) || ((int)from is 1 or 2 && (int)next is 1 or 2))
        {
            next = (WeaponTypes)Random.Range(0, 4);
        }

        // Each weapon taking part in the switch is registered as the unit's small or big weapon,
        // so SwitchWeapon shows the matching hand and back items.
        if (from == WeaponTypes.Revolver || next == WeaponTypes.Revolver)
        {
            Items.SmallWeapon = WeaponTypes.Revolver;
        }

        if (from == WeaponTypes.Glock || next == WeaponTypes.Glock)
        {
            Items.SmallWeapon = WeaponTypes.Glock;
        }

        if (from == WeaponTypes.Rifle || next == WeaponTypes.Rifle)
        {
            Items.BigWeapon = WeaponTypes.Rifle;
        }

        if (from == WeaponTypes.Shotgun || next == WeaponTypes.Shotgun)
        {
            Items.BigWeapon = WeaponTypes.Shotgun;
        }

        Debug.Log("Switch from " + from + " to " + next);
        SwitchWeapon(from, next, () => { });
        currentWeaponTypeTest = next;
    }

    /// <summary> Sets the current injury to define which animation slot to use for the weapon </summary>
    /// <param name="effectiveInjury"> Current injury </param>
    public void SetInjury(InjuryBodyParts effectiveInjury)
    {
        injury = effectiveInjury;
        // The injury is stored even without Items, so UpdateCurrentAnimationLayer can apply it
        // later.
        if (Items == null)
        {
            return;
        }

        int animationLayerIndex = Items.WeaponInHand.GetAnimationLayerIndex(effectiveInjury);
        // Layers 1 to 4 are the weapon/injury layers. At most one of them gets weight 1, and the
        // loot layer and base layer 0 are never touched. If the index is outside 1 to 4, all four
        // get weight 0.
        for (int i = 1; i <= 4; i++)
        {
            if (i != MecanimParameters.LootLayer)
            {
                Animator.SetLayerWeight(i, i == animationLayerIndex ? 1 : 0);
            }
        }
    }

    /// <summary> Updates the current injury layer </summary>
    public void UpdateCurrentAnimationLayer()
    {
        SetInjury(injury);
    }

    /// <summary> Switch weapons with the state of the character</summary>
    /// <param name="startWeapon"> Weapon to start the switch </param>
    /// <param name="goalWeapon"> Goal weapon of the switch </param>
    /// <param name="callback"> Callback to invoke when animation is finished </param>
    public void SwitchWeapon(WeaponTypes startWeapon, WeaponTypes goalWeapon, Action callback)
    {
        // Activate only the items that are visible
        Items.SetItemActive(ItemsInHand.Rifle, startWeapon == WeaponTypes.Rifle);
        // The back-slot rifle is shown if it is about to be drawn, or if it is the unit's big
        // weapon and takes no part in this switch. The weapon being switched from starts in hand.
        // The same rule applies to the shotgun below.
        Items.SetItemActive(ItemsInHand.RifleBack, goalWeapon == WeaponTypes.Rifle || (Items.BigWeapon == WeaponTypes.Rifle && startWeapon != WeaponTypes.Rifle && goalWeapon != WeaponTypes.Rifle));
        Items.SetItemActive(ItemsInHand.Shotgun, startWeapon == WeaponTypes.Shotgun);
        Items.SetItemActive(ItemsInHand.ShotgunBack, goalWeapon == WeaponTypes.Shotgun || (Items.BigWeapon == WeaponTypes.Shotgun && startWeapon != WeaponTypes.Shotgun && goalWeapon != WeaponTypes.Shotgun));
        Items.SetItemActive(ItemsInHand.Revolver, startWeapon == WeaponTypes.Revolver);
        Items.SetItemActive(ItemsInHand.Glock, startWeapon == WeaponTypes.Glock);
        Items.SetItemActive(ItemsInHand.Taser, startWeapon == WeaponTypes.Taser);

        // Set the new state in the animator
        Animator.SetInteger(MecanimParameters.Weapon, startWeapon.GetAnimationIndex());
        Animator.SetInteger(MecanimParameters.WeaponToSwitchTo, goalWeapon.GetAnimationIndex());
        Animator.SetTrigger(MecanimParameters.SwitchWeapon);

        // EmptyHanded reflects the start weapon for now. The end callback sets it for the goal
        // weapon, or OnHideItemCallback sets it earlier when going empty-handed.
        Animator.SetFloat(MecanimParameters.EmptyHanded, startWeapon == WeaponTypes.EmptyHanded ? 1 : 0);

        goingBareHand = goalWeapon == WeaponTypes.EmptyHanded;

        actionEndCallback.Set(() =>
        {
            // Weapons and the injury layer are applied only when the switch animation ends, so the
            // old layer drives the animation until then.
            Items.SetWeapons(goalWeapon);
            UpdateCurrentAnimationLayer();

            Animator.SetFloat(MecanimParameters.EmptyHanded, goalWeapon == WeaponTypes.EmptyHanded ? 1 : 0);

            callback?.Invoke();
        }, 1, null);
    }

    /// <summary> Sets the action animation index (useful when a single action has different animations) </summary>
    /// <param name="value"> New value </param>
    public void SetActionAnimIndex(int value)
    {
        Animator.SetInteger(MecanimParameters.ActionAnimIndex, value);
    }

    /// <summary> Sets the breathing animation to play (based on the noise generated by the shooting) </summary>
    /// <param name="weapon"> Weapon that we are about to shoot </param>
    /// <param name="shootingStraight"> Are we shooting straight? If true use straight breathing animations </param>
    public void SetShootAnimIndex(WeaponTypes weapon, bool shootingStraight)
    {
        // The shotgun and rifle each have one fixed index. Pistols pick randomly from 0 to 5 when
        // shooting straight and 0 or 1 otherwise, because the upper bound is exclusive.
        if (weapon == WeaponTypes.Shotgun)
        {
            SetActionAnimIndex(0);
        }
        else if (weapon == WeaponTypes.Rifle)
        {
            SetActionAnimIndex(1);
        }
        else
        {
            if (shootingStraight)
            {
                // Revolver or glock shooting, select 0-5 range
                SetActionAnimIndex(Random.Range(0, 6));
            }
            else
            {
                // Revolver or glock normal
                SetActionAnimIndex(Random.Range(0, 2));
            }
        }
    }

    /// <summary> Starts the shooting animation </summary>
    /// <param name="coverDirection"> Covering direction of the shot </param>
    /// <param name="angleDiff"> Delta angle over the direction to reach to </param>
    /// <param name="multipleGunshots"> Select if multiple shots will be shot </param>
    /// <param name="gunshotCallback"> Callback invoked when the bullet is about to leave th gun (used to enable shot particles) </param>
    /// <param name="endCallback"> Callback invoked when the animation is ended </param>
    public void GunAttack(
        CoverDirections coverDirection,
        float angleDiff,
        bool multipleGunshots,
        Action gunshotCallback,
        Action endCallback
    )
    {
        // Particles and the caller's callback both run on each action event of the shot. The count
        // passed is 3 for multiple shots and 1 otherwise.
        actionCallback.Set(() =>
        {
            Items.PlayGunshotParticle();
            gunshotCallback.Invoke();
        }, multipleGunshots ? 3 : 1);

        actionEndCallback.Set(() =>
        {
            endCallback.Invoke();
        }, 1);

        // Stored for LateUpdate, which uses it to turn the hips when the animation asks to look at
        // the target.
        this.angleDiff = angleDiff;

        Animator.SetBool(MecanimParameters.IsMultipleShots, multipleGunshots);
        Animator.SetInteger(MecanimParameters.CoverIndex, (int)coverDirection);
        Animator.SetTrigger(MecanimParameters.Shoot);
    }

    /// <summary> Starts the reload animation </summary>
    /// <param name="callback"> Callbac kinvoked when the animation is finished </param>
    public void Reload(Action callback)
    {
        actionEndCallback.Set(callback);
        Animator.SetTrigger(MecanimParameters.Reload);
    }

    /// <summary> Inits the baton attack </summary>
    /// <param name="attackCallback"> Callback invoked when the attack is done </param>
    /// <param name="endCallback"> Callback invoked when the animation is ended </param>
    public void BatonAttack(Action attackCallback, Action endCallback)
    {
        SetActionAnimIndex(Random.Range(0, 2));
        doingActionThatNeedsRemovingWeapon = true;
        actionCallback.Set(attackCallback);
        actionEndCallback.Set(endCallback);
        Animator.SetTrigger(MecanimParameters.BatonAttack);
    }

    /// <summary> Starts the taser attack </summary>
    /// <param name="coverDirection"> Covering direction of the attack </param>
    /// <param name="angleDiff"> Angle delta over the direction to reach </param>
    /// <param name="attackCallback"> Callback invoked when the taser ray reaches to the enemy </param>
    /// <param name="endCallback"> Callback invoked when the animation if finished </param>
    public void TaserAttack(CoverDirections coverDirection, float angleDiff, Action attackCallback, Action endCallback)
    {
        doingActionThatNeedsRemovingWeapon = true;
        actionCallback.Set(attackCallback);
        actionEndCallback.Set(endCallback);

        this.angleDiff = angleDiff;

        Animator.SetInteger(MecanimParameters.CoverIndex, (int)coverDirection);
        if (Items.WeaponInHand == WeaponTypes.Taser)
        {
            Animator.SetTrigger(MecanimParameters.TaserAttackSimple);
        }
        else
        {
            Animator.SetTrigger(MecanimParameters.TaserAttack);
        }
    }

    /// <summary> Starts the knife attack </summary>
    /// <param name="fromBack"> Was the attack done from the back of the enemy? </param>
    /// <param name="attackCallback"> Callback invoked when the knife hits the enemey </param>
    /// <param name="endCallback"> Callback invoked when the animation is finished </param>
    public void KnifeAttack(bool fromBack, Action attackCallback, Action endCallback)
    {
        doingActionThatNeedsRemovingWeapon = true;
        actionCallback.Set(attackCallback);
        actionEndCallback.Set(endCallback);

        SetActionAnimIndex(Random.Range(0, 2));
        if (fromBack)
        {
            // A Y scale of -1 mirrors the knife for the back attack. The front path resets it to
            // one because the flip stays on the transform between attacks.
            Items[ItemsInHand.Knife].transform.localScale = new Vector3(1, -1, 1);
            Animator.SetTrigger(MecanimParameters.KnifeAttackBack);
        }
        else
        {
            Items[ItemsInHand.Knife].transform.localScale = Vector3.one;
            Animator.SetTrigger(MecanimParameters.KnifeAttack);
        }
    }

    /// <summary> Starts the grenade attack animation </summary>
    /// <param name="coverDirection"> Direction of the cover </param>
    /// <param name="targetPosition"> Target of the grenade shot </param>
    /// <param name="angleDiff"> Angle delta over the direction to reach </param>
    /// <param name="doEffects"> If true the grenade will create explosion and damage, false if it's a flashbang that deals no damage </param>
    /// <param name="explosionCallback"> Callback when the grenade explodes </param>
    /// <param name="endCallback"> Callback when the animation is finished </param>
    public void GrenadeAttack(CoverDirections coverDirection, Vector3 targetPosition, float angleDiff, bool doEffects, Action explosionCallback, Action endCallback)
    {
        doingActionThatNeedsRemovingWeapon = true;
        actionCallback.Set(() =>
        {
            StartCoroutine(Items.ThrowGrenadeCoroutine(
                targetPosition,
                doEffects,
                explosionCallback
            ));
        });

        actionEndCallback.Set(endCallback);

        this.angleDiff = angleDiff;

        Animator.SetInteger(MecanimParameters.CoverIndex, (int)coverDirection);
        Animator.SetTrigger(MecanimParameters.GrenadeAttack);
    }

    /// <summary> Triggers the getting injured animation </summary>
    /// <param name="bodyPart"> Body part that was attack </param>
    /// <param name="gunshot"> Was the injury caused by a gun? </param>
    /// <param name="fakeInjury"> If true the character will not be normally injured and it will just show the animation (ex. when getting injured by a hollowpoint) </param>
    /// <param name="callback"> Callback invoked when the animation is ended </param>
    public void GetInjured(InjuryBodyParts bodyPart, bool gunshot, bool fakeInjury, Action callback)
    {
        actionEndCallback.Set(() =>
        {
            if (!fakeInjury)
            {
                // The injury layer changes only after the animation, and never for a fake injury.
                SetInjury(bodyPart);
            }

            callback();
        });

        switch (bodyPart)
        {
            case InjuryBodyParts.Hand:
                Animator.SetTrigger(MecanimParameters.InjuryHand);
                break;
            case InjuryBodyParts.Leg:
                // Only a real leg injury leaves low cover. A fake one plays the injury and then
                // stands straight back up through the StandUp trigger.
                if (!fakeInjury)
                {
                    InLowCover = false;
                    Animator.SetBool(MecanimParameters.IsInLowCover, false);
                }

                Animator.SetTrigger(MecanimParameters.InjuryLeg);
                if (fakeInjury)
                {
                    Animator.SetTrigger(MecanimParameters.StandUp);
                }

                break;
            case InjuryBodyParts.Torso:
                // Torso and head hits always leave low cover, even for a fake injury. A hand hit
                // keeps the cover state.
                InLowCover = false;
                Animator.SetBool(MecanimParameters.IsInLowCover, false);
                Animator.SetTrigger(MecanimParameters.InjuryTorso);
                break;
            case InjuryBodyParts.Head:
                InLowCover = false;
                Animator.SetBool(MecanimParameters.IsInLowCover, false);
                Animator.SetTrigger(MecanimParameters.Headshot);
                break;
        }

        if (gunshot)
        {
            SoundEffectManager.PlaySound3D("TacticsBulletHit", transform.position, 10f, true);
        }
    }

    /// <summary> Triggers the death animation </summary>
    /// <param name="gunshot"> Was this caused by a gun? </param>
    /// <param name="callback"> Callback invoked when the animation is finished </param>
    public void Death(bool gunshot, Action callback)
    {
        actionEndCallback.Set(callback);
        Animator.SetTrigger(MecanimParameters.Death);
        // The IsDead bool is set along with the trigger, so the animator can stay in the dead
        // state after the trigger is consumed.
        Animator.SetBool(MecanimParameters.IsDead, true);

        if (gunshot)
        {
            SoundEffectManager.PlaySound3D("TacticsBulletHit", transform.position, 10f, true);
        }
    }

    /// <summary> Triggers endding of the character animator because he is already out of the fight (ie: unconsious) </summary>
    public void DeathWithoutAnimation()
    {
        Animator.SetTrigger(MecanimParameters.DeathWithoutAnimation);
        Animator.SetBool(MecanimParameters.IsDead, true);
    }

    /// <summary> Triggers the stunning animation (to an enemy) </summary>
    /// <param name="isTaser"> Is this a taser stun? </param>
    public void BeginStun(bool isTaser)
    {
        Animator.SetTrigger(MecanimParameters.BeginStun);
    }

    /// <summary> Ends stunning (ie: was stunned but recovered) </summary>
    public void EndStun()
    {
        Animator.SetTrigger(MecanimParameters.EndStun);
    }

    /// <summary> Triggers a stunning animation (ie: during the upset status) </summary>
    public void DoHalfStun()
    {
        Animator.SetTrigger(MecanimParameters.HalfStun);
    }

    /// <summary> Starts an ax attack from the player </summary>
    /// <param name="hitCallback"> Callback invoked when the ax hits the enemy </param>
    /// <param name="endCallback"> Callback invoked when the animation is ended </param>
    public void AxAttack(Action hitCallback, Action endCallback)
    {
        actionCallback.Set(hitCallback);
        actionEndCallback.Set(endCallback);
        Animator.SetTrigger(MecanimParameters.AxAttack);
    }

    /// <summary> Starts a knife attack from an enemy (uses the ax attack animation) </summary>
    /// <param name="hitCallback"> Callback invoked when the attack hits </param>
    /// <param name="endCallback"> Callback invoked when the animation is ended </param>
    public void EnemyKnifeAttack(Action hitCallback, Action endCallback)
    {
        actionCallback.Set(hitCallback);
        actionEndCallback.Set(endCallback);
        Animator.SetTrigger(MecanimParameters.AxAttack);
    }

    /// <summary> Starts the arrest animation </summary>
    /// <param name="actionCallback"> Callback invoked when the attack is triggered (ie: when the enemy can no longer flee) </param>
    /// <param name="endCallback"> Callback invoked when the animation is ended </param>
    public void Arrest(Action actionCallback, Action endCallback = null)
    {
        // The parameter hides the field of the same name, so the field is reached through this.
        this.actionCallback.Set(actionCallback);
        actionEndCallback.Set(endCallback);
        Animator.SetTrigger(MecanimParameters.Arrest);
    }

    /// <summary> Plays the second part of the arrest animation </summary>
    /// <param name="isDiagonal"> Select if we are arresting a enemy that is diagonal (if the enemy is not in a straight line with thie player) </param>
    /// <param name="callback"> Callback invoked when the arrest animation is over </param>
    public void FinishArrest(bool isDiagonal, Action callback)
    {
        actionEndCallback.Set(callback);
        if (isDiagonal)
        {
            Animator.SetTrigger(MecanimParameters.FinishArrestDiagonally);
        }
        else
        {
            Animator.SetTrigger(MecanimParameters.FinishArrest);
        }

        // Root motion moves the character only for this animation. OnActionEnded or OnLookEnded
        // turns it off again.
        updatePosition = true;
    }

    /// <summary> Starts the surrender animation </summary>
    /// <param name="callback"> Callback invoked when the animation is ended </param>
    public void Surrender(Action callback)
    {
        actionEndCallback.Set(callback);
        Animator.SetTrigger(MecanimParameters.Surrender);
    }

    /// <summary> Climb low wall animation </summary>
    /// <param name="callback"> Callback invoked when the animation si ended </param>
    public void ClimbLowWall(Action callback)
    {
        actionEndCallback.Set(callback);
        Animator.SetTrigger(MecanimParameters.ClimbLow);
    }

    /// <summary> Changes the state (low cover, high cover) </summary>
    /// <param name="isLow"> Is the goal state low cover? </param>
    /// <param name="finalDirection"> direction at the end of the animation (so it looks towards the cover we are going to) </param>
    /// <param name="callback"> Callback invoked when the animation is ended </param>
    public void ChangeCover(bool isLow, Vector3? finalDirection = null, Action callback = null)
    {
        // A repeated request only logs a warning and is still applied.
        if (InLowCover == isLow)
        {
            Debug.LogWarning("Character is already in the cover type lowcover: " + isLow, gameObject);
        }

        InLowCover = isLow;
        finalCoverDirection = finalDirection;
        // Restarts the wait counter that LateUpdate uses to detect the changing_cover state.
        numFramesWaitingForCoverChange = 0;
        Animator.SetBool(MecanimParameters.IsInLowCover, isLow);
        if (callback != null)
        {
            // Invoked immediately, not when the animation ends. The rotation toward finalDirection
            // is carried out later in LateUpdate.
            callback.Invoke();
        }
    }

    /// <summary> Interal flag to check if current state is low cover </summary>
    public bool InLowCover
    {
        get;
        private set;
    }

    /// <summary> Triggers the put down animation of the enemy body </summary>
    /// <param name="injuredLeg"> Taken the body from an enemy with an injured leg? The animation is diffrent </param>
    /// <param name="actionCallback"> Callback invoked when the body begins to no longer touch the enemy (so it can be parent into the world) </param>
    /// <param name="endCallback"> Callback onvoked when the animation is ended </param>
    public void PutDownBody(bool injuredLeg, Action actionCallback, Action endCallback)
    {
        this.actionCallback.Set(actionCallback);
        actionEndCallback.Set(endCallback);
        if (injuredLeg)
        {
            Animator.SetTrigger(MecanimParameters.PutDownInjuredLeg);
        }
        else
        {
            Animator.SetTrigger(MecanimParameters.PutDownLyingBody);
        }
    }

    /// <summary> Triggers the throw body animation </summary>
    /// <param name="callback"> Callback invoked when the animation is ended </param>
    public void ThrowBody(Action callback)
    {
        actionEndCallback.Set(callback);
        Animator.SetTrigger(MecanimParameters.ThrowBody);
    }

    /// <summary> Triggers the throw body (into a wall) animation </summary>
    /// <param name="callback"> Callback invoked when the animation is ended </param>
    public void ThrowBodyInPlace(Action callback)
    {
        actionEndCallback.Set(callback);
        Animator.SetTrigger(MecanimParameters.ThrowBodyInPlace);
    }

    /// <summary> Interact animation (just when entering the level) </summary>
    /// <param name="callback"> Callback invoked when the animation reached the loot door are as the click animation triggers (and can invoke the open of the lootbox or save button) </param>
    /// <param name="endCallback"> Callback invoked when the animation is ended </param>
    public void Interact(Action callback, Action endCallback = null)
    {
        this.actionCallback.Set(callback);
        actionEndCallback.Set(endCallback);
        Animator.SetTrigger(MecanimParameters.Interact);
    }

    /// <summary> Starts the breaking window animation </summary>
    /// <param name="direction"> Direction of the window </param>
    /// <param name="callback"> Callback when the character hit the window </param>
    /// <param name="endCallback"> Callback when the animation is ended </param>
    public void BreakWindow(InteractWithEdgeDirection direction, Action callback, Action endCallback)
    {
        this.actionCallback.Set(callback);
        actionEndCallback.Set(endCallback);
        Animator.SetInteger(MecanimParameters.InteractWithDoorWindowDirection, (int)direction);
        Animator.SetTrigger(MecanimParameters.BreakWindow);
    }

    /// <summary> Starts the breaking door animation </summary>
    /// <param name="direction"> Direction of the door </param>
    /// <param name="callback"> Callback when the character hit the door </param>
    /// <param name="endCallback"> Callback when the animation is ended </param>
    public void BreakDoor(InteractWithEdgeDirection direction, Action callback, Action endCallback)
    {
        this.actionCallback.Set(callback);
        actionEndCallback.Set(endCallback);
        Animator.SetInteger(MecanimParameters.InteractWithDoorWindowDirection, (int)direction);
        Animator.SetTrigger(MecanimParameters.BreakDoor);
    }

    /// <summary> Opens a door or window (by pushing or pulling the handle) </summary>
    /// <param name="direction"> Direction of the door or window </param>
    /// <param name="callback"> Callback when the character pulls or pushes the handle of the window </param>
    /// <param name="endCallback"> Callback when the animation is ended </param>
    public void OpenDoorWindow(InteractWithEdgeDirection direction, Action callback, Action endCallback)
    {
        this.actionCallback.Set(callback);
        actionEndCallback.Set(endCallback);
        Animator.SetInteger(MecanimParameters.InteractWithDoorWindowDirection, (int)direction);
        Animator.SetTrigger(MecanimParameters.OpenDoorWindow);
    }

    /// <summary> Starts the radio animation </summary>
    /// <param name="callback"> Callback invoked when the animation is ended </param>
    public void DoRadio(Action callback)
    {
        actionEndCallback.Set(callback);
        Animator.SetTrigger(MecanimParameters.Radio);
    }

    /// <summary> Starts an idle animation </summary>
    /// <param name="index"> Index of the animation, must be greater than 0 </param>
    public void PlayIdleAnimation(int index)
    {
        Animator.SetInteger(MecanimParameters.IdleIndex, index);
        Animator.SetTrigger(MecanimParameters.PlayIdle);
    }

    /// <summary> Cancel the current idle animation (if playing) </summary>
    public void CancelIdleAnimation()
    {
        if (Animator != null)
        {
            // An IdleIndex of 0 means no idle animation. This is why PlayIdleAnimation expects an
            // index greater than 0.
            Animator.SetInteger(MecanimParameters.IdleIndex, 0);
        }
    }

    /// <summary> Sets the suspicious state (when a distraction occurs) </summary>
    /// <param name="value"> If true he will be suspicious, otherwise he will change to the normal posing state</param>
    /// <param name="immediate"> If true it will not apply smoothly to the change, otherwise it will use a smooth transition </param>
    public void SetSuspicious(bool value, bool immediate = false)
    {
        if (value)
        {
            CancelIdleAnimation();
        }

        float target = value ? 1 : 0;
        if (immediate)
        {
            currentSuspiciousValue = target;
            targetSuspiciousValue = null;
            Animator.SetFloat(MecanimParameters.Suspicious, target);
        }
        else
        {
            // A smooth change always starts from the opposite extreme (0 when becoming suspicious,
            // 1 when calming). The blend therefore runs the full range no matter what value was
            // current.
            currentSuspiciousValue = value ? 0 : 1;
            targetSuspiciousValue = target;
        }
    }

    /// <summary> Check if the animator is in a state with a tag </summary>
    /// <param name="tag"> Tag to check for </param>
    /// <returns> Do the animator is in the state with the tag </returns>
    public bool IsPlayingAnimationWithTag(string tag)
    {
        // Only base layer 0 is checked. The tag waits in LateUpdate use the same layer.
        return (Animator.GetCurrentAnimatorStateInfo(0).IsTag(tag));
    }

    /// <summary> Waits for an animation with a tag to start playing </summary>
    /// <param name="tag"> Teg to wait for </param>
    /// <param name="callback"> Callback invoked when the tag is reached </param>
    public void WaitForStateWithTag(string tag, Action callback)
    {
        // tagToWait and tagEndToWait share one tagCallback. Starting a second wait before the
        // first completes replaces the callback of the first.
        tagToWait = tag;
        tagCallback.Set(callback);
    }

    /// <summary> Waits for an animation with the a tag to end </summary>
    /// <param name="tag"> Tag to wait for </param>
    /// <param name="callback"> Callback invoked when the tag is left </param>
    public void WaitForStateWithoutTag(string tag, Action callback)
    {
        tagEndToWait = tag;
        tagCallback.Set(callback);
    }

    /// <summary> Starts the look animation </summary>
    /// <param name="direction"> Direction to curretnly turn (start of the looking) </param>
    /// <param name="callback"> Callback invoked when the animation is ended </param>
    public void StartLooking(CoverDirections direction, Action callback)
    {
        // Cancel any idle animation
        CancelIdleAnimation();

        actionEndCallback.Set(callback);

        Animator.SetInteger(MecanimParameters.CoverIndex, (int)direction);
        Animator.SetTrigger(MecanimParameters.StartLooking);

        lookDirection = direction;
    }

    /// <summary> Ends the looking animation </summary>
    /// <param name="callback"> Callback invoked when the animation is eneded </param>
    public void StopLooking(Action callback)
    {
        actionEndCallback.Set(callback);
        Animator.SetTrigger(MecanimParameters.StopLooking);
    }

    /// <summary> Current animation with standup (ie: exitting from looking) </summary>
    /// <param name="callback"> Callback invoked when the animation is ended </param>
    public void StandUp(Action callback)
    {
        actionEndCallback.Set(callback);
        Animator.SetTrigger(MecanimParameters.StandUp);
    }

    /// <summary> Current animation with standup (ie: exitting from looking) but with injured torso </summary>
    /// <param name="callback"> Callback invoked when the animation is ended </param>
    public void StandUpFromTorsoInjury(Action callback)
    {
        actionEndCallback.Set(callback);
        Animator.SetTrigger(MecanimParameters.StandUpFromTorsoInjury);
    }

    /// <summary> Starts the sit down animation </summary>
    /// <param name="callback"> Callback invoked when the animation is ended </param>
    public void SitDown(Action callback)
    {
        actionEndCallback.Set(callback);
        Animator.SetTrigger(MecanimParameters.SitDown);
    }

    /// <summary> Distraction animation (the character waves in the direction of the distraction) </summary>
    /// <param name="callback"> Callback invoked when the animation is ended </param>
    public void DoCrossAnimation(Action callback)
    {
        actionEndCallback.Set(callback);
        // This trigger is set by name rather than through MecanimParameters, so the string must
        // match the animator parameter exactly.
        Animator.SetTrigger("Cross");
    }

    /// <summary> Signal animation (the character raises his arm in the direction in the summary animation) </summary>
    /// <param name="callback"> Callback invoked when the animation is ended </param>
    public void Signal(Action callback)
    {
        actionEndCallback.Set(callback);
        Animator.SetTrigger(MecanimParameters.Signal);
    }

    /// <summary> Starts the aiming animation </summary>
    /// <param name="direction"> Direction to aim </param>
    /// <param name="angleDiff"> Angle delta over the direction to reach </param>
    /// <param name="callback"> Callback invoked when the aiming loop is reached </param>
    public void StartAiming(CoverDirections direction, float angleDiff, Action callback)
    {
        actionLoopCallback.Set(callback);
        this.angleDiff = angleDiff;

        Animator.SetInteger(MecanimParameters.CoverIndex, (int)direction);
        Animator.SetTrigger(MecanimParameters.StartAiming);
    }

    /// <summary> Ends the taget/aim animation </summary>
    /// <param name="callback"> Callback inoked when the animation is finished </param>
    public void StopAiming(Action callback = null)
    {
        actionEndCallback.Set(callback, 1, 1);
        Animator.SetTrigger(MecanimParameters.StopAiming);
    }

    /// <summary> Sets the frozen state (no other events will have influence over this animation) </summary>
    /// <param name="value"> If true it is in frozen state, otherwise the event state is over</param>
    public void SetFreeze(bool value)
    {
        Animator.SetBool(MecanimParameters.IsOnFreeze, value);
    }

    /// <summary> Starts the pick up box animation </summary>
    /// <param name="lootbox"> Lootbox that will be picked up </param>
    /// <param name="touchCallback"> Callback invoked when the enemy touches the box </param>
    /// <param name="endCallback"> Callback invoked when the animation is over </param>
    public void PickUpBox(Transform lootbox, Action touchCallback, Action endCallback)
    {
        // Cleared first so the pick-up starts from the not-holding state. It is set back to true
        // only when the animation ends.
        Animator.SetBool(MecanimParameters.IsHoldingBox, false);
        actionCallback.Set(() =>
        {
            // The box first follows the box animator root at the touch moment, then moves to the
            // hand item when the animation ends.
            LinkLootBoxToBoxAnimator(lootbox);
            touchCallback.Invoke();
        });

        actionEndCallback.Set(() =>
        {
            LinkLootBoxToHand(lootbox);
            Animator.SetBool(MecanimParameters.IsHoldingBox, true);
            BoxCarrySpine.IsHoldingBox = true;
            endCallback.Invoke();
        });

        Animator.SetTrigger(MecanimParameters.PickUpBox);
    }

    /// <summary> Put down box animation (with win) </summary>
    /// <param name="lootbox"> Lootbox to link to the */box* root</param>
    /// <param name="callback"> Callback invoked when the animation si finished </param>
    public void PutDownBox(Transform lootbox, Action callback)
    {
        // Clearing IsHoldingBox goes through CoroutineScheduler with a delay argument of 2 instead
        // of happening now. The PutDownBox trigger set below is therefore issued while the
        // animator still has the holding flag set.
        CoroutineScheduler.InvokeNextFrame(() =>
        {
            Animator.SetBool(MecanimParameters.IsHoldingBox, false);
        }, 2);

        LinkLootBoxToBoxAnimator(lootbox);
        actionEndCallback.Set(callback);
        BoxCarrySpine.IsHoldingBox = true;
        Animator.SetTrigger(MecanimParameters.PutDownBox);
    }

    /// <summary> Starts the throw box aniamtion (when the player gets found) </summary>
    /// <param name="lootbox"> Box to link </param>
    /// <param name="callback"> Callback invoked with the box root when the animation is ended </param>
    public void ThrowBox(Transform lootbox, Action<Transform> callback)
    {
        // Same deferred clearing of IsHoldingBox as in PutDownBox, so the throw starts from the
        // holding state.
        CoroutineScheduler.InvokeNextFrame(() =>
        {
            Animator.SetBool(MecanimParameters.IsHoldingBox, false);
        }, 2);

        actionEndCallback.Set(() =>
        {
            callback?.Invoke(BoxRoot.transform);
        });

        LinkLootBoxToBoxAnimator(lootbox);
        BoxCarrySpine.IsHoldingBox = true;
        Animator.SetTrigger(MecanimParameters.ThrowBox);
    }

    /// <summary> Instantaneously set carrying box animation </summary>
    /// <param name="lootbox"> Box to link </param>
    public void SetCarryingBox(Transform lootbox)
    {
        Animator.SetBool(MecanimParameters.IsHoldingBox, true);
        LinkLootBoxToHand(lootbox);
    }

    /// <summary> Private relink lootbox to the box animator root</summary>
    /// <param name="lootbox"> Box to link </param>
    private void LinkLootBoxToBoxAnimator(Transform lootbox)
    {
        lootbox.transform.SetParent(BoxRoot);
        lootbox.localPosition = boxAnimatorPosition;
        lootbox.localRotation = boxAnimatorRotation;
    }

    /// <summary> Private relink lootbox to the box in hand item</summary>
    /// <param name="lootbox"> Box to link </param>
    private void LinkLootBoxToHand(Transform lootbox)
    {
        // Uses the same local offset and rotation as the box animator root.
        lootbox.transform.SetParent(Items[ItemsInHand.BoxInHand].transform);
        lootbox.localPosition = boxAnimatorPosition;
        lootbox.localRotation = boxAnimatorRotation;
    }

    /// <summary> Position for the box inside the box animator root </summary>
    private readonly Vector3 boxAnimatorPosition = new Vector3(0.0277f, -0.1385f, 0.0154f);

    /// <summary> Rotation for the box inside the box animator root </summary>
    private readonly Quaternion boxAnimatorRotation = Quaternion.Euler(0, -114.709f, 0);

    /// <summary> Drop the helmet (when there is a shotgun blast) </summary>
    /// <param name="callback"> Callback invoked when the animation is ended </param>
    public void DropHelmet(Action callback)
    {
        Items.StartDropHelmet();
        Animator.SetTrigger(MecanimParameters.DropHelmet);

        // After the animation drop helmet ends we show or hide the helmet components
        actionEndCallback.Set(() =>
        {
            Items.EndDropHelmet();
            callback?.Invoke();
        });
    }

    /// <summary> Plays the body armor damage animation </summary>
    public void BodyArmorDamage()
    {
        // If the guy is injured in the leg we don't have that animation
        if (injury != InjuryBodyParts.Leg)
        {
            Animator.SetTrigger(MecanimParameters.BodyArmorDamage);
        }
    }

    /// <summary> Saves the state of the animator to continue on the same state that the player is leaving the level on </summary>
    /// <param name="unitState"> Unit that will remmember the state </param>
    public void SaveState(TacticsUnitState unitState)
    {
        unitState.AnimationState.GetAnimatorState(Animator);
        unitState.InLowCover = InLowCover;

        if (Items != null)
        {
            Items.SaveState(unitState);
        }
    }

    /// <summary> Sets the animator state (set in a previous level during a load save to continue the state that the player left on) </summary>
    /// <param name="unitState"> Saved unit state </param>
    /// <param name="effectiveInjury"> Final effective injury </param>
    public void LoadFromSavedState(TacticsUnitState unitState, InjuryBodyParts effectiveInjury)
    {
        // Each time a state is loaded clear all events
        ClearAllEvents();
        // All pending callbacks are cleared first, so none from before the load fire against the
        // restored state. The injury layers are set before the saved animator state is applied.
        SetInjury(effectiveInjury);

        unitState.AnimationState.ApplyAnimatorState(Animator);
        InLowCover = unitState.InLowCover;

        if (Items != null)
        {
            Items.LoadFromSavedState(unitState);
        }
    }

    /// <summary> Clear all the events </summary>
    private void ClearAllEvents()
    {
        rotationBlendCallback.Clear();
        positionBlendCallback.Clear();
        actionCallback.Clear();
        actionLoopCallback.Clear();
        actionEndCallback.Clear();
        tagCallback.Clear();
    }

    /// <summary> Tag callback, invoked when the animator reaches to certain state (animation state with tag) </summary>
    private AnimationEvent tagCallback = new AnimationEvent("tagCallback", 3f);

    #region Climb

    /// <summary> Callback to rotation blend (used in climb animations) </summary>
    private AnimationEvent rotationBlendCallback = new AnimationEvent("rotationBlendCallback", 4f);

    /// <summary> Callback to position blend (used in climb animations) </summary>
    private AnimationEvent positionBlendCallback = new AnimationEvent("positionBlendCallback", 4f);

    /// <summary> Callback to action (ex: an attack animation, but callback just when it should activate) </summary>
    private AnimationEvent actionCallback = new AnimationEvent("actionCallback", 4f);

    /// <summary> Invoked when onAction callback finishes </summary>
    private AnimationEvent actionLoopCallback = new AnimationEvent("actionLoopCallback", 3f);

    /// <summary> Invoked when the onAction overall animation action </summary>
    private AnimationEvent actionEndCallback = new AnimationEvent("actionEndCallback", 6f);

    /// <summary> Disable the animated helmet </summary>
    private void OnDisableHelmet()
    {
        Items.SwitchToAnimatedHelmet();
    }

    /// <summary> Starts the climb low or mid animation </summary>
    /// <param name="mid"> If true the climb is mid wall, otherwise it is low wall </param>
    /// <param name="rotationBlendCallback"> Callback when it should be rotating </param>
    /// <param name="positionBlendCallback"> Callback when it needs new position </param>
    public void StartClimbing(bool mid, Action rotationBlendCallback, Action positionBlendCallback)
    {
        this.rotationBlendCallback.Set(rotationBlendCallback);
        this.positionBlendCallback.Set(positionBlendCallback);
        Animator.SetTrigger(mid ? MecanimParameters.ClimbMid : MecanimParameters.ClimbLow);
    }

    /// <summary> Private rotationBlendCallback invoker </summary>
    private void OnRotationBlend()
    {
        rotationBlendCallback.Invoke();
    }

    /// <summary> Private positionBlendCallback invoker </summary>
    private void OnPositionBlend()
    {
        positionBlendCallback.Invoke();
    }

    /// <summary> Private actionCallback invoker </summary>
    private void OnAction()
    {
        actionCallback.Invoke();
    }

    /// <summary> Private actionLoopCallback invoker </summary>
    private void OnActionLoop()
    {
        actionLoopCallback.Invoke();
    }

    /// <summary> Private actionEndCallback invoker </summary>
    private void OnActionEnded()
    {
        // The end callback runs before the flags are reset. Any value a callback gives
        // updatePosition or doingActionThatNeedsRemovingWeapon is overwritten with false right
        // after it returns.
        actionEndCallback.Invoke();
        updatePosition = false;
        doingActionThatNeedsRemovingWeapon = false;
    }

    #endregion

    #region Looking

    /// <summary> Private call when the animation claims to look at target </summary>
    private void OnLookAtTarget()
    {
        // Ignored while a rifle is in use, so the hips are not turned for rifle aiming.
        if (Items.IsUsingRifle)
        {
            return;
        }

        lookAtTarget = true;
        lookToInitialDirection = false;
        targetingTime = 0;
    }

    /// <summary> Private call when the animation claims to look to the side </summary>
    private void OnLookToInitialDirection()
    {
        if (Items.IsUsingRifle)
        {
            return;
        }

        lookToInitialDirection = true;
        lookAtTarget = false;
        targetingTime = 0;
    }

    /// <summary> Private call when the animation claims to look end </summary>
    private void OnLookEnded()
    {
        lookDirection = null;
        updatePosition = false;
        // Unlike OnActionEnded, this path does not reset doingActionThatNeedsRemovingWeapon.
        // lookDirection and updatePosition are cleared before the callback runs.
        actionEndCallback.Invoke();
    }

    #endregion

    #region Items

    /// <summary> Private call when the animation claims to show item into a hand </summary>
    /// <param name="item"> Item index as integer</param>
    private void OnShowItemCallback(int item)
    {
        // The animation event passes the item as an int, which is cast straight to ItemsInHand. A
        // null entry is ignored and raises no visibility callback.
        var itemObject = Items[(ItemsInHand)item];
        if (itemObject != null)
        {
            itemObject.SetActive(true);
            ItemVisibilityChanged?.Invoke();
        }
    }

    /// <summary> Private call when the animation claims to hide and item into a hand </summary>
    /// <param name="item"> Item index as integer </param>
    private void OnHideItemCallback(int item)
    {
        var itemObject = Items[(ItemsInHand)item];
        if (itemObject != null)
        {
            itemObject.SetActive(false);
            ItemVisibilityChanged?.Invoke();
        }

        // Change bare hand upon animation item hide
        if (goingBareHand && item == (int)ItemsInHand.Revolver)
        {
            goingBareHand = false;
            Animator.SetFloat(MecanimParameters.EmptyHanded, 1);
        }
    }

    /// <summary> Private call when the animation claims to show small weapon into hand </summary>
    private void OnShowSmallWeapon()
    {
        Items.SetItemActive(ItemsInHand.Revolver, Items.SmallWeapon == WeaponTypes.Revolver);
        Items.SetItemActive(ItemsInHand.Glock, Items.SmallWeapon == WeaponTypes.Glock);
        Items.SetItemActive(ItemsInHand.Taser, Items.WeaponInHand == WeaponTypes.Taser);
        ItemVisibilityChanged?.Invoke();
    }

    /// <summary> Private call when the animation claims to hide small weapon into hand </summary>
    private void OnHideSmallWeapon()
    {
        Items.SetItemActive(ItemsInHand.Revolver, false);
        Items.SetItemActive(ItemsInHand.Glock, false);
        ItemVisibilityChanged?.Invoke();
    }

    /// <summary> Private call when the animation claims to show a big weapon into hand </summary>
    private void OnGetBigWeapon()
    {
        if (!doingActionThatNeedsRemovingWeapon)
        {
            // Both big weapons use the Rifle layer index for the current injury. During baton,
            // taser, knife or grenade actions the layer weight is left unchanged, and only the
            // visible meshes swap.
            Animator.SetLayerWeight(WeaponTypes.Rifle.GetAnimationLayerIndex(this.injury), 1);
        }

        if (Items.BigWeapon == WeaponTypes.Rifle)
        {
            Items[ItemsInHand.Rifle].SetActive(true);
            Items[ItemsInHand.RifleBack].SetActive(false);
        }
        else
        {
            Items[ItemsInHand.Shotgun].SetActive(true);
            Items[ItemsInHand.ShotgunBack].SetActive(false);
        }
    }

    /// <summary> Private call when the animation claims to hide the big hitem into hand </summary>
    private void OnPutBackBigWeapon()
    {
        if (!doingActionThatNeedsRemovingWeapon)
        {
            // Same rule as OnGetBigWeapon: the layer weight is only cleared when no
            // weapon-removing action is in progress.
            Animator.SetLayerWeight(WeaponTypes.Rifle.GetAnimationLayerIndex(this.injury), 0);
        }

        if (Items.BigWeapon == WeaponTypes.Rifle)
        {
            Items[ItemsInHand.Rifle].SetActive(false);
            Items[ItemsInHand.RifleBack].SetActive(true);
        }
        else
        {
            Items[ItemsInHand.Shotgun].SetActive(false);
            Items[ItemsInHand.ShotgunBack].SetActive(true);
        }
    }

    #endregion

    /// <summary> Called when animator asks to update animation position </summary>
    private void OnAnimatorMove()
    {
        if (updatePosition)
        {
            // Because this script defines OnAnimatorMove, Unity no longer applies root motion
            // itself. Animated movement only reaches the transform while updatePosition is set,
            // and only position is applied, never rotation.
            transform.position += Animator.deltaPosition;
        }
    }

    /// <summary> Called on first awake </summary>
    private void Awake()
    {
        // The helmet animation speed is kept equal to the character's animator speed, both here
        // and in SetAnimationSpeed.
        Animator.speed = 1.5f;
        if (Items != null)
        {
            Items.Initialize(this);
            if (Items.HelmetAnimation != null)
            {
                Items.HelmetAnimation.speed = Animator.speed;
            }
        }
    }

    /// <summary> Changes the animation speed </summary>
    /// <param name="speed"> New animation speed </param>
    public void SetAnimationSpeed(float speed)
    {
        Animator.speed = speed;
        if (Items != null && Items.HelmetAnimation != null)
        {
            Items.HelmetAnimation.speed = Animator.speed;
        }
    }

    /// <summary> Called on first update </summary>
    private void Start()
    {
        // Randomize the animator state
        var currentState = Animator.GetCurrentAnimatorStateInfo(0);
        // Restarts the current base-layer state at a random normalized time between 0 and 1, so
        // characters sharing a state do not animate in step.
        Animator.Play(currentState.fullPathHash, 0, Random.value);
    }

    /// <summary> Hash of the tag of the change cover animation states </summary>
    private readonly int ChangingCoverHash = Animator.StringToHash("changing_cover");

    /// <summary> Called every frame (just after all Update functions are called) </summary>
    private void LateUpdate()
    {
        // Runs only while a smooth suspicious blend set by SetSuspicious is in progress.
        if (targetSuspiciousValue.HasValue)
        {
            // Moves 2 units per second toward the target, so a full 0 to 1 blend takes 0.5 s. At
            // 60 fps that is steps of about 0.033. Clamp01 lands exactly on 0 or 1, which is what
            // lets the equality check below end the blend.
            var changeSign = targetSuspiciousValue.Value == 0 ? -1 : 1;
            currentSuspiciousValue = Mathf.Clamp01(currentSuspiciousValue + changeSign * Time.deltaTime * 2);
            Animator.SetFloat(MecanimParameters.Suspicious, currentSuspiciousValue);
            if (currentSuspiciousValue == targetSuspiciousValue.Value)
            {
                targetSuspiciousValue = null;
            }
        }

        var tagReached = false;
        if (tagToWait != null)
        {
            var state = Animator.GetCurrentAnimatorStateInfo(0);
            if (state.IsTag(tagToWait))
            {
                tagToWait = null;
                tagCallback.Invoke();
                tagReached = true;
            }
        }

        // Skipped in the frame where the enter tag fired. Both waits share tagCallback, so this
        // prevents that single callback from being invoked twice in one frame.
        if (!tagReached && tagEndToWait != null)
        {
            var state = Animator.GetCurrentAnimatorStateInfo(0);
            if (!state.IsTag(tagEndToWait))
            {
                tagEndToWait = null;
                tagCallback.Invoke();
            }
        }

        if (lookAtTarget || lookToInitialDirection)
        {
            targetingTime += Time.deltaTime;

            float progress = 0;
            if (lookAtTarget)
            {
                // Ramps from 0 to 1 over targetBlendDuration. For example, with angleDiff 30 and
                // targetingTime 0.25, progress is 0.5 and the hips turn 15 degrees. After 0.5 s
                // the angle holds at the full angleDiff until OnLookToInitialDirection reverses
                // it.
                progress = Mathf.Clamp01(targetingTime / targetBlendDuration);
            }
            else
            {
                // Ramps back from 1 to 0 over the same 0.5 s. Once it reaches 0 the flag is
                // cleared below and the hips are left alone.
                progress = 1 - Mathf.Clamp01(targetingTime / targetBlendDuration);
            }

            var direction = CenterOfMass.forward;
            direction.y = 0;
            direction.Normalize();

            var angle = angleDiff * progress;

            // Inverse(Euler(0, -angle, 0)) equals Euler(0, angle, 0), and multiplying it on the
            // left yaws the hips about the world Y axis. This runs in LateUpdate, after the
            // animator has written the pose, so the offset is added on top of the animated
            // rotation every frame rather than building up.
            CenterOfMass.rotation = Quaternion.Inverse(Quaternion.Euler(0, -angle, 0)) * (CenterOfMass.rotation);
            if (lookToInitialDirection && progress == 0)
            {
                lookToInitialDirection = false;
            }
        }

        if (finalCoverDirection.HasValue)
        {
            // Rotate every frame while changing cover
            if (Animator.GetCurrentAnimatorStateInfo(0).tagHash == ChangingCoverHash)
            {
                // While the animator is in a changing_cover state the counter is pinned at 10. The
                // first frame after the state is left pushes it to 11, which passes the check
                // below and snaps the final rotation.
                numFramesWaitingForCoverChange = 10;
                var correctedDirection = new Vector3(finalCoverDirection.Value.x, 0, finalCoverDirection.Value.z);
                // Y is dropped so the character only yaws. With a rate of deltaTime * 3 it covers
                // about 5% of the remaining angle per frame at 60 fps.
                transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(correctedDirection), Time.deltaTime * 3);
            }
            else
            {
                // Before the animator has entered the changing_cover state, the counter counts up
                // from the 0 set in ChangeCover. If that state is never reached, the rotation is
                // snapped after 11 frames.
                numFramesWaitingForCoverChange++;
                if (numFramesWaitingForCoverChange > 10)
                {
                    numFramesWaitingForCoverChange = 0;
                    var correctedDirection = new Vector3(finalCoverDirection.Value.x, 0, finalCoverDirection.Value.z);
                    transform.rotation = Quaternion.LookRotation(correctedDirection);
                    finalCoverDirection = null;
                }
            }
        }

        // Every AnimationEvent is checked once per frame against the number given at its
        // construction (3, 4 or 6).
        tagCallback.CheckForTimeOut();
        rotationBlendCallback.CheckForTimeOut();
        positionBlendCallback.CheckForTimeOut();
        actionCallback.CheckForTimeOut();
        actionLoopCallback.CheckForTimeOut();
        actionEndCallback.CheckForTimeOut();
    }

    /// <summary> Called when the gameobject are set inactive </summary>
    private void OnDisable()
    {
        // A disabled character is no longer treated as being in low cover.
        InLowCover = false;
    }
}
