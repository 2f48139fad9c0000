/// <summary>
/// Saved bank mission flag recording whether the scripted shootout has already run.
/// </summary>
public class BankMissionState : BaseTacticsMissionState
{
    public bool PlayedEnemyShootOut { get; set; }
}
