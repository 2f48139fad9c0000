/*
 * Lookup tables keyed by injured body part: the adjacent parts, the turns of blood loss, the base
 * shot chance, the matching shoot action and the days in hospital. Each method switches over Hand,
 * Leg, Torso and Head and throws for any other value.
 */
using System;

public static class InjuryBodyPartsExtensions
{
    #region Constants
    /// <summary>
    /// GetAdjacentParts returns these shared instances, not copies, so a caller that writes into
    /// one changes it for every later call.
    /// </summary>
    private static readonly InjuryBodyParts[] handAdjacents = new InjuryBodyParts[]
{
    InjuryBodyParts.Head,
    InjuryBodyParts.Torso
};
    private static readonly InjuryBodyParts[] legAdjacents = new InjuryBodyParts[]
    {
    InjuryBodyParts.Torso
    };
    private static readonly InjuryBodyParts[] torsoAdjacents = new InjuryBodyParts[]
    {
    InjuryBodyParts.Head,
    InjuryBodyParts.Hand,
    InjuryBodyParts.Leg
    };
    private static readonly InjuryBodyParts[] headAdjacents = new InjuryBodyParts[]
    {
    InjuryBodyParts.Torso
    };
    #endregion

    #region Methods
    public static InjuryBodyParts[] GetAdjacentParts(this InjuryBodyParts bodyPart)
    {
    switch (bodyPart)
    {
    case InjuryBodyParts.Hand:
        return handAdjacents;
    case InjuryBodyParts.Leg:
        return legAdjacents;
    case InjuryBodyParts.Torso:
        return torsoAdjacents;
    case InjuryBodyParts.Head:
        return headAdjacents;
    default:
        throw new Exception("Invalid body part: " + bodyPart);
    }
    }

    /// <summary>
    /// Head returns 0, fewer turns than any other part; hands and legs bleed longest, at 5.
    /// </summary>
    public static int GetBloodLossTurns(this InjuryBodyParts bodyPart, bool isEnemy = false)
    {
        switch (bodyPart)
        {
            case InjuryBodyParts.Hand:
                return 5;
            case InjuryBodyParts.Leg:
                return 5;
            case InjuryBodyParts.Torso:
                return 3;
            case InjuryBodyParts.Head:
                return 0;
            default:
                throw new Exception("Invalid body part: " + bodyPart);
        }
    }

    /// <summary>
    /// Base hit chances: Leg is certain at 1, then Torso at 0.9, Hand at 0.8 and Head at 0.6.
    /// </summary>
    public static float GetShotChance(this InjuryBodyParts bodyPart)
    {
        switch (bodyPart)
        {
            case InjuryBodyParts.Hand:
                return 0.8f;
            case InjuryBodyParts.Leg:
                return 1f;
            case InjuryBodyParts.Torso:
                return 0.9f;
            case InjuryBodyParts.Head:
                return 0.6f;
            default:
                throw new Exception("Invalid body part: " + bodyPart);
        }
    }

    public static TacticsActions GetAction(this InjuryBodyParts bodyPart)
    {
        switch (bodyPart)
        {
            case InjuryBodyParts.Hand:
                return TacticsActions.ShootHand;
            case InjuryBodyParts.Leg:
                return TacticsActions.ShootLeg;
            case InjuryBodyParts.Torso:
                return TacticsActions.ShootTorso;
            case InjuryBodyParts.Head:
                return TacticsActions.ShootHead;
            default:
                throw new Exception("Invalid body part: " + bodyPart);
        }
    }

    /// <summary>
    /// Head has no case here, so asking for its hospital days throws just like an unknown value.
    /// </summary>
    public static int GetHospitalDays(this InjuryBodyParts bodyPart)
    {
        switch (bodyPart)
        {
            case InjuryBodyParts.Hand:
                return 4;
            case InjuryBodyParts.Leg:
                return 4;
            case InjuryBodyParts.Torso:
                return 6;
            default:
                throw new Exception("Invalid body part: " + bodyPart);
        }
    }
    #endregion
}
