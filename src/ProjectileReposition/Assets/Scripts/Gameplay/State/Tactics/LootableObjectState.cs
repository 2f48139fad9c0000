/// <summary>
/// Looted, active and spotted flags for one lootable object, with no grid base.
/// </summary>
public class LootableObjectState
{
    public bool IsLooted { get; set; }
    public bool IsActive { get; set; }
    public bool HasBeenSpotted { get; set; }
}
