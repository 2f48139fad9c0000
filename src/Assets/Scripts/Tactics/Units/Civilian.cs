/*
 * Represents a civilian on the tactical grid who shares its cell with others, can start hidden
 * under a cover object, and may need healing before it can be picked up. Most members read the
 * CivilianData stored by Initialize, so Initialize has to run first. Visibility combines the
 * battleground's visibility test with the cover state, unless OverrideVisibility pins a value, and
 * turning visible flashes a green outline. Each frame, OnUpdate keeps requesting the lying pose
 * until the animator reports it.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class Civilian : TacticsUnit
{
    [SerializeField]
    private string NameTextId = "CivilianGenericName";
    
    private bool isCovered;
    private CivilianData data;
    private bool onTheGround;
    /// <summary>
    /// Null means visibility follows UpdateVisibility, and a value pins IsVisible.
    /// </summary>
    private bool? overrideVisibility;
    public CellData Cell
    {
        get;
        private set;
    }

    public override bool BlocksCell
    {
        get
        {
            // Other units may stand in this civilian's cell.
            return false;
        }
    }

    public bool IsCovered
    {
        get
        {
            return this.isCovered;
        }

        set
        {
            // Without a cover animator, the assignment is ignored and isCovered keeps its old
            // value.
            if (this.data.CoverAnimator == null)
            {
                return;
            }

            this.isCovered = value;
            // The animator flag is inverted, so IsOpen true means uncovered.
            this.data.CoverAnimator.SetBool("IsOpen", !this.isCovered);
            this.UpdateVisibility();

            if (!this.isCovered)
            {
                // Fires on every false assignment, including repeats and loads from a saved state.
                this.Battle.Mission.OnCivilianUncovered(this);
            }
        }
    }

    public GameObject CoverObject
    {
        get
        {
            return this.data.CoverObject;
        }
    }

    public override bool CanBePickedUp
    {
        get
        {
            // A civilian that needs healing becomes collectable only once IsHealed is set.
            return this.IsActiveOnGround
                && this.IsVisible
                && !this.IsCovered
                && (!this.NeedsHealing || this.IsHealed);
        }
    }

    public bool ShowSafeZoneOnCollect
    {
        get
        {
            return this.data.ShowSafeZoneOnCollect;
        }
    }

    public bool NeedsHealing
    {
        get
        {
            return this.data.NeedsHealing;
        }
    }

    public bool IsHealed
    {
        get;
        set;
    }

    public override string Name
    {
        get
        {
            return TextDatabase.Localize(this.NameTextId, true);
        }
    }

    public static readonly Color OutlineColor = new Color(0, 1, 0, 1);

    public void Initialize(Battle battle, CivilianData data)
    {
        this.data = data;
        base.Initialize(battle);
        this.GridX = data.X;
        this.GridY = data.Y;
        this.Cell = battle.grid.GetCellBy2DCoords(this.GridX, this.GridY);
        // A spawn transform replaces the cell's position and rotation, while Cell and the grid
        // coordinates still come from X and Y.
        if (data.SpawnPosition != null)
        {
            this.transform.position = data.SpawnPosition.position;
            this.transform.rotation = data.SpawnPosition.rotation;
        }
        else
        {
            this.transform.position = Cell.PositionWorldSpace3D;
            this.transform.rotation = this.Cell.ContentRotation;
        }
        // Written to the field, not the property, so spawning plays no cover animation, refreshes
        // no visibility and tells the mission nothing. A civilian starts covered exactly when its
        // data has a cover object.
        this.isCovered = data.CoverObject != null;

        this.LieOnTheGround();
    }

    public void CloseCover()
    {
        if (this.data.CoverAnimator != null)
        {
            this.data.CoverAnimator.SetBool("IsOpen", false);
        }
    }

    public override void SaveState(TacticsObjectState state)
    {
        base.SaveState(state);
        ((CivilianState)state).IsCovered = this.IsCovered;
        ((CivilianState)state).IsHealed = this.IsHealed;
    }

    public override void LoadFromSavedState(TacticsObjectState state)
    {
        var convertedState = (CivilianState)state;
        base.LoadFromSavedState(state);
        // Goes through the setter, so the animator, visibility and the mission notice all follow
        // the restored value.
        this.IsCovered = convertedState.IsCovered;
        this.IsHealed = convertedState.IsHealed;
    }

    private void LieOnTheGround()
    {
        if (this.NeedsHealing)
        {
            // Civilians who need healing lie injured, and the others play the arrested pose.
            AnimationLibrary.Animator.Play(Civilian.OnTheGroundHash);
        }
        else
        {
            AnimationLibrary.Animator.Play(Civilian.ArrestedHash);
        }
    }

    protected override void OnUpdate()
    {
        if (!this.onTheGround)
        {
            var info = AnimationLibrary.Animator.GetCurrentAnimatorStateInfo(0);
            // The loop stops only once the current layer-0 state carries the "onground" tag. Both
            // the injured and the arrested states need that tag, or the pose is requested every
            // frame.
            this.onTheGround = info.tagHash == Civilian.OnTheGroundTagHash;
            this.LieOnTheGround();
        }
    }

    public void OverrideVisibility(bool? visibility)
    {
        this.overrideVisibility = visibility;
        if (this.overrideVisibility != null)
        {
            // A pinned value skips the battleground test and the outline blink.
            this.IsVisible = visibility.Value;
        }
        else
        {
            this.UpdateVisibility();
        }
    }

    private static int OnTheGroundHash = Animator.StringToHash("InjuredTorso.Idle");
    private static int ArrestedHash = Animator.StringToHash("Arrest.Arrested");
    private static int OnTheGroundTagHash = Animator.StringToHash("onground");

    /// <summary>
    /// Returns true only when the civilian has just turned visible. Unchanged, hidden or pinned
    /// visibility returns false.
    /// </summary>
    public bool UpdateVisibility()
    {
        if (this.overrideVisibility != null)
        {
            return false;
        }

        // Cover always hides the civilian, whatever the battleground reports.
        var isVisible = this.Battle.Battleground.IsObjectVisible(this) && !this.IsCovered;
        if (this.IsVisible == isVisible)
        {
            return false;
        }
        this.IsVisible = isVisible;
        if (this.IsVisible)
        {
            this.StartCoroutine(this.ShowBlinkingOutline(Civilian.OutlineColor));
        }
        return this.IsVisible;
    }
}
