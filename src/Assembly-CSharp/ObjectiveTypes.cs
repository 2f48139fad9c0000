/// <summary>
/// Values start at 1, so Contract1 to Contract5 are 1 to 5 and Extra is 9, and 0 has no name.
/// </summary>
public enum ObjectiveTypes
{
    Contract1 = 1,
    Contract2,
    Contract3,
    Contract4,
    Contract5,
    Main1,
    Main2,
    Optional,
    Extra
}
