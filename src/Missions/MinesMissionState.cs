/// <summary>
/// Saved state: whether the alarm already started the turn limit, and how many bomb switches were
/// used.
/// </summary>
public class MinesMissionState : BaseTacticsMissionState
{
	public bool AlarmRaised { get; set; }

	public int NumBombsPlanted { get; set; }
}
