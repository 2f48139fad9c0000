/// <summary>
/// Saved state: the reinforcement start turn (-1 until the alarm), whether the cutscene played, and
/// whether the alarm message was shown.
/// </summary>
public class PhotoStudioMissionState : BaseTacticsMissionState
{
	public int ReinforcementTurn { get; set; }

	public bool CutscenePlayed { get; set; }

	public bool AlarmMessageShown { get; set; }
}
