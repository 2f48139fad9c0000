/// <summary>
/// Two marker icons, RebelPoints as 0 and XP as 1.
/// </summary>
public enum PointsMarkerIcons
{
    RebelPoints,
    XP
}
