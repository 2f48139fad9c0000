/// <summary>
/// None as 0, followed by eight reward slots numbered 1 to 8.
/// </summary>
public enum MissionRewards
{
    None,
    Reward1,
    Reward2,
    Reward3,
    Reward4,
    Reward5,
    Reward6,
    Reward7,
    Reward8
}
