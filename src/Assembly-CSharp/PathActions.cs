/// <summary>
/// Path step actions: Continue 0, AbruptStop 1, Stop 2.
/// </summary>
public enum PathActions
{
    Continue,
    AbruptStop,
    Stop
}
