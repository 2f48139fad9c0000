/// <summary>
/// Item categories an inventory slot accepts, with None as 0.
/// </summary>
public enum InventorySlotAcceptedItems
{
    None,
    BigWeapons,
    SmallWeapons,
    Helmet,
    BodyArmor,
    AllOther,
    Specials
}
