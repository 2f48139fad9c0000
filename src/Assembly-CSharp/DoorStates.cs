/// <summary>
/// Close is 0, and the open and break states come in left and right pairs, each with a 90 variant.
/// </summary>
public enum DoorStates
{
    Close,
    OpenLeft,
    OpenLeft90,
    OpenRight,
    OpenRight90,
    BreakLeft,
    BreakLeft90,
    BreakRight,
    BreakRight90
}
