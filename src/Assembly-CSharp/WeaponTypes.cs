/// <summary>
/// Weapon kinds with EmptyHanded as 0, so the numbers differ from ItemsInHand, where Revolver is 0.
/// </summary>
public enum WeaponTypes
{
    EmptyHanded,
    Revolver,
    Glock,
    Rifle,
    Shotgun,
    Taser
}
