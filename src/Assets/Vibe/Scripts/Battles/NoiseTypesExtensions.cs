/// <summary>
/// Maps each TacticsActions value to the noise it makes: a range and a NoiseTypes category. Baton,
/// Knife and Taser have range 2. StunGrenade and BreakDoorWindow have range 7. Gun and the aimed
/// shots have range 25. Every other action has range 0. Loud and Gunshot cover the same
/// stun-grenade, door-breaking and shooting cases. Quiet is an explicit list, and anything unlisted
/// falls to Generic.
/// </summary>
public static class NoiseTypesExtensions
{
	public static int GetNoiseRange(this TacticsActions action)
	{
		switch (action)
		{
		case TacticsActions.Baton:
			return 2;
		case TacticsActions.Knife:
			return 2;
		case TacticsActions.Taser:
			return 2;
		case TacticsActions.StunGrenade:
			return 7;
		case TacticsActions.Gun:
		case TacticsActions.ShootHand:
		case TacticsActions.ShootLeg:
		case TacticsActions.ShootTorso:
		case TacticsActions.ShootHead:
			return 25;
		case TacticsActions.BreakDoorWindow:
			return 7;
		default:
			return 0;
		}
	}

	public static NoiseTypes GetNoiseType(this TacticsActions action)
	{
		switch (action)
		{
		case TacticsActions.StunGrenade:
		case TacticsActions.BreakDoorWindow:
			return NoiseTypes.Loud;
		case TacticsActions.Gun:
		case TacticsActions.ShootHand:
		case TacticsActions.ShootLeg:
		case TacticsActions.ShootTorso:
		case TacticsActions.ShootHead:
			return NoiseTypes.Gunshot;
		case TacticsActions.Baton:
		case TacticsActions.Knife:
		case TacticsActions.Taser:
		case TacticsActions.Arrest:
		case TacticsActions.Reload:
		case TacticsActions.Carry:
		case TacticsActions.MisterFreeze:
		case TacticsActions.LockPick:
		case TacticsActions.OrderToSurrender:
		case TacticsActions.Interact:
		case TacticsActions.OpenBackDoor:
		case TacticsActions.MedKitSmall:
		case TacticsActions.MedKitBig:
		case TacticsActions.OpenDoorWindow:
		case TacticsActions.Trade:
		case TacticsActions.Healing:
		case TacticsActions.CarryPutDown:
		case TacticsActions.SwitchWeapon:
		case TacticsActions.SaveHostage:
		case TacticsActions.ThrowClip:
			return NoiseTypes.Quiet;
		default:
			return NoiseTypes.Generic;
		}
	}

	/// <summary>
	/// Generic counts as noisy too, so an action missing from the Quiet list is noisy even though
	/// GetNoiseRange gives it 0. Baton, Knife and Taser are the reverse: they are Quiet here but
	/// have range 2.
	/// </summary>
	public static bool IsNoisy(this TacticsActions action)
	{
		return action.GetNoiseType() != NoiseTypes.Quiet;
	}
}
