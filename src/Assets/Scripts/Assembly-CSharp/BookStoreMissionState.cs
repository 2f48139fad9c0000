/// <summary>
/// Saved flags for the bookstore mission's first arrest and its reinforcement cutscene.
/// </summary>
public class BookStoreMissionState : BaseTacticsMissionState
{
	public bool InterrogatedGangMember
	{
		get;
		set;
	}

	public bool ReinforcementsArrived
	{
		get;
		set;
	}
}
