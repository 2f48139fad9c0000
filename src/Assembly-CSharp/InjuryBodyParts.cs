/// <summary>
/// Injurable body parts, with None as the zero default.
/// </summary>
public enum InjuryBodyParts
{
    None,
    Hand,
    Leg,
    Torso,
    Head
}
