/// <summary>
/// Three race groups, numbered 0 to 2 in declaration order.
/// </summary>
public enum RaceGroups
{
    Caucasian,
    African,
    Asian
}
