/// <summary>
/// Target filters: All 0, IgnoreCopsIfPossible 1, NoCops 2, OnlyCops 3.
/// </summary>
public enum TargetingTypes
{
    All,
    IgnoreCopsIfPossible,
    NoCops,
    OnlyCops
}
