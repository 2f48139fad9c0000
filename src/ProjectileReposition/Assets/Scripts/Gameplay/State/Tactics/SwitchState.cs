/// <summary>
/// Tracks how often a switch was used and whether an item was used on it.
/// </summary>
public class SwitchState
{
    public int NumUsed { get; set; }
    public bool UsedItemOn { get; set; }
}
