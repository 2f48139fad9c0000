// Xbox One player statistics; this build runs on desktop, where there are none.
public static class XBoxOneStatsManager
{
    public static void UpdateStats()
    {
    }
}
