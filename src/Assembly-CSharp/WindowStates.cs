/// <summary>
/// Window states Closed 0, Open 1 and Broken 2.
/// </summary>
public enum WindowStates
{
    Closed,
    Open,
    Broken
}
