/// <summary>
/// Maps each WeaponTypes value to the fixed data other code needs: animation index and layer, hand
/// size, clip capacity, reload eligibility, the matching item and in-hand model, and maximum shot
/// range. Each mapping is a switch that throws for any value it has no case for, and several
/// deliberately omit EmptyHanded or Taser, so callers must screen those first, as
/// UnitWeapon.CanReload does with CanBeReloaded before asking NumBulletsInClip. Taser range is the
/// only value not fixed in code; it is read from TacticsDatabase.Instance on every call.
/// </summary>
public static class WeaponTypesExtensions {
    public static int GetAnimationIndex(this WeaponTypes weapon) {
        // Groups weapons by how they are held: 0 for empty hands, 1 for one-handed guns and the
        // taser, 2 for rifle and shotgun.
        switch (weapon) {
            case WeaponTypes.EmptyHanded:
                return 0;
            case WeaponTypes.Revolver:
            case WeaponTypes.Glock:
            case WeaponTypes.Taser:
                return 1;
            case WeaponTypes.Rifle:
            case WeaponTypes.Shotgun:
                return 2;
            default:
                throw new System.Exception("Invalid weapon type: " + weapon);
        }
    }

    public static int GetAnimationLayerIndex(this WeaponTypes weapon, InjuryBodyParts injury) {
        switch(weapon) {
            case WeaponTypes.EmptyHanded:
            case WeaponTypes.Revolver:
            case WeaponTypes.Glock:
            case WeaponTypes.Taser:
                // A hand injury switches to its own layer, while every other listed injury keeps
                // the normal layer for this group.
                switch (injury) {
                    case InjuryBodyParts.None:
                    case InjuryBodyParts.Leg:
                    case InjuryBodyParts.Torso:
                    case InjuryBodyParts.Head:
                        return MecanimParameters.BaseLayer;
                    case InjuryBodyParts.Hand:
                        return MecanimParameters.HandInjuryLayer;
                }
            // An injury value missing from the inner switch breaks out here and reaches the throw
            // below.
            break;
            case WeaponTypes.Rifle:
            case WeaponTypes.Shotgun:
                switch (injury) {
                    case InjuryBodyParts.None:
                    case InjuryBodyParts.Leg:
                    case InjuryBodyParts.Torso:
                    case InjuryBodyParts.Head:
                        return MecanimParameters.RifleLayer;
                    case InjuryBodyParts.Hand:
                        return MecanimParameters.RifleHandInjuryLayer;
                }
            break;
        }
        throw new System.Exception("Invalid weapon type: " + weapon + " or injury: " + injury);
    }

    public static bool IsBigWeapon(this WeaponTypes weapon) {
        // The same two types that use animation index 2; UnitWeapon uses a separate constructor
        // flag rather than this method to choose its animation slot.
        switch (weapon) {
            case WeaponTypes.Rifle:
            case WeaponTypes.Shotgun:
                return true;
            default:
                return false;
        }
    }

    public static int NumBulletsInClip(this WeaponTypes weapon) {
        // EmptyHanded and Taser have no clip and throw here.
        switch (weapon) {
            case WeaponTypes.Revolver:
                return 6;
            case WeaponTypes.Glock:
                return 9;
            case WeaponTypes.Rifle:
                return 1;
            case WeaponTypes.Shotgun:
                return 1;
            default:
                throw new System.Exception("Invalid weapon type" + weapon);

        }
    }

    public static bool CanBeReloaded(this WeaponTypes weapon) {
        switch (weapon) {
            case WeaponTypes.EmptyHanded:
            case WeaponTypes.Taser:
                return false;
            case WeaponTypes.Revolver:
            case WeaponTypes.Glock:
                return true;
            // Rifle and shotgun return false because their ammunition is counted straight from the
            // inventory in UnitWeapon.NumBulletsInGun, so they have no clip to refill.
            case WeaponTypes.Rifle:
            case WeaponTypes.Shotgun:
                return false;
            default:
                throw new System.Exception("Invalid weapon type" + weapon);

        }
    }

    public static TacticsItems GetItem(this WeaponTypes weapon) {
        // EmptyHanded has no matching item and throws, unlike GetItemInHand, which maps it to
        // ItemsInHand.None.
        switch (weapon) {
            case WeaponTypes.Revolver:
                return TacticsItems.Revolver;
            case WeaponTypes.Glock:
                return TacticsItems.Glock;
            case WeaponTypes.Rifle:
                return TacticsItems.Rifle;
            case WeaponTypes.Shotgun:
                return TacticsItems.Shotgun;
            case WeaponTypes.Taser:
                return TacticsItems.Taser;
            default:
                throw new System.Exception("Invalid weapon type" + weapon);
        }
    }

    public static ItemsInHand GetItemInHand(this WeaponTypes weapon) {
        switch (weapon) {
            case WeaponTypes.Revolver:
                return ItemsInHand.Revolver;
            case WeaponTypes.Glock:
                return ItemsInHand.Glock;
            case WeaponTypes.Rifle:
                return ItemsInHand.Rifle;
            case WeaponTypes.Shotgun:
                return ItemsInHand.Shotgun;
            case WeaponTypes.EmptyHanded:
                return ItemsInHand.None;
            case WeaponTypes.Taser:
                return ItemsInHand.Taser;
            default:
                throw new System.Exception("Invalid weapon type" + weapon);
        }
    }
    public static int MaxShotRange(this WeaponTypes weapon) {
        switch (weapon) {
            case WeaponTypes.EmptyHanded:
				return 10;
			case WeaponTypes.Revolver:
				return 9;
			case WeaponTypes.Glock:
				return 11;
			case WeaponTypes.Rifle:
				return 17;
			case WeaponTypes.Shotgun:
                return 6;
            case WeaponTypes.Taser:
                // Read at call time, so changes to the database value apply without touching this
                // switch.
                return TacticsDatabase.Instance.MaxTaserRange;
            default:
                throw new System.Exception("Invalid weapon type" + weapon);
		}
    }
}
