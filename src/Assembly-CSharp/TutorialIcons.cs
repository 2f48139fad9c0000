/// <summary>
/// Four tutorial icons, from Tabs at 0 to Assault at 3.
/// </summary>
public enum TutorialIcons
{
    Tabs,
    Injury,
    Investigation,
    Assault
}
