/// <summary>
/// Cell height levels stored as a byte, from Ground at 0 up to Balcony at 3.
/// </summary>
public enum CellHeights : byte
{
    Ground,
    Stairs,
    Raised,
    Balcony
}
