/// <summary>
/// Eleven arrow placements with None as 0, ending with TopLeftDiagonal at 10.
/// </summary>
public enum TutorialArrows
{
    None,
    Top,
    TopLeft,
    BottomLeft,
    Right,
    Left,
    BottomLeftDiagonal,
    BottomRightDiagonal,
    TopRightDiagonal,
    Bottom,
    TopLeftDiagonal
}
