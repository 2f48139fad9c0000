/// <summary>
/// Three age brackets, numbered 0 to 2 from Young to Old.
/// </summary>
public enum AgeGroups
{
    Young,
    MiddleAged,
    Old
}
