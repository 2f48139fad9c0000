/// <summary>
/// Two resource kinds, Officer 0 and Sniper 1.
/// </summary>
public enum ResourceTypes
{
    Officer,
    Sniper
}
