/// <summary>
/// Saved trailer park progress: stage flags, park entry turn, and church release.
/// </summary>
public class TrailerParkMissionState : BaseTacticsMissionState
{
    public bool StoppedTheTruck { get; set; }
    public bool GotIntoThePark { get; set; }
    public int ParkTurnStart { get; set; }
    public bool PeopleGotOutOfChurch { get; set; }
}
