/// <summary>
/// Character stats Strength, Speed and Shooting, with None as the zero default.
/// </summary>
public enum Characteristics
{
    None,
    Strength,
    Speed,
    Shooting
}
