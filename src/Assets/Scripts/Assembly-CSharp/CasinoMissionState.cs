/// <summary>
/// Saved casino flags for alarm, reinforcements and documents, plus the lookout's roll-call turn
/// and call counters.
/// </summary>
public class CasinoMissionState : BaseTacticsMissionState
{
	public bool ReinforcemetArrived
	{
		get;
		set;
	}

	public bool GetDocuments
	{
		get;
		set;
	}

	public bool IsAlarmRised
	{
		get;
		set;
	}

	public int FreezeRollCallsTurns
	{
		get;
		set;
	}

	public int FreezeRollCalls
	{
		get;
		set;
	}
}
