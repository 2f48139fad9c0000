// Xbox One streaming install; a desktop build is always fully installed.
public static class XboxOneStreamingInstall
{
    public static bool IsFullyInstalled
    {
        get { return true; }
    }
}
