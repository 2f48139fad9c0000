/// <summary>
/// Saved Big Rift flags: a civilian death, the first arrest, and which cutscenes have played.
/// </summary>
public class BigRiftMissionState : BaseTacticsMissionState
{
    public bool CivilianKilled { get; set; }

    public bool AnyRiptonArrested { get; set; }

    public bool Cutscene2Played { get; set; }
    public bool Cutscene3Played { get; set; }
}
