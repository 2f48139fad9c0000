/// <summary>
/// Object pin icons Interact 0 and Pickup 1.
/// </summary>
public enum TacticsObjectPinIcons
{
    Interact,
    Pickup
}
