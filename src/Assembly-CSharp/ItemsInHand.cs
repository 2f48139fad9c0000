/// <summary>
/// None is -1, so Revolver is 0 and Glock is 13.
/// </summary>
public enum ItemsInHand
{
    None = -1,
    Revolver,
    Knife,
    Baton,
    Shocker,
    PepperSpray,
    Taser,
    Grenade,
    Walkie,
    BoxInHand,
    Rifle,
    Shotgun,
    RifleBack,
    ShotgunBack,
    Glock
}
