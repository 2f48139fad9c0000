/// <summary>
/// Three cop health states: Healthy 0, Injured 1, Dead 2.
/// </summary>
public enum CopHealthStates
{
    Healthy,
    Injured,
    Dead
}
