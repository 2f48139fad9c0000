/// <summary>
/// Two playback modes, Standard 0 and Safe 1.
/// </summary>
public enum VideoPlayback
{
    Standard,
    Safe
}
