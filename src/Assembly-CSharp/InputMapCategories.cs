/// <summary>
/// Map is set explicitly to 2, so no category has the value 1 and Tactics is 3.
/// </summary>
public enum InputMapCategories
{
    Default,
    Map = 2,
    Tactics
}
