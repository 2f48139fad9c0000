/// <summary>
/// Six named actions, from Overwatch at 0 to ShockAndAwe at 5.
/// </summary>
public enum SpellBookActions
{
    Overwatch,
    Accuracy,
    Invisibility,
    Haste,
    PinPoint,
    ShockAndAwe
}
