/// <summary>
/// Saved flags that record railway mission progress and which one-off messages have been shown.
/// </summary>
public class RailwayMissionState : BaseTacticsMissionState
{
    public bool LeverUsed { get; set; }
    public bool WarningMessageShown { get; set; }
    public bool TrainStopped { get; set; }

    public bool EnemyEscapeShown { get; set; }

    public bool LeaderMessageShown { get; set; }
}
