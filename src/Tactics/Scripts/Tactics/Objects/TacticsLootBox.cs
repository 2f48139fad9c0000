/*
 * Represents a loot box that sits on a grid cell and can be spotted, carried, brought to a safe
 * zone or damaged. Entering the safe zone collects it, which records its loot and item for the
 * player phase and tells the mission, then plays a shared effect. Damage and collection both make
 * the mission re-check its state.
 */
using UnityEngine;

public class TacticsLootBox : TacticsObject
{
    public TacticsLootData Data { get; private set; }
    public bool IsDamaged { get; private set; }
    public bool HasBeenSpotted { get; set; }
    /// <summary>
    /// Looked up on each read from GridX and GridY, so it is only correct once those are set.
    /// </summary>
    public CellData Cell { get { return Battle.grid.GetCellBy2DCoords(GridX, GridY); } }
    public override bool BlocksCell { get { return false; } }
    /// <summary>
    /// A damaged box lets units end a move on its cell, whatever the base rule says.
    /// </summary>
    public override bool CanUnitStopOnCell { get { return base.CanUnitStopOnCell || IsDamaged; } }
    /// <summary>
    /// Damage takes the box off the ground, which also makes CanBePickedUp false.
    /// </summary>
    public override bool IsActiveOnGround { get { return base.IsActiveOnGround && !IsDamaged; } }
    /// <summary>
    /// A damaged box can no longer enter the safe zone, so it cannot be collected.
    /// </summary>
    public override bool CanEnterSafeZone { get { return base.CanEnterSafeZone && !IsDamaged; } }
    public override bool CanBePickedUp { get { return IsActiveOnGround && IsVisible; } }
    public bool IsCollected { get; private set; }

    /// <summary>
    /// Uses the first source that is set: an override text id, then the loot database name for
    /// LootId, then the item's name. If none is set, the name is an empty string.
    /// </summary>
    public override string Name
    {
        get
        {
            if (!string.IsNullOrEmpty(Data.OverrideNameId))
            {
                return TextDatabase.Localize(Data.OverrideNameId, true);
            }
            else if (!string.IsNullOrEmpty(Data.LootId))
            {
                return LootDatabase.GetName(Data.LootId);
            }
            else if (Data.Item != TacticsItems.None)
            {
                return Data.Item.GetName();
            }
            return "";
        }
    }

    /// <summary>
    /// True for an intact, visible box on the ground that has not been collected, until a caller
    /// sets HasBeenSpotted or a save restores it.
    /// </summary>
    public bool ShouldGetACallout { get { return !IsDamaged && IsActiveOnGround && !IsCollected && !HasBeenSpotted && IsVisible; } }

    public static readonly Color OutlineColor = new Color(0.675f, 0.17f, 0.17f, 1);

    public void Initialize(TacticsLootData lootData, Battle battle)
    {
        base.Initialize(battle);

        Data = lootData;
        GridX = lootData.X;
        GridY = lootData.Y;

        // Cell reads GridX and GridY, so the box can only be placed after they are copied from
        // lootData.
        transform.position = Cell.PositionWorldSpace3D;
    }

    public void GetDamaged()
    {
        IsDamaged = true;
        // IsDamaged is set first so that the mission check already sees this box as damaged.
        Battle.Mission.CheckMissionState();

        Disappear();
    }

    public override void SaveState(TacticsObjectState state)
    {
        // state must be a LootBoxState; with any other type the casts give null and the field
        // writes throw.
        base.SaveState(state);
        (state as LootBoxState).IsDamaged = IsDamaged;
        (state as LootBoxState).HasBeenSpotted = HasBeenSpotted;
    }

    public override void LoadFromSavedState(TacticsObjectState state)
    {
        base.LoadFromSavedState(state);

        // After the base restore, a carried box is handed back to its carrier. A box lying on the
        // ground is reactivated, unparented and placed on its cell.
        if (IsBeingCarried)
        {
            UnitCarryingThis.SetCarryingBox(this);
        }
        else if (!IsInSafeZone && !Disappeared)
        {
            gameObject.SetActive(true);
            transform.SetParent(null);
            transform.position = Cell.PositionWorldSpace3D;
        }

        LootBoxState lootState = state as LootBoxState;
        IsDamaged = lootState.IsDamaged;
        HasBeenSpotted = lootState.HasBeenSpotted;
    }

    protected override void OnEnterSafeZone()
    {
        CollectLoot();
        ShowEffect();
    }

    /// <summary>
    /// One Animator shared by every loot box. It is created on first use and moved to whichever box
    /// entered the safe zone last.
    /// </summary>
    private static Animator safeZoneEffect;
    private void ShowEffect()
    {
        // Unity's == null also holds for a destroyed instance, so in that case the effect is
        // created again.
        if (safeZoneEffect == null)
        {
            safeZoneEffect = Instantiate(GameAssetBundleManager.Load<GameObject>(AssetCategory.TacticsShared, "LootBoxSafeZoneEffect")).GetComponent<Animator>();
        }

        safeZoneEffect.transform.position = transform.position;
        // The camera direction is flattened onto the ground plane, so the effect faces the view
        // without tilting.
        Vector3 forward = Battle.CameraController.GameCamera.transform.forward;
        forward.y = 0;
        forward.Normalize();
        safeZoneEffect.transform.rotation = Quaternion.LookRotation(forward, Vector3.up);
        safeZoneEffect.SetTrigger("Play");

        string calloutText = string.Format(TextDatabase.Localize("TacticsLootCollected", true), Name);
        ShortNotesPanel.instance.ScheduleNote(calloutText);
    }

    /// <summary>
    /// A box can carry both a loot id and an item, and each one that is set is recorded.
    /// </summary>
    public void CollectLoot()
    {
        if (!string.IsNullOrEmpty(Data.LootId))
        {
            Battle.PhaseController.PlayerPhase.CollectedLoot.Add(Data.LootId);
        }
        if (Data.Item != TacticsItems.None)
        {
            Battle.PhaseController.PlayerPhase.CollectedItems.Add(Data.Item);
        }

        // IsCollected is set last, so it is still false during both mission calls.
        Battle.Mission.OnLootBoxCollected(this);
        Battle.Mission.CheckMissionState();

        IsCollected = true;
    }

    /// <summary>
    /// Returns true only when the box has just become visible. It returns false when nothing
    /// changed, when the box became hidden, and for a damaged or off-ground box, whose IsVisible is
    /// then left as it is.
    /// </summary>
    public bool UpdateVisibility(Cop cop = null)
    {
        if (IsDamaged || !IsActiveOnGround)
        {
            return false;
        }

        bool value = Battle.Battleground.IsObjectVisible(this);
        if (IsVisible == value)
        {
            return false;
        }

        IsVisible = value;

        if (IsVisible)
        {
            StartCoroutine(ShowBlinkingOutline(OutlineColor));
        }
        return IsVisible;
    }
}
