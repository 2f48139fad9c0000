/// <summary>
/// Arrow key directions, with None as 0, the value an unset field holds.
/// </summary>
public enum ArrowKeys
{
    None,
    Left,
    Right,
    Up,
    Down
}
