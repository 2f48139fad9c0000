/// <summary>
/// Four loot kinds plus None, which is 0 and the default.
/// </summary>
public enum HordeLootTypes
{
    None,
    Weapon,
    Ammo,
    RebelPoints,
    Equipment
}
