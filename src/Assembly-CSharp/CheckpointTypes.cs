/// <summary>
/// Checkpoint kinds Map and Tactics, with None as the zero default.
/// </summary>
public enum CheckpointTypes
{
    None,
    Map,
    Tactics
}
