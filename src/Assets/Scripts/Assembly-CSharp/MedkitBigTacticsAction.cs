/// <summary>
/// Big medkit variant: with IsSmallMedkit false, the base class consumes MedKitBig and always heals
/// fully.
/// </summary>
public class MedkitBigTacticsAction : MedkitBaseTacticsAction 
{
	public override TacticsActions ActionType => TacticsActions.MedKitBig;

    protected override bool IsSmallMedkit => false;

    public MedkitBigTacticsAction(Cop cop, Battle battle) : base(cop, battle)
	{
	}
}
