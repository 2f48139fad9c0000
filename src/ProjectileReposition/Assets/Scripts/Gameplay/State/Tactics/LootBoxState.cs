/// <summary>
/// Loot box tactics state on a grid object: damaged and spotted flags.
/// </summary>
public class LootBoxState : TacticsObjectState
{
    public bool IsDamaged { get; set; }
    public bool HasBeenSpotted { get; set; }
}
