/// <summary>
/// Seven gunshot sound kinds, from Revolver at 0 to Glock at 6.
/// </summary>
public enum GunshotSounds
{
    Revolver,
    Silenced,
    Rifle,
    Sniper,
    MachineGun,
    Shotgun,
    Glock
}
