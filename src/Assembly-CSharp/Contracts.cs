/// <summary>
/// Default is 0, then five contract slots numbered 1 to 5, matching ObjectiveTypes Contract1 to
/// Contract5.
/// </summary>
public enum Contracts
{
    Default,
    Contract1,
    Contract2,
    Contract3,
    Contract4,
    Contract5
}
