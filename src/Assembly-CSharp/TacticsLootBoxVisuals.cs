/// <summary>
/// Nine loot box looks, from Cardboard at 0 to Arcade at 8.
/// </summary>
public enum TacticsLootBoxVisuals
{
    Cardboard,
    Caviar,
    Green,
    Glassware,
    Wooden,
    Present,
    TV,
    PC,
    Arcade
}
