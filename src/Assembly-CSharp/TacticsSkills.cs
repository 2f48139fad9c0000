/// <summary>
/// None is -1 and AimedShot is explicitly 0, so Resilience ends at 8.
/// </summary>
public enum TacticsSkills
{
    None = -1,
    AimedShot = 0,
    OrderToSurrender,
    SeeFar,
    Fortification,
    SecondCheek,
    AdrenalineRush,
    Bide,
    SmoothOps,
    Resilience
}
