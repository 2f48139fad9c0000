/// <summary>
/// Empty state for the test mission; it adds nothing to the base.
/// </summary>
public class TestSceneMissionState: BaseTacticsMissionState
{
}
