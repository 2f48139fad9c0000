/*
 * Gives InputActions values a cached name lookup and a shortcut to InputIconsDatabase.GetIcon.
 */
using UnityEngine;

public static class InputActionsExtensions
{
    static string[] names;

    static InputActionsExtensions()
    {
        names = System.Enum.GetNames(typeof(InputActions));
    }
    
    public static string GetName(this InputActions action)
    {
        // Indexes by the numeric value, so this relies on actions numbered 0, 1, 2… in declaration
        // order.
        return names[(int)action];
    }
    
    public static Sprite GetIcon(this InputActions action, InputDevices device)
    {
        return InputIconsDatabase.GetIcon(action, device);
    }
}
