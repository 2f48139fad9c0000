public class TestSceneMissionState: BaseTacticsMissionState
{
}
