/*
 * Wraps a level's SwitchData as a switch on one grid cell. The switch may be locked by an item, a
 * password or both, and it may be single use. Use checks the lock and may consume the item; on
 * success it turns on the linked object, counts the use and makes the mission re-check its state.
 * Only NumUsed and UsedItemOn are saved, and on load the linked object's active state is rebuilt
 * from NumUsed.
 */
using UnityEngine;

public class TacticsSwitch
{
    private Battle battle;

    public SwitchData Data { get; private set; }
    public CellData Cell { get; private set; }
    public Vector3 PositionWorldSpace3D { get { return Cell.PositionWorldSpace3D; } }
    public bool IsVisible { get { return battle.Battleground.IsObjectVisible(Cell.PositionX, Cell.PositionY); } }

    /// <summary>
    /// Asks for the lock item only until it has been used on the switch; after that it returns
    /// None, so later uses skip the item check.
    /// </summary>
    public TacticsItems NeededItem { get { return (Data.IsLock && Data.LockItem != TacticsItems.None && !UsedItemOn) ? Data.LockItem : TacticsItems.None; } }
    public bool HasPassword { get { return !string.IsNullOrWhiteSpace(Data.LockPassword); } }
    public string NeededPassword { get { return Data.LockPassword; } }
    /// <summary>
    /// A one-use switch becomes unusable once NumUsed reaches 1; other switches stay usable.
    /// </summary>
    public bool CanBeUsed { get { return NumUsed == 0 || !Data.OneUse; } }

    public bool UsedItemOn { get; private set; }
    public int NumUsed { get; private set; }

    public string PinText {  get { return string.IsNullOrEmpty(Data.PinTitleId) ? "" : TextDatabase.Localize(Data.PinTitleId, true); } }

    public string ActionText
    {
        get 
        {
            // Once the lock item has been used, the switch shows no action text.
            if(Data.LockItem != TacticsItems.None && UsedItemOn)
            {
                return "";
            }
            if (string.IsNullOrEmpty(Data.ActionId))
            {
                return "";
            }
            return TextDatabase.Localize(Data.ActionId, true);
        }
    }

    /// <summary>
    /// Prefers the centre of the first MeshRenderer under the switch object, then one under the
    /// object it turns on. It falls back to that object's transform position, and finally to the
    /// cell centre.
    /// </summary>
    public Vector3 PinPosition
    {
        get
        {
            Vector3 position = Vector3.zero;

            if (Data.SwitchObject != null)
            {
                MeshRenderer renderer = Data.SwitchObject.GetComponentInChildren<MeshRenderer>();
                position = renderer != null ? renderer.bounds.center : Data.SwitchObject.transform.position;
            }
            else if (Data.ObjectToTurnOn != null)
            {
                MeshRenderer renderer = Data.ObjectToTurnOn.GetComponentInChildren<MeshRenderer>();
                position = renderer != null ? renderer.bounds.center : Data.ObjectToTurnOn.transform.position;
            }
            else
            {
                position = Cell.PositionWorldSpace3D;
            }

            return position;
        }
    }

    public TacticsSwitch(Battle battle, SwitchData data)
    {
        this.battle = battle;
        Data = data;
        Cell = battle.grid.GetCellBy2DCoords(Data.X, Data.Y);
    }

    public bool Use(Cop cop, bool enteredPassword)
    {
        if (!CanBeUsed)
        {
            return false;
        }

        // The sound plays on every attempt at a usable switch, even one that then fails the lock.
        if (!string.IsNullOrEmpty(Data.SoundEffect))
        {
            SoundEffectManager.PlaySound3D(Data.SoundEffect, Cell.PositionWorldSpace3D, 20f, true);
        }

        if (NeededItem != TacticsItems.None)
        {
            if (cop.Items.Contains(NeededItem))
            {
                if (Data.RemoveLockItemAfterUse)
                {
                    cop.Items.Remove(NeededItem, false);
                }

                // The item counts as used even when the password is wrong, so a retry needs only
                // the password. Example: with an item lock, a password and a wrong entry, the item
                // is removed if RemoveLockItemAfterUse is set, UsedItemOn becomes true, NumUsed
                // stays 0 and false is returned.
                UsedItemOn = true;

                bool success = !HasPassword || enteredPassword;
                if (success)
                {
                    if (Data.ObjectToTurnOn != null)
                    {
                        Data.ObjectToTurnOn.SetActive(true);
                    }
                    ++NumUsed;
                    battle.Mission.CheckMissionState();
                }

                return success;
            }

            // Without the needed item, nothing changes and the attempt fails.
            return false;
        }

        // Reached for an unlocked switch or once the item is used; success then depends only on
        // the password, if one is set.
        bool result = !HasPassword || enteredPassword;
        if (result)
        {
            if (Data.ObjectToTurnOn != null)
            {
                Data.ObjectToTurnOn.SetActive(true);
            }

            ++NumUsed;
            battle.Mission.CheckMissionState();
        }
        return result;
    }

    public void SaveState(SwitchState state)
    {
        state.NumUsed = NumUsed;
        state.UsedItemOn = UsedItemOn;
    }

    /// <summary>
    /// ObjectToTurnOn is active exactly when NumUsed is above zero, so loading a save from before
    /// any use turns it off.
    /// </summary>
    public void LoadFromSaveState(SwitchState state)
    {
        NumUsed = state.NumUsed;
        UsedItemOn = state.UsedItemOn;

        if (Data.ObjectToTurnOn != null)
        {
            Data.ObjectToTurnOn.SetActive(NumUsed > 0);
        }
    }
}
