/*
 * Represents a hostage on the battle grid. Initialize places it on the cell given by its
 * TacticsHostageData and sets its starting animation. After that, visibility, death and rescue are
 * tracked by flags, which SaveState and LoadFromSavedState carry along with the animator state.
 * Kill and SaveHostage both take it off the ground first. A rescue delays the Disappear call and
 * the caller's callback until the animator fires OnActionEnded.
 */
using System;
using UnityEngine;

public class Hostage : TacticsObject
{
    #region Unity Fields
    [SerializeField]
    private Animator Animator;
    [SerializeField]
    public Transform AimTarget;
    [SerializeField]
    private string NameTextId = "HostageGenericName";
    #endregion

    #region Constants
    /// <summary>
    /// Colour of the outline that blinks when the hostage is first spotted.
    /// </summary>
    public static readonly Color OutlineColor = new Color(0.675f, 0.17f, 0.17f, 1f);
    #endregion

    #region Fields
    /// <summary>
    /// Holds the deferred rescue action until OnActionEnded runs.
    /// </summary>
    private AnimationEvent onActionEnded = new AnimationEvent("OnActionEnded", 2f);
    [NonSerialized]
    private TacticsHostageData data;
    /// <summary>
    /// When non-null, forces IsVisible and stops UpdateVisibility from changing it.
    /// </summary>
    private bool? overrideVisibility;
    #endregion

    #region Properties
    public string Id
    {
        get { return data.Id; }
    }
    public CellData Cell { get; private set; }
    public override bool BlocksCell
    {
        get { return false; }
    }
    /// <summary>
    /// Units may end a move on this cell only once the hostage is dead or saved.
    /// </summary>
    public override bool CanUnitStopOnCell
    {
        get { return IsDead || IsSaved; }
    }
    public bool IsDead { get; set; }
    public bool NeedsToBeSaved
    {
        get { return data.NeedsToBeSaved; }
    }
    public bool IsSaved { get; set; }
    public override bool IsActiveOnGround
    {
        // A saved hostage counts as off the ground even though the object remains until it
        // disappears.
        get { return base.IsActiveOnGround && !IsSaved; }
    }
    public override string Name
    {
        get
        {
            // A kidnapped cop's name, when set, replaces the localized generic name.
            if (!string.IsNullOrEmpty(KidnappedCopName))
            {
                return KidnappedCopName;
            }
            return TextDatabase.Localize(NameTextId, true);
        }
    }
    public string KidnappedCopName { get; set; }
    #endregion

    #region Methods
    public override void Reset()
    {
        base.Reset();
        Animator = GetComponent<Animator>();
        AimTarget = MonoBehaviourExtensions.FindChildRecursive(transform, "Head", false);
    }

    /// <summary>
    /// data is assigned before anything else because Id and NeedsToBeSaved read it and would fail
    /// while it is null. Hostages that need saving kneel; the others play the trigger named in
    /// their data.
    /// </summary>
    public void Initialize(Battle battle, TacticsHostageData hostageData)
    {
        data = hostageData;
        base.Initialize(battle);
        Cell = battle.grid.GetCellBy2DCoords(data.X, data.Y);
        transform.position = Cell.PositionWorldSpace3D;
        transform.transform.rotation = Cell.ContentRotation;
        GridX = data.X;
        GridY = data.Y;
        if (NeedsToBeSaved)
        {
            Animator.SetBool(MecanimParameters.IsKneeling, true);
        }
        else
        {
            Animator.SetTrigger(data.Animation);
        }
    }

    /// <summary>
    /// A null value removes the override and recomputes visibility at once through
    /// UpdateVisibility.
    /// </summary>
    public void OverrideVisibility(bool? visibility)
    {
        overrideVisibility = visibility;
        if (overrideVisibility != null)
        {
            IsVisible = visibility.Value;
            return;
        }
        UpdateVisibility(null);
    }

    /// <summary>
    /// Returns true only on the call that first reveals the hostage, and that call also starts the
    /// blinking outline. Visibility only goes from hidden to visible here; once visible, the
    /// hostage stays visible unless OverrideVisibility changes it.
    /// </summary>
    public bool UpdateVisibility(Cop cop = null)
    {
        if (overrideVisibility != null)
        {
            return false;
        }
        if (IsVisible)
        {
            return false;
        }
        bool isVisibleNow = Battle.Battleground.IsObjectVisible(this);
        if (IsVisible == isVisibleNow)
        {
            return false;
        }
        IsVisible = isVisibleNow;
        if (IsVisible)
        {
            StartCoroutine(ShowBlinkingOutline(OutlineColor));
        }
        return IsVisible;
    }

    public override void SaveState(TacticsObjectState state)
    {
        base.SaveState(state);
        // state must be a HostageState; any other type makes the cast null and the next line
        // throws.
        HostageState hostageState = state as HostageState;
        hostageState.AnimationState.GetAnimatorState(Animator);
        hostageState.IsDead = IsDead;
        hostageState.IsSaved = IsSaved;
    }

    public override void LoadFromSavedState(TacticsObjectState state)
    {
        base.LoadFromSavedState(state);
        HostageState hostageState = state as HostageState;
        hostageState.AnimationState.ApplyAnimatorState(Animator);
        IsDead = hostageState.IsDead;
        IsSaved = hostageState.IsSaved;
    }

    public void Kill()
    {
        // The hostage is removed from the ground before the flag is set. The death animation,
        // blood, marker and mission notification follow.
        Battle.Battleground.OnObjectRemovedFromGround(this);
        IsDead = true;
        Animator.SetTrigger("Death");
        BattleFieldEffectsManager.AddBlood(GridX, GridY, true, 0);
        UnitOverlayInfoManager.AddMarker(this, OverlayMarkers.Death, 0);
        Battle.Mission.OnKillHostage(this);
    }

    public void SaveHostage(Action callback)
    {
        Battle.Battleground.OnObjectRemovedFromGround(this);
        IsSaved = true;
        Animator.SetBool(MecanimParameters.IsKneeling, false);
        // Disappear and the callback run later, when the animator invokes OnActionEnded, while
        // CheckMissionState runs immediately, before the hostage vanishes.
        onActionEnded.Set(delegate
        {
            Disappear();
            if (callback != null)
            {
                callback();
            }
        }, 1, null);
        Battle.Mission.CheckMissionState();
    }

    private void OnHideItemCallback(int item)
    {
    }

    private void OnAction()
    {
    }

    private void OnActionEnded()
    {
        onActionEnded.Invoke();
    }
    #endregion
}
