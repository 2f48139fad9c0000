/*
 * Lets a cop loot the lootable on a chosen cell directly next to the cop. SetTarget looks up the
 * lootable and caches whether the action is active. OnExecute looks it up again and runs stand up,
 * face, interact animation, Loot, sit down and Finish, each step inside the previous step's
 * callback.
 */
using UnityEngine;

public class CollectLootAction : TacticsAction
{
    private bool isActive;
    private TacticsLootable lootable;

    public override bool IsAvailable
    {
        get { return cell != null && lootable != null && !lootable.IsLooted; }
    }

    public override bool IsActive
    {
        get { return isActive; }
    }

    public override TacticsActions ActionType
    {
        get { return TacticsActions.CollectLoot; }
    }

    protected override bool HasStandardCallout
    {
        get { return false; }
    }

    public override int ActionPointCost
    {
        get
        {
            // Free everywhere except the intro tutorial location, where it costs 1 point.
            if (GameManager.State.Tactics.Location != RiptonMapLocations.TutorialIntro)
            { return 0; }
            return 1;
        }
    }

    public CollectLootAction(Cop cop, Battle battle) : base(cop, battle)
    {

    }

    public override void SetTarget(CellData cell)
    {
        base.SetTarget(cell);

        lootable = battle.Battleground.GetLootableOnCell(cell.PositionX, cell.PositionY);
        // CanCollect also requires the offset cell to equal the target cell, so together the four
        // checks mean the target must be an orthogonal neighbour. Example: a cop at (2,2) with the
        // cell at (3,2) passes only through the (1,0) check.
        isActive = !Cop.IsCarrying && Cop.ActionPoints >= ActionPointCost && Cop.HandsIsAlright &&
                   (CanCollect(1, 0) || CanCollect(-1, 0) || CanCollect(0, 1) || CanCollect(0, -1));
        // This second step makes the action inactive on a cell with no lootable or one already
        // looted.
        isActive = isActive && lootable != null && !lootable.IsLooted;
    }

    protected override void OnExecute()
    {
        Cop.BeginExecutingAction(ActionType);

        var lootable = battle.Battleground.GetLootableOnCell(cell.PositionX, cell.PositionY);

        CollectTheLoot(lootable);
    }

    private void CollectTheLoot(TacticsLootable lootable)
    {
        Vector3 lootablePos = lootable.PositionWorldSpace3D;
        StandUpIfNeeded(lootablePos,
            delegate
                {
                    Cop.LookAtPosition(lootablePos, false, false, delegate
                        {
                            Cop.AnimationLibrary.Interact(delegate
                                {
                                    // Finish receives the Loot result, so a failed loot still sits
                                    // the cop down before the action ends.
                                    bool success = lootable.Loot(Cop);
                                    SitDownIfNeeded(
                                        delegate { Finish(success); });
                                });
                        });
                });
    }

    private bool CanCollect(int xOffset, int yOffset)
    {
        return Cop.GridX + xOffset == cell.PositionX && Cop.GridY + yOffset == cell.PositionY && battle.Battleground.CanInteractWithLoot(
            Cop.GridX,
            Cop.GridY,
            Cop.GridX + xOffset,
            Cop.GridY + yOffset);
    }
}
