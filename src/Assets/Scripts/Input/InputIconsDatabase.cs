/*
 * Holds, as a lazily loaded ScriptableObject asset, a list of icon groups, one per input device,
 * each pairing input actions with sprites. GetIcon serves lookups by device and action.
 * GenerateItems builds an empty group for every device, leaving out the axis actions and None. The
 * RemoveUnusedActionIcons context-menu command strips those same actions from existing data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// One device's icon set.
/// </summary>
[Serializable]
public class InputIconGroupData
{
    public InputDevices Device;
    public List<InputIconData> Icons;
}

/// <summary>
/// One action-to-sprite pairing; Icon may be null if it was never assigned.
/// </summary>
[Serializable]
public class InputIconData
{
    public InputActions Action;
    public Sprite Icon;
}

public class InputIconsDatabase : ScriptableObject
{

    public List<InputIconGroupData> Items;
    

    private const string AssetName = "InputIconsDatabase";
    private const string MenuName = "This is the Police/Data/Input Icons...";

    private static InputIconsDatabase instance;

    /// <summary>
    /// Linear search; returns null when the device has no group or the action is not in it.
    /// </summary>
    public static Sprite GetIcon(InputActions action, InputDevices device)
    {
        var groups = Instance.Items;
        
        foreach (var data in groups)
        {
            if(data.Device != device) {
                continue;
            }

            for (int i = 0; i < data.Icons.Count; i++)
            {
                if (data.Icons[i].Action == action)
                {
                    return data.Icons[i].Icon;
                }
            }
            
            // Only the first group whose device matches is searched; any later groups for the same
            // device are never read.
            break;
        }

        return null;
    }

    /// <summary>
    /// Replaces Items with one group per device value, each listing every non-axis action with a
    /// null sprite to be filled in the inspector.
    /// </summary>
    void GenerateItems() {
        var devices = Enum.GetValues(typeof(InputDevices));
        var actions = Enum.GetValues(typeof(InputActions));

        Items = new List<InputIconGroupData>();
        
        foreach (InputDevices device in devices)
        {
            InputIconGroupData data = new InputIconGroupData();

            data.Icons = new List<InputIconData>();

            data.Device = device;

            foreach (InputActions action in actions)
            {
                if (action != InputActions.None &&
                    action != InputActions.CameraHorizontal &&
                    action != InputActions.CameraVertical &&
                    action != InputActions.Horizontal &&
                    action != InputActions.Vertical &&                                          
                    action != InputActions.MapHorizontal &&
                    action != InputActions.Mapvertical &&
                    action != InputActions.GridHorizontal &&
                    action != InputActions.GridVertical)
                {
                    var iconData = new InputIconData();
                    iconData.Action = action;

                    data.Icons.Add(iconData);
                }               
            }
            
            Items.Add(data);
        }
    }

    /// <summary>
    /// Removes None and the axis actions from every group in place.
    /// </summary>
    [ContextMenu("RemoveUnusedActionIcons")]
    void RemoveUnusedActionIcons() {
   
        for (int g = 0; g < Items.Count; g++)
        {
            var icons = Items[g].Icons;
            for (int i = 0; i < icons.Count; i++)
            {
                InputActions action = icons[i].Action;
                
                if (action == InputActions.None ||
                    action == InputActions.CameraHorizontal ||
                    action == InputActions.CameraVertical ||
                    action == InputActions.Horizontal ||
                    action == InputActions.Vertical ||                                          
                    action == InputActions.MapHorizontal ||
                    action == InputActions.Mapvertical ||
                    action == InputActions.GridHorizontal ||
                    action == InputActions.GridVertical)
                {
                    icons.RemoveAt(i);
                    // Stepping back after RemoveAt keeps the next entry from being skipped:
                    // removing index 1 from [A, Horizontal, Vertical] moves Vertical to index 1,
                    // and it is checked next.
                    i--;
                }

                        
            }   
        }
    }
    
    public static InputIconsDatabase Instance {
        get {

            if (instance == null) {
                // Loaded or created through DataAssetManager on first access and cached in the
                // static field afterwards.
                instance = DataAssetManager.LoadOrCreateDataAsset<InputIconsDatabase>(AssetName);
            }

            return instance;
        }
    }
}
