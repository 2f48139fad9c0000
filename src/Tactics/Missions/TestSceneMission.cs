/// <summary>
/// Test mission that adds the OrderToSurrender skill to every cop on the battleground when it
/// initializes.
/// </summary>
public class TestSceneMission : BaseTacticsMissionWithState<TestSceneMissionState>
{
    public override void Initialize(Battle battle)
    {
        base.Initialize(battle);
        foreach (Cop cop in battle.Battleground.Cops)
        {
            cop.EmployeeData.Stats.Skills.Add(TacticsSkills.OrderToSurrender);
        }
    }
}
