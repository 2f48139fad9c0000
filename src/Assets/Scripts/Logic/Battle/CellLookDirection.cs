// Values of CellData.LookDirection: the cell content faces LookDirection * 90 degrees around Y.
public static class CellLookDirection {
    public const sbyte Up = 0;
    public const sbyte Right = 1;
    public const sbyte Down = 2;
    public const sbyte Left = 3;
}
