/*
 * Builds a characteristic's localized title, description and icon from its enum name, e.g. Speed
 * uses the keys Speed and SpeedDescription and the sprite SpeedIcon.
 */
using UnityEngine;

public static class CharacteristicsExtensions
{
    public static string GetTitle(this Characteristics c)
    {
        return TextDatabase.Localize(c.ToString(), true);
    }

    public static string GetDescription(this Characteristics c)
    {
        return TextDatabase.Localize(c + "Description", true);
    }

    public static Sprite GetIcon(this Characteristics c)
    {
        return GameAssetBundleManager.Load<Sprite>(AssetCategory.TacticsShared, c.ToString() + "Icon");
    }
}
