// Xbox One platform services; this build runs on desktop, where there are none.
public static class XboxOneConnector
{
    public static bool IsConstrainedOrMiniGuideUp
    {
        get { return false; }
    }

    public static void RegisterSuspensionEvent()
    {
    }
}
