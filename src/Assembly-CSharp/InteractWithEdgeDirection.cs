/// <summary>
/// Offsets from -2 to 2: LongLeft -2, ShortLeft -1, Center 0, ShortRight 1, LongRight 2.
/// </summary>
public enum InteractWithEdgeDirection
{
    LongLeft = -2,
    ShortLeft,
    Center,
    ShortRight,
    LongRight
}
