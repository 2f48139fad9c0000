/// <summary>
/// Two skin colors, White 0 and Black 1.
/// </summary>
public enum SkinColors
{
    White,
    Black
}
