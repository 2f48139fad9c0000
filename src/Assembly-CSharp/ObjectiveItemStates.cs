/// <summary>
/// Objective item states Unchecked, Checked and Failed, with Unchecked as the default.
/// </summary>
public enum ObjectiveItemStates
{
    Unchecked,
    Checked,
    Failed
}
