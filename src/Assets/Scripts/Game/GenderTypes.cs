/*
 * Turns each gender into localized display text and throws an ApplicationException for any value
 * outside the two named members.
 */
using System;

public enum GenderTypes
{
    Male,
    Female
}

public static class GenderTypesExtensions
{
    public static string GetText(this GenderTypes gender)
    {
        switch (gender)
        {
            case GenderTypes.Male:
                return TextDatabase.Localize("GenderMale", true);
            case GenderTypes.Female:
                return TextDatabase.Localize("GenderFemale", true);
            default:
                throw new ApplicationException("Invalid gender: " + gender);
        }
    }
}
