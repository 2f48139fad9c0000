/// <summary>
/// Text styles for credits lines: Normal 0, Bold 1, Small 2.
/// </summary>
public enum CreditsFormats
{
    Normal,
    Bold,
    Small
}
