/// <summary>
/// Cover levels None, Half and Full, numbered 0 to 2 in rising order.
/// </summary>
public enum CoverTypes
{
    None,
    Half,
    Full
}
