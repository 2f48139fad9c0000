
/// <summary>
/// Interact entry offered when the target is a cop for whom no interact action is available; it is
/// never active and executing it does nothing.
/// </summary>
public class EmptyInteractTacticsAction : TacticsAction
{
	public override TacticsActions ActionType {
		get { return TacticsActions.Interact; }
	}

	public override bool IsAvailable
	{
		get
		{
            return target is Cop && !(target as Cop).AnyInteractActionIsAvailable();
		}
	}

    public override bool IsActive
    {
        get { return false; }
    }

	public EmptyInteractTacticsAction (Cop cop, Battle battle) : base(cop, battle)
	{
        
	}

	protected override void OnExecute()
	{
	}
}
