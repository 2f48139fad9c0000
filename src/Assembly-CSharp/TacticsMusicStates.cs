/// <summary>
/// Music states with None as 0, then Prep, Alert and two trailer states.
/// </summary>
public enum TacticsMusicStates
{
    None,
    Prep,
    Alert,
    TrailerIntro,
    TrailerChurch
}
