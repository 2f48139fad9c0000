/// <summary>
/// Five cover directions: Straight as 0, then left and right pairs for out and up.
/// </summary>
public enum CoverDirections
{
    Straight,
    OutLeft,
    OutRight,
    UpLeft,
    UpRight
}
