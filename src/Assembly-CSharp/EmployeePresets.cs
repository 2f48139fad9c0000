/// <summary>
/// Employee preset identifiers: None as the zero default, followed by six named presets.
/// </summary>
public enum EmployeePresets
{
    None,
    Tutorial,
    Initial,
    Replacement,
    AfterEstate,
    AfterMall,
    AfterMines
}
