/// <summary>
/// Three action kinds with Violent at -1, so Neutral is 0 and Stealthy is 1.
/// </summary>
public enum ActionCategory
{
    Violent = -1,
    Neutral,
    Stealthy
}
