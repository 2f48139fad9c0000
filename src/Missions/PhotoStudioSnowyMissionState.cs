/// <summary>
/// Saved flags for which of the three reinforcement waves have arrived and whether the casualty
/// message was shown.
/// </summary>
public class PhotoStudioSnowyMissionState : BaseTacticsMissionState
{
	public bool Reinforcemet1Arrived { get; set; }

	public bool Reinforcemet2Arrived { get; set; }

	public bool Reinforcemet3Arrived { get; set; }

	public bool MassacarMessageShown { get; set; }
}
