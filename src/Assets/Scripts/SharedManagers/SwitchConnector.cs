// Nintendo Switch platform services; a desktop build is never in handheld mode.
public static class SwitchConnector
{
    public static bool IsHandheldMode
    {
        get { return false; }
    }
}
