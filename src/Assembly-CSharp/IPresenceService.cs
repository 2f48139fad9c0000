/// <summary>
/// Service contract with a single method that refreshes presence.
/// </summary>
public interface IPresenceService
{
    void UpdatePresence();
}
