/// <summary>
/// Obstacle heights None, Low and High, numbered 0 to 2.
/// </summary>
public enum ObstacleTypes
{
    None,
    Low,
    High
}
