/// <summary>
/// Saved flags marking the two bomb dispatch messages as already shown.
/// </summary>
public class ConstructionSiteMissionState : BaseTacticsMissionState
{
	public bool BombMessage
	{
		get;
		set;
	}

	public bool BombMessage2
	{
		get;
		set;
	}
}
