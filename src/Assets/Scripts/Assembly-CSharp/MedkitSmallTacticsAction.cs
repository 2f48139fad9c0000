/// <summary>
/// Small medkit variant: it consumes MedKitSmall, and on a torso injury the base class only stops
/// the bleeding.
/// </summary>
public class MedkitSmallTacticsAction : MedkitBaseTacticsAction 
{
	public override TacticsActions ActionType => TacticsActions.MedKitSmall;

    protected override bool IsSmallMedkit => true;

    public MedkitSmallTacticsAction(Cop cop, Battle battle) : base(cop, battle)
	{
	}
}
